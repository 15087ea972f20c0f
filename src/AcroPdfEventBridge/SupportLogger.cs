/*
 * Writes log lines to rotating files for the whole process through one shared logger whose
 * settings come from an INI-style config file. Construction and every change of the registry
 * source reload those settings: the config file is located, values are read, environment variables
 * are expanded and the rotation size is capped. Each write passes through level and source filters
 * under a static lock, picks or rotates a target file, formats the line, and RSA-encrypts it
 * unless plain output is requested or a decrypt key proves usable. Failures throughout are
 * swallowed, so logging never throws to callers.
 */
namespace AcroPdfEventBridge {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Cryptography;
    using System.Security.Principal;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Microsoft.Win32;
    
    
    internal class SupportLogger {
        
        // 静的変数
        static private SupportLogger instance;
        
        /// <summary>
        /// Optional registry location of a config path, used by FindConfigPath only when no file
        /// exists beside the process or the assembly.
        /// </summary>
        private RegistryValueLocation registrySource;
        
        /// <summary>
        /// Current settings; LoadSettings overwrites them in place, keeping each prior value as the
        /// default when its key is absent.
        /// </summary>
        private LoggerSettings settings = new LoggerSettings();
        
        /// <summary>
        /// Source name stamped on entries written through the Log overloads and matched against the
        /// machine-name filters.
        /// </summary>
        private string logSource = "";
        
        private SupportLogger() {
            // Settings are loaded once here; later changes need ReloadSettings or a new
            // RegistrySource.
            this.ReloadSettings();
        }
        
        // ロック用
        static private object lockObject = new object();
        
        internal RegistryValueLocation RegistrySource {
            get {
                return this.registrySource;
            }
            set {
                this.registrySource = value;
                // Reloading here lets a registry-held config path take effect as soon as the
                // source is set.
                this.ReloadSettings();
            }
        }
        
        public static SupportLogger Instance {
            get {
                // Created on first access and reused afterwards.
                if ((instance == null)) {
                    instance = new SupportLogger();
                }
                return instance;
            }
        }
        
        // 環境情報をログ
        public static System.Collections.Generic.List<string> GetEnvironmentReport() {
            // Builds human-readable lines; a failure partway keeps the lines already added and
            // appends one failure line.
            System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
            try {
                System.Reflection.Assembly currentAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                System.Reflection.AssemblyName an = currentAssembly.GetName();
                System.Diagnostics.FileVersionInfo fvi = System.Diagnostics.FileVersionInfo.GetVersionInfo(currentAssembly.Location);
                list.Add(string.Format("Assembly FullName : {0}", currentAssembly.FullName));
                list.Add(string.Format("Assembly Version : {0}", fvi.ProductVersion));
                list.Add(string.Format("CommandLine : {0}", System.Environment.CommandLine));
                list.Add(string.Format("CurrentDirectory : {0}", System.Environment.CurrentDirectory));
                list.Add(string.Format("OSVersion : {0}", System.Environment.OSVersion));
                list.Add(string.Format("User : {0}", System.Security.Principal.WindowsIdentity.GetCurrent().Name));
                list.Add(string.Format("UserName : {0}", System.Environment.UserName));
                list.Add(string.Format("UserDomainName : {0}", System.Environment.UserDomainName));
                list.Add(string.Format("UserInteractive : {0}", System.Environment.UserInteractive));
                list.Add(string.Format("Version : {0}.{1}", System.Environment.Version.Major, System.Environment.Version.Minor));
                list.Add(("CLR Version : " + currentAssembly.ImageRuntimeVersion));
                // A pointer size of 8 bytes means a 64-bit process.
                list.Add(string.Format("Is64BitProcess : {0}", (System.IntPtr.Size == 8)));
                list.Add(("Is64BitOperatingSystem : " + System.Environment.Is64BitOperatingSystem));
                try {
                    System.Reflection.Assembly[] assemblies = System.AppDomain.CurrentDomain.GetAssemblies();
                    foreach (System.Reflection.Assembly asm in assemblies) {
                        System.Reflection.AssemblyName asmName = asm.GetName();
                        // Only the first loaded assembly whose name starts with this prefix is
                        // reported.
                        if (asmName.Name.StartsWith("NLog")) {
                            list.Add(("nlog Version : " + asmName.Version));
                            break;
                        }
                    }
                }
                catch (System.Exception exn) {
                    list.Add(("Failed to get assemblie version : " 
                                + exn.Message));
                }
                System.Collections.IDictionary environmentVariables = System.Environment.GetEnvironmentVariables();
                // Only these variable names are reported; the key match is exact and
                // case-sensitive.
                System.Collections.Generic.List<string> outputs = new System.Collections.Generic.List<string>() {
                        "OS", 
                        "HOMEPATH", 
                        "COMPUTERNAME", 
                        "USERPROFILE", 
                        "HOMEDRIVE"};
                System.Collections.IDictionaryEnumerator _enum = environmentVariables.GetEnumerator();
                try {
                    for (; _enum.MoveNext(); ) {
                        System.Collections.DictionaryEntry de = ((System.Collections.DictionaryEntry)(_enum.Current));
                        if (outputs.Contains(de.Key.ToString())) {
                            list.Add(string.Format("{0} : \'{1}\'", de.Key, de.Value));
                        }
                    }
                }
                finally {
                    // The enumerator is disposed only if it implements IDisposable.
                    System.IDisposable disposable = (_enum as System.IDisposable);
                    if ((disposable != null)) {
                        disposable.Dispose();
                    }
                }
            }
            catch (System.Exception exn) {
                list.Add(("Failed to get environment : " 
                            + exn.Message));
            }
            return list;
        }
        
        // ログ出力
        public void WriteEnvironmentReport(LogLevel level) {
            // Header and footer are always at Debug, so with a higher minimum level only the body
            // lines may appear.
            Instance.Log("---------- environment ----------", LogLevel.Debug);
            System.Collections.Generic.List<string> messages = GetEnvironmentReport();
            foreach (string str in messages) {
                Instance.Log(str, level);
            }
            Instance.Log("---------- environment end ----------", LogLevel.Debug);
        }
        
        public void ReloadSettings() {
            try {
                // Load errors are discarded, so the logger keeps whatever settings it already had.
                this.LoadSettings();
            }
            catch (System.Exception _) {
            }
        }
        
        // アセンブリのフォルダを戻す
        private string AssemblyDirectory {
            get {
                // CodeBase is a URI, so the path is unescaped, turning "%20" back into a space
                // before taking the folder.
                System.UriBuilder uri = new System.UriBuilder(System.Reflection.Assembly.GetExecutingAssembly().CodeBase);
                return System.IO.Path.GetDirectoryName(System.Uri.UnescapeDataString(uri.Path));
            }
        }
        
        // 設定ファイルを検索
        private string FindConfigPath() {
            // Fallback when no candidate exists; LoadSettings checks existence, so a missing file
            // leaves the defaults in place.
            string strRtn = (System.AppDomain.CurrentDomain.BaseDirectory + "execute.exe.config");
            string strConfigPath = (System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName + ".config");
            string strConfig = (this.AssemblyDirectory + "\\execute.exe.config");
            string strRegistry = this.GetConfigPathFromRegistry();
            // Priority is the process file plus ".config", then the file beside this assembly,
            // then the registry path.
            if (System.IO.File.Exists(strConfigPath)) {
                strRtn = strConfigPath;
            }
            else if (System.IO.File.Exists(strConfig)) {
                strRtn = strConfig;
            }
            else if (System.IO.File.Exists(strRegistry)) {
                strRtn = strRegistry;
            }
            return strRtn;
        }
        
        // 設定ファイルを検索(レジストリ)
        private string GetConfigPathFromRegistry() {
            string str = "";
            Microsoft.Win32.RegistryKey key = null;
            // With no registry source the empty string is returned, and File.Exists on it is
            // false.
            if ((this.RegistrySource == null)) {
                return str;
            }
            try {
                // Only the CurrentUser and LocalMachine hives are read; any other hive leaves the
                // key null.
                switch (this.RegistrySource.Hive) {
                    case Microsoft.Win32.RegistryHive.CurrentUser:
                        key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(this.RegistrySource.SubKey, false);
                        break;
                    case Microsoft.Win32.RegistryHive.LocalMachine:
                        key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(this.RegistrySource.SubKey, false);
                        break;
                }
                if ((key != null)) {
                    object value = key.GetValue(this.RegistrySource.ValueName);
                    if ((value != null)) {
                        // A non-string value becomes null through the "as" cast.
                        str = (value as string);
                    }
                    key.Close();
                }
            }
            catch (System.Exception) {
            }
            return str;
        }
        
        // 定義ファイルを読み込む
        private void LoadSettings() {
            try {
                string strConfigPath = this.FindConfigPath();
                if (System.IO.File.Exists(strConfigPath)) {
                    IniFile objDef = new IniFile(strConfigPath);
                    // Every key lives in the "validLog" section and defaults to its current value,
                    // so an absent key changes nothing.
                    this.settings.ExcludeMachineNames = objDef.ReadValue("validLog", "excludeMachineNames", settings.ExcludeMachineNames);
                    this.settings.IncludeMachineNames = objDef.ReadValue("validLog", "includeMachineNames", settings.IncludeMachineNames);
                    this.settings.CustomizeFolderName = objDef.ReadValue("validLog", "customizeFolderName", settings.CustomizeFolderName);
                    this.settings.LogFolder = objDef.ReadValue("validLog", "logfolder", settings.LogFolder);
                    // A non-numeric value throws here, and the outer catch then skips every later
                    // key, including "valid".
                    this.settings.RotateNo = int.Parse(objDef.ReadValue("validLog", "rotateNo", ("" + settings.RotateNo)));
                    this.settings.SizeMByte = int.Parse(objDef.ReadValue("validLog", "sizeMByte", ("" + settings.SizeMByte)));
                    this.settings.OutputThreadInfo = bool.Parse(objDef.ReadValue("validLog", "outputThreadInfo", (settings.OutputThreadInfo + "")));
                    this.settings.ConsoleOut = bool.Parse(objDef.ReadValue("validLog", "consoleout", (settings.ConsoleOut + "")));
                    this.settings.Level = ParseLogLevel(objDef.ReadValue("validLog", "loglevel", LogLevelToString(settings.Level)));
                    this.settings.EncryptKeyPath = objDef.ReadValue("validLog", "encryptKeyPath", settings.EncryptKeyPath);
                    // Unlike the other keys, "valid" defaults to false on each reload, so logging
                    // is off unless the file enables it.
                    this.settings.Valid = bool.Parse(objDef.ReadValue("validLog", "valid", "false"));
                    this.settings.LogFolder = ExpandEnvironmentVariables(this.settings.LogFolder);
                    this.settings.CustomizeFolderName = ExpandEnvironmentVariables(this.settings.CustomizeFolderName);
                    this.AdjustRotateSize();
                }
                // Runs even without a config file, so the key check also covers a key path given
                // only by the environment variable.
                this.settings.KeyAvailable = this.IsDecryptKeyAvailable();
            }
            catch (System.Exception _) {
            }
        }
        
        // 復号キーが利用可能か判定
        private bool IsDecryptKeyAvailable() {
            // Checks by round trip: a fixed sample is encrypted with the embedded public key and
            // decrypted with the key file; only a matching result counts.
            bool rtn = false;
            string path = "";
            if ((string.IsNullOrEmpty(this.settings.EncryptKeyPath) == false)) {
                path = this.settings.EncryptKeyPath;
            }
            else if ((System.Environment.GetEnvironmentVariable("encryptKeyPath") != null)) {
                // The "encryptKeyPath" environment variable is used only when the setting is
                // empty.
                path = System.Environment.GetEnvironmentVariable("encryptKeyPath");
            }
            string str = "1234567";
            if ((Decrypt(Encrypt(str), path) == str)) {
                rtn = true;
            }
            else {
                rtn = false;
            }
            return rtn;
        }
        
        // ローテ|出力サイズの整合性を確認
        private void AdjustRotateSize() {
            // Zero or negative values for either setting leave both untouched.
            if ((this.settings.RotateNo <= 0)) {
                return;
            }
            if ((this.settings.SizeMByte <= 0)) {
                return;
            }
            // The product is the total disk budget in megabytes, capped at 2000.
            if (((this.settings.RotateNo * this.settings.SizeMByte) 
                        <= 2000)) {
                return;
            }
            if ((this.settings.RotateNo == 1)) {
                // Example: RotateNo 1 with SizeMByte 3000 becomes a single 2000 MB file.
                this.settings.SizeMByte = 2000;
                return;
            }
            // Example: RotateNo 5 with SizeMByte 1000 totals 5000, so SizeMByte becomes 2000 / 5 =
            // 400.
            this.settings.SizeMByte = (2000 / this.settings.RotateNo);
        }
        
        // 文字列を環境変数で置換する
        private string ExpandEnvironmentVariables(string text) {
            string str = text;
            try {
                // Matches %NAME% tokens lazily, so "%A%\%B%" yields two separate matches.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("%[\\S]+?%", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                System.Text.RegularExpressions.Match m = regex.Match(text);
                for (; m.Success; m = m.NextMatch()) {
                    string envTxt = System.Environment.GetEnvironmentVariable(m.Value.Replace("%", ""));
                    // An unset variable returns null, and Replace with null removes the token, so
                    // "%NOPE%\logs" becomes "\logs".
                    str = str.Replace(m.Value, envTxt);
                }
            }
            catch (System.Exception _) {
            }
            return str;
        }
        
        private LogLevel ParseLogLevel(string value) {
            // Matching is exact and case-sensitive; any other text, such as "Info", becomes Error.
            if ((value == "debug")) {
                return LogLevel.Debug;
            }
            if ((value == "info")) {
                return LogLevel.Info;
            }
            if ((value == "warn")) {
                return LogLevel.Warn;
            }
            return LogLevel.Error;
        }
        
        /// <summary>
        /// Inverse of ParseLogLevel, used to supply the current level as the default when reading
        /// the config.
        /// </summary>
        private string LogLevelToString(LogLevel level) {
            switch (level) {
                case LogLevel.Debug:
                    return "debug";
                case LogLevel.Info:
                    return "info";
                case LogLevel.Warn:
                    return "warn";
                default:
                    return "error";
            }
        }
        
        private static string Encrypt(string plainText) {
            string xml = "<RSAKeyValue><Modulus>3jOBoRwDA0ZbV2KE05dPLfni0AXy6JSAKfkltEbbXWXYKX59hgA/8v/6Zo0gQRYOsdDy4vJGUEFJDo0TSWvB902SVJgeMlROXN+2u6Vap9bzp+6TgOKNQC1LdFm3MpureU0FYEVIy1yUyX6T+CL3IgV6UC8ZN89VxpLWA2SLLhIMFOc9GFf2ZxEwn4Q3hPXx3Kj1gwR2GC/PDRX79/pp0fnQz5BfzwKNVvf6OWuYblVwYebklQIA0QmdbJE05Rx5ZjGgWIwE3AI78VAiOXlhcnwsPfI5nNrUaoUV9Y6iYRGpZLyKNHkEhHsTlvkDeOk8f/4VN5FB4NgPTxdI+mFF2D49QT0igIJYZZ2Zt7lMm9mZ8MX/n1dqzh3teOwF5XTqjDGtOKjdEV5v+GeAjuSzDn8L1Dd7LH58jG99500+AepR7IqDkz632ywFuufEG9qi5RF+rAVcpT9ykf6G3KR2o1h9Mg/M+z5zc9nOTZVxH1VMaDokc6fewdXh0pUGGaCVZWoNyBXuUUAtIDdso0tDnQ5DYgbKWC0by7lJkyPSNU6KLK2XWP2tJB6VPj3FCqoZruWqKLRgHL/YfE3p1jxsfQGJbuspKXVw5suxgmaB3sRWPrn1W0GNQOUCt9EtDipD1pFQKoTk/SO7nitdl+ReqGcFmMYobUJMuavl7KkYAbxKnKwpPZlytPIdgQySdTDB7gaApj+bnvT17s4JfAbtYIQd1AsTWxim3E/e8tersW6B3+Xc0/Dh79jQdnsEnHbCGD3bLcR2K94zB6vr7BvmqfOVMZ41ORoU7oOj7rycW0osj3dyCievWyKFc4S6On49Fcfb/l620ZVG3wsZBh7gSQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
            // Holds only the embedded public key, so this method can encrypt but never decrypt.
            using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider(5120)) {
                try {
                    rsa.FromXmlString(xml);
                    // A block holds (key bytes - 42) bytes, and a char takes at most 3 in UTF-8, so a
                    // longer text is encrypted in pieces, each on a line of its own.
                    int size = (((rsa.KeySize / 8) - 42) / 3);
                    int length = 0;
                    System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();
                    for (int i = 0; (i < plainText.Length); i = (i + length)) {
                        length = System.Math.Min(size, (plainText.Length - i));
                        // A piece never ends on a high surrogate, so a surrogate pair is never
                        // split across two blocks.
                        if (((length < (plainText.Length - i)) && char.IsHighSurrogate(plainText[((i + length) - 1)]))) {
                            length = (length - 1);
                        }
                        // The true flag selects OAEP padding, matching the 42-byte overhead in the
                        // size calculation.
                        System.Byte[] encrypted = rsa.Encrypt(System.Text.Encoding.UTF8.GetBytes(plainText.Substring(i, length)), true);
                        lines.Add(System.Convert.ToBase64String(encrypted));
                    }
                    return string.Join(System.Environment.NewLine, lines);
                }
                finally {
                    // Stops the key from being saved in the cryptographic provider's store when
                    // the object is disposed.
                    rsa.PersistKeyInCsp = false;
                }
            }
        }
        
        // 復号
        private static string Decrypt(string cipherText, string keyPath) {
            if ((System.IO.File.Exists(keyPath) == false)) {
                // With no key file the input comes back unchanged, which fails the round trip in
                // IsDecryptKeyAvailable.
                return cipherText;
            }
            string xml = System.IO.File.ReadAllText(keyPath);
            using (System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider(5120)) {
                try {
                    rsa.FromXmlString(xml);
                    // Decodes the input as one base64 block; any decode or decrypt error returns
                    // the input unchanged.
                    System.Byte[] cipherbytes = System.Convert.FromBase64String(cipherText);
                    System.Byte[] plain = rsa.Decrypt(cipherbytes, true);
                    return System.Text.Encoding.UTF8.GetString(plain);
                }
                catch (System.Exception _) {
                    return cipherText;
                }
                finally {
                    rsa.PersistKeyInCsp = false;
                }
            }
        }
        
        // ログ出力
        public void Log(string message, LogLevel level = LogLevel.Debug, bool plainOutput = true) {
            // This overload passes its plainOutput argument, which defaults to true.
            this.WriteLogEntry(message, logSource, level, plainOutput);
        }
        
        // ログ出力
        public void Log(string message, LogLevel level = LogLevel.Debug) {
            // Always writes through the encrypted path unless the PlainOutput setting is on.
            this.WriteLogEntry(message, logSource, level, false);
        }
        
        // ログ出力
        public void WriteLogEntry(string message, string source, LogLevel level = LogLevel.Debug, bool plainOutput = false) {
            System.IO.StreamWriter sw = null;
            try {
                lock (lockObject) {
                    // Filter order: the enabled flag, the minimum level, the exclude list, then
                    // the include list when one is set.
                    if ((this.settings.Valid == false)) {
                        return;
                    }
                    if ((level < this.settings.Level)) {
                        return;
                    }
                    if ((this.IsExcludedSource(source) == true)) {
                        return;
                    }
                    // A non-null include list admits only sources named in it.
                    if (((this.settings.IncludeMachineNames != null) && (this.IsIncludedSource(source) == false))) {
                        return;
                    }
                    System.DateTime now = DateTime.Now;
                    string fn = "";
                    // Plain output picks the ".elulog" file set, otherwise the ".log" set, so the
                    // two kinds never share a file.
                    if ((this.settings.PlainOutput || plainOutput)) {
                        fn = this.GetLogFilePath(true);
                    }
                    else {
                        fn = this.GetLogFilePath(false);
                    }
                    if (File.Exists(fn) == false) {
                        // Creates a file that rotation just deleted or that never existed.
                        File.Create(fn).Close();
                    }
                    sw = File.AppendText(fn);
                    // The level text is wrapped twice, so Info appears as "[[info]]" and a process
                    // id of 1234 as "[[1234]]".
                    string levelTag = string.Format("[{0}]", ("[" + LogLevelToString(level) + "]"));
                    string pid = string.Format("[{0}]", ("[" + System.Diagnostics.Process.GetCurrentProcess().Id + "]"));
                    string log = (now.ToString("yyyy/MM/dd HH:mm:ss") 
                                + (" " 
                                + (pid 
                                + (levelTag 
                                + ("[" 
                                + (source 
                                + ("] " 
                                + (message + this.GetThreadInfo()))))))));
                    if (((this.settings.PlainOutput 
                                || plainOutput) 
                                == false)) {
                        // Entries are encrypted only when no usable decrypt key was found.
                        if ((this.settings.KeyAvailable == false)) {
                            log = Encrypt(log);
                        }
                    }
                    if ((this.settings.ConsoleOut == true)) {
                        System.Console.WriteLine(log);
                    }
                    // The same text goes to the console and the file, so console output is
                    // encrypted whenever the file copy is.
                    sw.WriteLine(log);
                    sw.Flush();
                }
            }
            catch (System.Exception _) {
            }
            finally {
                try {
                    if ((sw != null)) {
                        sw.Close();
                    }
                }
                catch (System.Exception _) {
                }
            }
        }
        
        private string GetThreadInfo() {
            if ((this.settings.OutputThreadInfo == false)) {
                return "";
            }
            string threadinfo = "[";
            try {
                // Concatenates name and id with no separator; thread "Main" with id 7 gives "
                // [[Main7]".
                threadinfo += System.Threading.Thread.CurrentThread.Name;
                threadinfo = (threadinfo + System.Threading.Thread.CurrentThread.ManagedThreadId);
            }
            catch (System.Exception _) {
            }
            return (" [" 
                        + (threadinfo + "]"));
        }
        
        private bool IsValidPath(string path) {
            // A null path would throw here; CreateDirectories only receives non-empty folder
            // settings.
            if ((path.Trim() == string.Empty)) {
                return false;
            }
            string tmpPath = "";
            try {
                // Only the root portion is inspected for invalid characters.
                tmpPath = System.IO.Path.GetPathRoot(path);
            }
            catch (System.ArgumentException _) {
                return false;
            }
            if ((tmpPath.IndexOfAny(System.IO.Path.GetInvalidPathChars()) >= 0)) {
                return false;
            }
            return true;
        }
        
        // ディレクトリ作成
        private void CreateDirectories(string path) {
            if ((this.IsValidPath(path) == false)) {
                return;
            }
            try {
                string dir = "";
                // Each backslash segment is created in turn: "C:\a\b" checks "C:\", then "C:\a\",
                // then "C:\a\b\".
                string[] split = path.Split(new char[1] {
                                    '\\'});
                for (int i = 0; (i < split.Length); i = (i + 1)) {
                    dir = (dir + (split[i] + "\\"));
                    if ((System.IO.Directory.Exists(dir) == false)) {
                        System.IO.Directory.CreateDirectory(dir);
                    }
                }
            }
            catch (System.Exception _) {
            }
        }
        
        // 出力フォルダを取得する
        private string GetLogFolder() {
            try {
                if (((this.settings.LogFolder == null) 
                            || this.settings.LogFolder.Equals(""))) {
                    // An unset folder falls back to the application base directory.
                    return AppDomain.CurrentDomain.BaseDirectory;
                }
                if ((this.settings.LogFolder != null)) {
                    if ((this.settings.LogFolder.Equals("") == false)) {
                        this.CreateDirectories(this.settings.LogFolder);
                    }
                }
                // If creation failed, the application base directory is used instead.
                if (System.IO.Directory.Exists(this.settings.LogFolder)) {
                    return this.settings.LogFolder;
                }
            }
            catch (System.Exception _) {
            }
            return AppDomain.CurrentDomain.BaseDirectory;
        }
        
        // ログ出力先を取得する
        private string GetLogFilePath(bool plainOutput = false) {
            string ext = ".log";
            string dir = this.GetLogFolder();
            string userdomain = System.Security.Principal.WindowsIdentity.GetCurrent().Name;
            userdomain = userdomain.Replace("\\", "_");
            if (plainOutput) {
                ext = ".elulog";
            }
            string defaultFileName = (dir + ("\\" 
                        + (userdomain + ("." 
                        + (0 + ext)))));
            // A custom name replaces the account name as the prefix for rotated files too.
            if (string.IsNullOrEmpty(this.settings.CustomizeFolderName) == false) {
                userdomain = this.settings.CustomizeFolderName;
            }
            if ((this.settings.RotateNo <= 1)) {
                // With one file or none, a custom name gives a single file that is emptied once it
                // reaches SizeMByte MB.
                if ((string.IsNullOrEmpty(this.settings.CustomizeFolderName) == false)) {
                    defaultFileName = (dir 
                                + ("\\" 
                                + (this.settings.CustomizeFolderName + ext)));
                    System.IO.FileInfo infoname = new System.IO.FileInfo(defaultFileName);
                    if ((System.IO.File.Exists(defaultFileName) == true)) {
                        if ((infoname.Length >= (this.settings.SizeMByte * (1024 * 1024)))) {
                            try {
                                System.IO.File.WriteAllText(defaultFileName, string.Empty);
                            }
                            catch (System.Exception _) {
                            }
                        }
                    }
                    return defaultFileName;
                }
            }
            // Picks the first numbered file that is missing or below the size limit; e.g. RotateNo
            // 3 with ".0" full and ".1" small picks ".1".
            for (int i = 0; (i < this.settings.RotateNo); i = (i + 1)) {
                defaultFileName = (dir + ("\\" 
                            + (userdomain + ("." 
                            + (i + ext)))));
                System.IO.FileInfo info = new System.IO.FileInfo(defaultFileName);
                if ((((System.IO.File.Exists(defaultFileName) == true) 
                            && (info.Length < (this.settings.SizeMByte * (1024 * 1024))))
                            || (System.IO.File.Exists(defaultFileName) == false))) {
                    break;
                }
                // When every file is full, the least recently written one is deleted and reused;
                // WriteLogEntry recreates it.
                if (((i + 1) == this.settings.RotateNo)) {
                    defaultFileName = this.GetOldestFile(dir, (userdomain + (".*" 
                                    + ext)));
                    try {
                        System.IO.File.Delete(defaultFileName);
                    }
                    catch (System.Exception _) {
                    }
                    break;
                }
            }
            return defaultFileName;
        }
        
        private string GetOldestFile(string dir, string pattern) {
            // Fallback returned when listing fails or matches nothing.
            string oldestFile = (dir 
                        + ("\\" 
                        + (0 + ".log")));
            try {
                string[] files = System.IO.Directory.GetFiles(dir, pattern);
                System.DateTime[] times = new System.DateTime[files.Length];
                for (int i = 0; (i < files.Length); i = (i + 1)) {
                    times[i] = new System.IO.FileInfo(files[i]).LastWriteTime;
                }
                // Sorts the file names by their write times ascending, so the oldest lands at
                // index 0.
                Array.Sort(times, files);
                // With no matching files this index throws and the fallback is returned.
                return files[0];
            }
            catch (System.Exception e) {
                return oldestFile;
            }
        }
        
        // フィルタ関数
        private bool IsIncludedSource(string source) {
            if ((this.settings != null)) {
                if ((this.settings.IncludeMachineNames != null)) {
                    // Entries are lowercased but not trimmed, so "a, b" contains " b" and does not
                    // match the source "b".
                    foreach (string include in this.settings.IncludeMachineNames.ToLower().Split(new char[1] {
                                            ','})) {
                        if (include.Equals(source.ToLower())) {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        
        private bool IsExcludedSource(string source) {
            if ((this.settings != null)) {
                if ((this.settings.ExcludeMachineNames != null)) {
                    // Same case-insensitive, untrimmed comparison as IsIncludedSource.
                    foreach (string exclude in this.settings.ExcludeMachineNames.ToLower().Split(new char[1] {
                                            ','})) {
                        if (exclude.Equals(source.ToLower())) {
                            return true;
                        }
                    }
                    // With a list set, the result is true only on an exact entry match.
                    return false;
                }
            }
            if ((this.settings != null)) {
                if (this.settings.ExcludeMachineNames == null 
                            || this.settings.ExcludeMachineNames.Equals("")) {
                    return false;
                }
            }
            return false;
        }
        
        public string LogSource {
            get {
                return this.logSource;
            }
            set {
                this.logSource = value;
            }
        }
        
        /// <summary>
        /// Exposes the live settings object itself, so changes made through it affect later writes.
        /// </summary>
        internal LoggerSettings CurrentSettings {
            get {
                return this.settings;
            }
        }
    }
}
