/*
 * Lets the user edit a PrinterSettings' DEVMODE in the printer driver's own dialog. It uses the
 * spooler's DocumentPropertiesW and the kernel32 global-memory calls on the handle PrinterSettings
 * hands out, and copies the result back only when the user presses OK.
 */
using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace AcroPdfEventBridge
{
	internal static class NativeMethods
	{
		private const int DM_OUT_BUFFER = 2;
		private const int DM_IN_PROMPT = 4;
		private const int DM_IN_BUFFER = 8;
		private const int IDOK = 1;

		[DllImport("winspool.Drv", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "DocumentPropertiesW", SetLastError = true)]
		private static extern int DocumentProperties(IntPtr hwnd, IntPtr hPrinter, string deviceName, IntPtr devModeOutput, IntPtr devModeInput, int mode);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32.dll")]
		private static extern bool GlobalUnlock(IntPtr hMem);

		[DllImport("kernel32.dll")]
		private static extern IntPtr GlobalFree(IntPtr hMem);

		/// <summary>
		/// Shows the driver's properties dialog for the settings' DEVMODE and applies it on OK.
		/// False on cancel or on any failure.
		/// </summary>
		public static bool ShowPrinterProperties(PrinterSettings settings, IntPtr owner)
		{
			try
			{
				// GetHdevmode hands out a new global memory handle that the caller owns, which is
				// why the method frees it with GlobalFree further down.
				IntPtr hDevMode = settings.GetHdevmode();
				IntPtr devMode = GlobalLock(hDevMode);
				// One locked buffer is both input and output: DM_IN_BUFFER reads the current
				// settings from it, DM_IN_PROMPT shows the dialog, and DM_OUT_BUFFER writes the
				// user's choices back into it.
				int result = DocumentProperties(owner, IntPtr.Zero, settings.PrinterName, devMode, devMode, DM_IN_BUFFER | DM_IN_PROMPT | DM_OUT_BUFFER);
				GlobalUnlock(hDevMode);
				// The edited DEVMODE goes into settings before the handle is freed.
				if (result == IDOK)
					settings.SetHdevmode(hDevMode);
				GlobalFree(hDevMode);
				return result == IDOK;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
