using System;
using System.Drawing.Printing;
using System.Windows.Forms;
using AcroPdfEventBridge;
using Microsoft.Win32;

namespace AdobeHelper
{
	/// <summary>
	/// Hidden form that hosts the reader control and prints one file on PrinterName when shown,
	/// then closes itself. Error stays null or empty on success.
	/// </summary>
	class AdobeReaderForm : Form
	{
		private AxAcroPDFLib.AxAcroPDF axAcroPDF = new AxAcroPDFLib.AxAcroPDF();

		public string PrinterName { get; set; }
		public string PDFFileName { get; set; }
		public bool FitToPage { get; set; }
		public PrinterSettings NewPrinterDefaultSettings { get; set; }
		public string Range { get; set; }
		public string Error { get; set; }

		public AdobeReaderForm()
		{
			Controls.Add(axAcroPDF);
		}

		/// <summary>
		/// Turns the reader's JavaScript off for this user, so that no document script raises a
		/// dialog in the hidden window.
		/// </summary>
		public static void AdobeScriptFix()
		{
			using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Adobe\Acrobat Reader\DC\JSPrefs"))
			{
				key.SetValue("bEnableJS", 0, RegistryValueKind.DWord);
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);

			// The reader prints on the default printer, so PrinterName is made the default and
			// the new settings its defaults while printing; both are restored afterwards.
			string oldDefaultPrinter = PrinterNative.GetDefaultPrinterName();
			IntPtr oldPrinterInfo = IntPtr.Zero;
			DocumentEventSink sink = null;
			try
			{
				PrinterNative.SetDefaultPrinter(PrinterName);
				oldPrinterInfo = PrinterNative.GetPrinterInfo(NewPrinterDefaultSettings);

				sink = new DocumentEventSink(axAcroPDF.GetOcx());
				sink.OnError += () => Error = "The PDF reader reported an error.";
				sink.OnMessage += () => SupportLogger.Instance.Log("The PDF reader reported a message.", LogLevel.Verbose);

				if (axAcroPDF.LoadFile(PDFFileName) == false)
				{
					Error = "The PDF reader could not load " + PDFFileName;
				}
				else if (string.IsNullOrEmpty(Range))
				{
					axAcroPDF.printAllFit(FitToPage);
				}
				else
				{
					string[] pages = Range.Split('-');
					axAcroPDF.printPagesFit(int.Parse(pages[0]), int.Parse(pages[pages.Length - 1]), FitToPage);
				}
			}
			catch (Exception ex)
			{
				Error = ex.Message;
			}
			finally
			{
				if (oldPrinterInfo != IntPtr.Zero)
					PrinterNative.ApplyPrinterInfo(oldPrinterInfo, PrinterName);
				PrinterNative.SetDefaultPrinter(oldDefaultPrinter);
				if (sink != null)
					sink.Dispose();
				Close();
			}
		}
	}
}
