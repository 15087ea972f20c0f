/*
 * Runs the built program end to end under different [validLog] configs and checks the log files it
 * leaves, named user.slot.log. Run writes the config into the test's folder, by default passes a
 * PDF path that does not exist, and returns the console output. LineLayout is the plain-line shape
 * that every check compares against, whether the line comes straight from the file, after
 * decryption, or from the console.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test runs the program from its own copy of the output folder with its own
    /// execute.exe.config.
    /// </summary>
    public class LoggingTests : IDisposable
    {
        /// <summary>
        /// An RSA key in .NET XML form. Naming it in the config keeps the log plain, and the tests
        /// also use it to decrypt lines written without it.
        /// </summary>
        private static readonly string KeyPath = Path.Combine(Path.GetDirectoryName(typeof(LoggingTests).Assembly.Location), "data", "log-key.xml");
        /// <summary>
        /// A plain line is yyyy/MM/dd HH:mm:ss, a number in double brackets, the level in double
        /// brackets, an empty [] and a space, then the text.
        /// </summary>
        private static readonly Regex LineLayout = new Regex(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d \[\[\d+\]\]\[\[(debug|info|warn|error)\]\]\[\] ");
        private const string MissingPdf = " -pdffile /nonexistent/file.pdf";

        private readonly string folder = Path.Combine(Path.GetTempPath(), "acropdf-" + Guid.NewGuid().ToString("N"));

        public LoggingTests()
        {
            Directory.CreateDirectory(folder);
            // Old .log files are left out of the copy, so one run's logs never take part in
            // another test's rotation or counts.
            foreach (string file in Directory.GetFiles(ExeRun.ExeDirectory).Where(file => file.EndsWith(".log") == false))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        }

        private string Run(string config, string arguments = MissingPdf)
        {
            // The config is the [validLog] header followed by the given key=value lines.
            File.WriteAllText(Path.Combine(folder, "execute.exe.config"), "[validLog]\n" + config + "\n");
            string output;
            ExeRun.Run(arguments, out output, folder);
            return output;
        }

        private string LogPath(int slot)
        {
            return Path.Combine(folder, Environment.UserName + "." + slot + ".log");
        }

        private string[] LogLines(int slot = 0)
        {
            return File.ReadAllLines(LogPath(slot));
        }

        [Fact]
        public void InvalidConfigWritesNoLog()
        {
            // valid=false turns logging off even with debug level and a key.
            Run("valid=false\nloglevel=debug\nencryptKeyPath=" + KeyPath);

            Assert.Empty(Directory.GetFiles(folder, "*.log"));
        }

        [Fact]
        public void WithTheKeyLinesArePlainAndTheLevelChoosesThem()
        {
            Run("valid=true\nloglevel=info\nencryptKeyPath=" + KeyPath);
            string[] info = LogLines();
            // Slot 0 is removed between runs, so debug holds only the second run's lines.
            File.Delete(LogPath(0));
            Run("valid=true\nloglevel=debug\nencryptKeyPath=" + KeyPath, "-printer Office_Laser -copies 2" + MissingPdf);
            string[] debug = LogLines();

            Assert.NotEmpty(info);
            Assert.All(info, line => Assert.Matches(LineLayout, line));
            Assert.DoesNotContain(info, line => line.Contains("[[debug]]"));
            // Texts appear as StringResources markers, and "[1923]2" is one marker followed by the
            // -copies value 2.
            Assert.Contains(debug, line => line.EndsWith("[342]"));
            Assert.Contains(debug, line => line.EndsWith("---------- environment ----------"));
            Assert.Contains(debug, line => line.EndsWith("Is64BitProcess : " + Environment.Is64BitProcess));
            Assert.Contains(debug, line => line.EndsWith("[1923]2"));
        }

        [Fact]
        public void WithoutTheKeyEveryLineIsEncrypted()
        {
            Run("valid=true\nloglevel=info");
            string[] lines = LogLines();

            Assert.NotEmpty(lines);
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.FromXmlString(File.ReadAllText(KeyPath));
                // Each line is one base64 RSA block, decrypted with OAEP padding because the
                // second argument is true.
                Assert.All(lines, line => Assert.Matches(LineLayout, Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(line), true))));

                // Each é is two UTF-8 bytes, so the path alone is 1400 bytes. The lines are
                // decrypted and joined before searching, so the check still holds if the program
                // splits one entry over several lines.
                string longPdf = "/nonexistent/" + new string('\u00e9', 700) + ".pdf";
                File.Delete(LogPath(0));
                Run("valid=true\nloglevel=debug", "-pdffile " + longPdf);
                string text = string.Concat(LogLines().Select(line => Encoding.UTF8.GetString(rsa.Decrypt(Convert.FromBase64String(line), true))));
                Assert.Contains("[393]", text);
                Assert.Contains("-pdffile " + longPdf, text);
            }
        }

        [Fact]
        public void OnlySourcesOffTheExcludeListAndOnTheIncludeListAreWritten()
        {
            // An exclude list that does not name this machine still logs. An include list that
            // names only pc01 writes nothing unless the test machine is pc01.
            Run("valid=true\nexcludeMachineNames=pc01,pc02\nencryptKeyPath=" + KeyPath);
            Assert.NotEmpty(LogLines());

            File.Delete(LogPath(0));
            Run("valid=true\nincludeMachineNames=pc01\nencryptKeyPath=" + KeyPath);
            Assert.Empty(Directory.GetFiles(folder, "*.log"));
        }

        [Fact]
        public void ConsoleOutEchoesTheLines()
        {
            string output = Run("valid=true\nconsoleout=true\nencryptKeyPath=" + KeyPath);

            // Console text is cut down to the lines in log layout, which must equal the file's
            // lines in the same order.
            Assert.Equal(LogLines(), output.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries).Where(line => LineLayout.IsMatch(line)).ToArray());
        }

        [Fact]
        public void FullFilesRotateToTheNextThenToTheOldest()
        {
            // sizeMByte=1 sets the limit at 1024*1024 bytes. The filler is exactly that long, so
            // slot 0 counts as full, keeps its size, and the run writes to slot 1.
            const string config = "valid=true\nrotateNo=2\nsizeMByte=1\nencryptKeyPath=";
            string full = new string('x', 1024 * 1024);
            File.WriteAllText(LogPath(0), full);
            Run(config + KeyPath);
            Assert.Equal(full.Length, new FileInfo(LogPath(0)).Length);
            Assert.NotEmpty(LogLines(1));

            File.WriteAllText(LogPath(1), full);
            // Both slots are now full and rotateNo=2 leaves no free slot. Ageing slot 0 by an hour
            // makes it the oldest, so it is the one rewritten.
            File.SetLastWriteTime(LogPath(0), DateTime.Now.AddHours(-1));
            Run(config + KeyPath);

            Assert.Equal(full.Length, new FileInfo(LogPath(1)).Length);
            Assert.NotEmpty(LogLines(0));
            // Every line in slot 0 matches the layout, so the filler was replaced, not added to.
            Assert.All(LogLines(0), line => Assert.Matches(LineLayout, line));
        }

        [Fact]
        public void AnExceptionThatEscapesTheRunIsLogged()
        {
            // "many" cannot become the int PauseDuration, so Parser throws. The run logs that at
            // error level with marker [2502].
            Run("valid=true\nencryptKeyPath=" + KeyPath, "-pauseduration many" + MissingPdf);

            Assert.Contains(LogLines(), line => line.Contains("[[error]]") && line.Contains("[2502]"));
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }
    }
}
