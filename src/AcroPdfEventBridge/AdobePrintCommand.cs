/*
 * Prints a PDF file through a hidden Adobe reader form, with printer options taken from
 * command-line switches. Execute fills the switch properties from the process command line and
 * then calls Print. Print asks BuildPrinterSettings for a PrinterSettings object and hands it to
 * PrintWithAdobe. Each stage reports failure through a shared message and a ResultCode value, and
 * the first failure ends the run. The devModeHandle field carries unmanaged memory from
 * BuildPrinterSettings to Print's finally block, which frees it.
 */
namespace AcroPdfEventBridge
{
  using System;
  using System.Drawing.Printing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  using CLPrintMini;


  class AdobePrintCommand
  {
    private string collate;

    [CommandLineSwitch("collate", "")]
    public string Collate
    {
      get
      { return collate; }
      set
      { collate = value; }
    }// -collate
  
    private string devMode;

    [CommandLineSwitch("devmode", "")]
    public string DevMode
    {
      get
      { return devMode; }
      set
      { devMode = value; }
    }// -devmode
  
    private string duplexSetting;

    [CommandLineSwitch("duplex", "")]
    public string DuplexSetting
    {
      get
      { return duplexSetting; }
      set
      { duplexSetting = value; }
    }// -duplex
  
    private string printerResolution;

    [CommandLineSwitch("setprinterresolution", "")]
    public string PrinterResolution
    {
      get
      { return printerResolution; }
      set
      { printerResolution = value; }
    }// -setprinterresolution
  
    private string colorMode;

    [CommandLineSwitch("colormode", "")]
    public string ColorMode
    {
      get
      { return colorMode; }
      set
      { colorMode = value; }
    }// -colormode
  
    private string copies = "";

    [CommandLineSwitch("copies", "")]
    public string Copies
    {
      get
      { return copies; }
      set
      { copies = value; }
    }// -copies
  
    /// <summary>
    /// When set, Execute does not write the final status message to the console; logging still
    /// happens.
    /// </summary>
    private bool useShellExecute;

    [CommandLineSwitch("useshellexecute", "")]
    public bool UseShellExecute
    {
      get
      { return useShellExecute; }
      set
      { useShellExecute = value; }
    }// -useshellexecute

    private int pauseDuration;

    [CommandLineSwitch("pauseduration", "")]
    public int PauseDuration
    {
      get
      { return pauseDuration; }
      set
      { pauseDuration = value; }
    }// -pauseduration

    /// <summary>
    /// Passed unchanged to the Adobe form's Range; this class does not parse or check it.
    /// </summary>
    private string pageRange = "";

    [CommandLineSwitch("range", "")]
    public string PageRange
    {
      get
      { return pageRange; }
      set
      { pageRange = value; }
    }// -range

    private bool settingDialog;

    [CommandLineSwitch("printerproperties", "")]
    public bool SettingDialog
    {
      get
      { return settingDialog; }
      set
      { settingDialog = value; }
    }// -printerproperties

    /// <summary>
    /// Passed to the Adobe form as FitToPage.
    /// </summary>
    private bool scale;

    [CommandLineSwitch("scale", "")]
    public bool Scale
    {
      get
      {  return scale; }
      set
      { scale = value; }
    }// -scale
  
    private string orientation = "";

    [CommandLineSwitch("orientation", "")]
    public string Orientation
    {
      get
      { return orientation; }
      set
      { orientation = value; }
    }// -orientation
  
    /// <summary>
    /// Matched in BuildPrinterSettings either by a prefix test or case-insensitively against
    /// installed printer names; empty keeps the default printer.
    /// </summary>
    private string printer = "";

    [CommandLineSwitch("printer", "")]
    public string Printer
    {
      get
      { return printer; }
      set
      { printer = value; }
    }// -printer
  
    private string paperSize = "";

    [CommandLineSwitch("setsize", "")]
    public string PaperSize
    {
      get
      { return paperSize; }
      set
      { paperSize = value; }
    }// -setsize
  
    private string paperSource = "";

    [CommandLineSwitch("setsource", "")]
    public string PaperSource
    {
      get
      { return paperSource; }
      set
      { paperSource = value; }
    }// -setsource
  
    /// <summary>
    /// Handed to PrintWithAdobe as the file to print; it is not checked here.
    /// </summary>
    private string pdfFile = "";

    [CommandLineSwitch("pdffile", "")]
    public string PdfFile
    {
      get
      { return pdfFile; }
      set
      { pdfFile = value; }
    }// -pdffile

    /// <summary>
    /// Unmanaged copy of the decoded -devmode bytes; non-zero only between BuildPrinterSettings and
    /// the finally block in Print, which frees it and resets it to zero.
    /// </summary>
    private IntPtr devModeHandle = IntPtr.Zero;

    /// <summary>
    /// Returns one ResultCode value as an int, and the caller can use it as the process exit code.
    /// Success is 1, so an exit code of 1 means the print worked.
    /// </summary>
    public int Execute()
    {
      SupportLogger.Instance.Log(StringResources.Get(342), LogLevel.Verbose);

      // The Parser writes switch values into this object's attributed properties, so every
      // property read later depends on Parse having run first.
      Parser parser = new Parser(System.Environment.CommandLine, this);
      SupportLogger.Instance.Log(StringResources.Get(393) + System.Environment.CommandLine, LogLevel.Verbose);
      parser.Parse();

      SupportLogger.Instance.Log(StringResources.Get(440), LogLevel.Info);
      if (SupportLogger.Instance.CurrentSettings.VerboseLogging)
        SupportLogger.Instance.WriteEnvironmentReport(LogLevel.Verbose);
      
      
      // Called before any form is created, so it runs ahead of both the settings dialog and the
      // Adobe print.
      AdobeHelper.AdobeReaderForm.AdobeScriptFix();
      
      // Print overwrites this on every path: a failure code when settings or printing fail, and
      // Success at the end.
      int resultCode = (int)ResultCode.Success;
      string message = Print(ref resultCode);

      if ( UseShellExecute == false )
        Console.WriteLine(message);

      SupportLogger.Instance.Log(StringResources.Get(507) + resultCode + StringResources.Get(570), LogLevel.Verbose);

      return resultCode;
    }

    /// <summary>
    /// Returns the form's Error text, where an empty string or null means the print went through;
    /// Print turns any other value into PrintFailed.
    /// </summary>
    private string PrintWithAdobe(PrinterSettings printerSettings, string pdfFileName)
    {
      SupportLogger.Instance.Log(StringResources.Get(579), LogLevel.Verbose);

      AdobeHelper.AdobeReaderForm adobe = new AdobeHelper.AdobeReaderForm();

      // Puts the window off screen as well as hiding it, so nothing shows while the reader control
      // loads and prints.
      adobe.Location = new System.Drawing.Point(-100, -100);
      adobe.PrinterName = printerSettings.PrinterName;
      adobe.PDFFileName = pdfFileName;
      adobe.FitToPage = Scale;
      adobe.NewPrinterDefaultSettings = printerSettings;
      adobe.Range = PageRange;
      adobe.Visible = false;
      
      // Blocks here and runs a message loop until the form closes, so adobe.Error is read only
      // after the form's work is done.
      System.Windows.Forms.Application.Run(adobe);
      
      SupportLogger.Instance.Log(StringResources.Get(640), LogLevel.Verbose);

      return adobe.Error;
    }

    /// <summary>
    /// Answer the printer resolution (in dots per inch) of the specified printer resolution.
    /// </summary>
    /// <returns>The printer resolution (in dots per inch) of the specified printer resolution.</returns>
    private string FormatResolution(PrinterResolution resolution)
    {
      // Custom resolutions have no named kind, so they are written as X, a separator and Y; for
      // example X=600 and Y=300 give "600" + separator + "300". Other kinds use the library's
      // ToString text. BuildPrinterSettings compares the result, upper-cased, against the
      // -setprinterresolution value.
      if (resolution.Kind == PrinterResolutionKind.Custom)
        return resolution.X + StringResources.Get(669) + resolution.Y;
        
      return resolution.ToString();
    }

    /// <summary>
    /// Applies the options in a fixed order: printer, devmode, properties dialog, then the single
    /// switches. Later steps override earlier ones, so an explicit switch wins over a devmode or
    /// dialog value. A failed lookup sets errorMessage and resultCode and returns at once, leaving
    /// the later options unapplied; Print discards that object.
    /// </summary>
    private PrinterSettings BuildPrinterSettings(ref string errorMessage, ref int resultCode)
    {
      SupportLogger.Instance.Log(StringResources.Get(672), LogLevel.Verbose);

      PrinterSettings settings = new PrinterSettings();

      if (string.IsNullOrEmpty(Printer) == false)
      {
        bool found = false;

        // A name with this prefix is taken as given, without checking it against the installed
        // printers.
        if (Printer.StartsWith(StringResources.Get(767)))
        {
          found = true;
          settings.PrinterName = Printer;
        }
        else
        {
          foreach (String installedPrinter in PrinterSettings.InstalledPrinters)
          {
            // Case-insensitive match, but the installed spelling is stored, so "office" can select
            // "Office".
            if (installedPrinter.ToLower().Equals(Printer.ToLower()))
            {
              found = true;
              settings.PrinterName = installedPrinter;
              break;
            }
          }
        }

        if (found == false)
        {
          errorMessage = StringResources.Get(770);
          resultCode = (int)ResultCode.InvalidPrinter;
          SupportLogger.Instance.Log(StringResources.Get(851) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
          return settings;
        }
      }

      if (string.IsNullOrEmpty(DevMode) == false)
      {
        // Throws FormatException on text that is not Base64; Print's catch turns that into
        // PrintFailed.
        byte[] devModeBytes = Convert.FromBase64String(DevMode);

        // Kept in the field, not a local, so Print's finally block can free it after printing.
        devModeHandle = Marshal.AllocHGlobal(devModeBytes.Length);

        Marshal.Copy(devModeBytes, 0, devModeHandle, devModeBytes.Length);

        // Runs after PrinterName is set, so the devmode applies to the printer chosen above.
        settings.SetHdevmode(devModeHandle);
      }

      if (SettingDialog)
      {
        System.Windows.Forms.Form dialogOwner = new System.Windows.Forms.Form();

        // Bring Setting Dialog to Foreground or we never see it
        dialogOwner.TopMost = true;
        
        // Shown against the settings already built, so the dialog opens with the printer and
        // devmode chosen above; a false return ends the build with SettingsDialogFailed.
        bool shown = NativeMethods.ShowPrinterProperties(settings, dialogOwner.Handle);
        dialogOwner.Dispose();

        if (shown == false )
        {
          errorMessage = StringResources.Get(989);
          resultCode = (int)ResultCode.SettingsDialogFailed;
          SupportLogger.Instance.Log(StringResources.Get(851) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
          return settings;
        }
      }

      if (string.IsNullOrEmpty(Copies) == false)
      {
        // Throws on text that is not a number or that falls outside the short range; Print reports
        // that as PrintFailed.
        settings.Copies = short.Parse(Copies);
      }

      // For duplex-capable printers, this replaces any duplex value from the devmode or the dialog
      // with Default unless -duplex names one below.
      if (settings.CanDuplex)
      {
        settings.Duplex = Duplex.Default;
      }

      if (string.IsNullOrEmpty(DuplexSetting) == false)
      {
        // Upper-cased before comparison; a value matching none of the four resource strings leaves
        // Duplex as it was.
        string duplexValue = DuplexSetting.ToUpper();

        if (duplexValue == StringResources.Get(1026))
          settings.Duplex = Duplex.Default;
        else if (duplexValue == StringResources.Get(1041))
          settings.Duplex = Duplex.Horizontal;
        else if (duplexValue == StringResources.Get(1062))
          settings.Duplex = Duplex.Vertical;
        else if (duplexValue == StringResources.Get(1079))
          settings.Duplex = Duplex.Simplex;
      }

      if (string.IsNullOrEmpty(paperSize) == false)
      {
        bool sizeFound = false;

        foreach (PaperSize size in settings.PaperSizes)
        {
          // Case-sensitive culture comparison against each paper name after one substring is
          // replaced. Only sizes the chosen printer reports can match, and the first match wins.
          if (PaperSize.CompareTo(size.PaperName.Replace(StringResources.Get(1094), StringResources.Get(1097))) == 0)
          {
            settings.DefaultPageSettings.PaperSize = size;
            sizeFound = true;
            break;
          }
        }

        if (sizeFound == false)
        {
          errorMessage = StringResources.Get(1102);
          resultCode = (int)ResultCode.InvalidPaperSize;
          SupportLogger.Instance.Log(StringResources.Get(851) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
          return settings;
        }
      }

      if (string.IsNullOrEmpty(ColorMode) == false)
      {
        // The first value turns color on only if the printer supports it; the second turns it off.
        // Any other value leaves Color as it was.
        if (ColorMode.ToUpper().Equals(StringResources.Get(1185)))
        {
          if (settings.SupportsColor)
            settings.DefaultPageSettings.Color = true;
        }

        if (ColorMode.ToUpper().Equals(StringResources.Get(1196)))
          settings.DefaultPageSettings.Color = false;

        // Otherwise, we don't know (null) for this - it's a status thing, not an actual set to color/mono
      }

      if (string.IsNullOrEmpty(paperSource) == false)
      {
        bool sourceFound = false;

        foreach (PaperSource source in settings.PaperSources)
        {
          // Exact, case-sensitive comparison with the source names the selected printer reports;
          // the first match wins.
          if (PaperSource.CompareTo(source.SourceName) == 0)
          {
            settings.DefaultPageSettings.PaperSource = source;
            sourceFound = true;
            break;
          }
        }

        if (sourceFound == false)
        {
          resultCode = (int)ResultCode.InvalidPaperSource;
          errorMessage = StringResources.Get(1205);
          SupportLogger.Instance.Log(StringResources.Get(851) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
          return settings;
        }
      }

      if (string.IsNullOrEmpty(PrinterResolution) == false)
      {
        bool resolutionFound = false;

        foreach (PrinterResolution resolution in settings.PrinterResolutions)
        {
          // Both sides are upper-cased, so the switch matches FormatResolution's text without
          // regard to case.
          if (PrinterResolution.ToUpper().CompareTo(FormatResolution(resolution).ToUpper()) == 0)
          {
            settings.DefaultPageSettings.PrinterResolution = resolution;
            resolutionFound = true;
            break;
          }
        }

        if (resolutionFound == false)
        {
          errorMessage = StringResources.Get(1292);
          resultCode = (int)ResultCode.InvalidResolution;
          SupportLogger.Instance.Log(StringResources.Get(851) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
          return settings;
        }
      }

      if (string.IsNullOrEmpty(Collate) == false)
      {
        // Only two upper-cased values change Collate; anything else keeps the value from the
        // devmode, the dialog or the driver.
        if (Collate.ToUpper().Equals(StringResources.Get(1391)))
          settings.Collate = true;

        if (Collate.ToUpper().Equals(StringResources.Get(1394)))
          settings.Collate = false;
      }

      if (string.IsNullOrEmpty(Orientation) == false)
      {
        // The same two-value rule as Collate: one value sets landscape, the other sets portrait,
        // and any other value changes nothing.
        if (Orientation.ToUpper().Equals(StringResources.Get(1397)))
          settings.DefaultPageSettings.Landscape = true;
        if (Orientation.ToUpper().Equals(StringResources.Get(1416)))
          settings.DefaultPageSettings.Landscape = false;
      }

      // Logs the final values actually set, after all overrides, including the default ones no
      // switch touched.
      if (SupportLogger.Instance.CurrentSettings.VerboseLogging == true)
      {
        SupportLogger.Instance.Log(StringResources.Get(1433), LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1573) + settings.DefaultPageSettings.Landscape, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1650) + settings.Collate, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1683) + settings.DefaultPageSettings.PrinterResolution, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1776) + settings.DefaultPageSettings.PaperSource, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1817) + settings.DefaultPageSettings.PaperSize, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1854) + settings.DefaultPageSettings.Color, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1923) + settings.Copies, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1954) + settings.Duplex, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(1985) + settings.PrinterName, LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(2026), LogLevel.Verbose);
        SupportLogger.Instance.Log(StringResources.Get(851) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
      }

      return settings;
    }

    /// <summary>
    /// Returns the text Execute prints and sets resultCode to match it. An empty errorMessage after
    /// BuildPrinterSettings is the only sign that settings succeeded, because resultCode still
    /// holds Success from Execute.
    /// </summary>
    private string Print(ref int resultCode)
    {
      SupportLogger.Instance.Log(StringResources.Get(2162), LogLevel.Verbose);

      string errorMessage = "";

      SupportLogger.Instance.Log(StringResources.Get(2221), LogLevel.Verbose);
      try
      {
        PrinterSettings settings = BuildPrinterSettings(ref errorMessage, ref resultCode);

        if ( string.IsNullOrEmpty(errorMessage) == false )
        {
          SupportLogger.Instance.Log(StringResources.Get(2302) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
          return errorMessage;
        }

        // An Adobe error is rethrown so that it goes through the same catch as parse and interop
        // exceptions and is reported as PrintFailed with the exception text.
        string adobeError = PrintWithAdobe(settings, PdfFile);
        
        if (string.IsNullOrEmpty(adobeError) == false)
          throw new Exception(adobeError);
      }
      catch (System.Exception ex)
      {
        errorMessage = StringResources.Get(2373) + ex.Message;
        resultCode = (int)ResultCode.PrintFailed;
        SupportLogger.Instance.Log(StringResources.Get(2302) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
        return errorMessage;
      }
      finally
      {
        // Runs on every exit, including the early return on a settings error, so the devmode
        // memory is released once, and only when it was allocated.
        if (devModeHandle != IntPtr.Zero)
        {
          Marshal.FreeHGlobal(devModeHandle);
          devModeHandle = IntPtr.Zero;
        }
      }

      // Reached only when settings built without error and the Adobe form reported none.
      resultCode = (int)ResultCode.Success;
      errorMessage = StringResources.Get(2420);
      SupportLogger.Instance.Log(StringResources.Get(2302) + resultCode + StringResources.Get(958) + errorMessage + StringResources.Get(570), LogLevel.Verbose);
      return errorMessage;
    }

    /// <summary>
    /// Each run sets exactly one of these codes, so scripts can test bits, but flags are never
    /// combined here.
    /// </summary>
    [Flags]
    private enum ResultCode
    {
      /// <summary>
      /// Single powers of two from 1 upward; Success is 1, not 0, so a caller must test for 1 to
      /// detect success.
      /// </summary>
      Success = 1,
      InvalidPrinter = 2,
      InvalidPaperSize = 4,
      InvalidPaperSource = 8,
      InvalidResolution = 16,
      SettingsDialogFailed = 32,
      PrintFailed = 64,
    }
  }
}
