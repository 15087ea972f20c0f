using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;
using static AcroPdfEventBridge.StringResources;

namespace AcroPdfEventBridge
{
	/// <summary>
	/// Thin P/Invoke wrappers over the Windows spooler for reading and changing a printer's
	/// per-user default DEVMODE.
	/// </summary>
	internal static class PrinterNative
	{
		[DllImport("winspool.Drv", EntryPoint = "SetDefaultPrinter", SetLastError = true, CharSet = CharSet.Auto, ExactSpelling = false, CallingConvention = CallingConvention.StdCall)]
		public static extern bool SetDefaultPrinter(string printerName);


		/// <summary>
		/// Field order and types must match PRINTER_INFO_2 exactly because the struct is read
		/// straight out of the spooler's buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		public struct PrinterInfo2
		{
			[MarshalAs(UnmanagedType.LPTStr)]
			public string ServerName;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string PrinterName;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string ShareName;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string PortName;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string DriverName;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string Comment;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string Location;

			public IntPtr DevMode;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string SeparatorFile;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string PrintProcessor;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string DataType;

			[MarshalAs(UnmanagedType.LPTStr)]
			public string Parameters;

			public IntPtr SecurityDescriptor;

			public uint Attributes;

			public uint Priority;

			public uint DefaultPriority;

			public uint StartTime;

			public uint UntilTime;

			public uint Status;

			public uint JobCount;

			public uint AveragePPM;
		}

		/// <summary>
		/// PRINTER_INFO_9 carries only the per-user DEVMODE pointer; setting it changes this user's
		/// defaults, not the printer's global ones.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct PrinterInfo9
		{
			public IntPtr DevMode;
		}

		[DllImport("kernel32.dll", EntryPoint = "GlobalLock")]
		private static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32.dll", EntryPoint = "GlobalUnlock")]
		private static extern bool GlobalUnlock(IntPtr hMem);

		[DllImport("kernel32.dll", EntryPoint = "GlobalFree")]
		private static extern IntPtr GlobalFree(IntPtr hMem);

		[DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "GetPrinterW", SetLastError = true)]
		private static extern bool GetPrinter(IntPtr hPrinter, int level, IntPtr buffer, int bufferSize, out int bytesNeeded);

		[DllImport("winspool.Drv", CharSet = CharSet.Unicode, EntryPoint = "SetPrinterW", SetLastError = true)]
		private static extern bool SetPrinter(IntPtr hPrinter, int level, IntPtr buffer, int command);

		[DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "ClosePrinter", SetLastError = true)]
		public static extern bool ClosePrinter(IntPtr hPrinter);

		/// <summary>
		/// The ANSI entry point is used here while the other calls are Unicode, so printer names
		/// outside the ANSI code page may not open.
		/// </summary>
		[DllImport("winspool.Drv", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi, ExactSpelling = true, EntryPoint = "OpenPrinterA", SetLastError = true)]
		private static extern bool OpenPrinter(string printerName, out IntPtr hPrinter, IntPtr defaults);

		public static string GetDefaultPrinterName()
		{
			return new PrinterSettings().PrinterName;
		}

		/// <summary>
		/// Pushes the DEVMODE from settings into the printer's per-user defaults and returns the
		/// unmanaged PRINTER_INFO_2 buffer read beforehand, or IntPtr.Zero if the printer could not
		/// be opened or read; the caller owns the returned block.
		/// </summary>
		public static IntPtr GetPrinterInfo(PrinterSettings settings)
		{
			if (SupportLogger.Instance.CurrentSettings.VerboseLogging)
			{
				SupportLogger.Instance.Log(Get(10168) + settings.DefaultPageSettings.PaperSize + Get(10251) + settings.PrinterName, LogLevel.Info);
				PrinterSettings ps = new PrinterSettings();
				ps.PrinterName = settings.PrinterName;
				SupportLogger.Instance.Log(Get(10278) + ps.DefaultPageSettings.PaperSize + Get(10251) + ps.PrinterName, LogLevel.Info);
			}

			IntPtr h = IntPtr.Zero;   // The handle to the printer.
			IntPtr hMem = IntPtr.Zero;   // A block of memory for the PRINTER_INFO_2 structure.
			IntPtr printerInfo = IntPtr.Zero;   // The PRINTER_INFO_2 block handed back to the caller.

			try
			{
				// Try opening the printer so we can get a handle which we can use later to change the settings.
				OpenPrinter(settings.PrinterName, out h, IntPtr.Zero);

				// If we could not open the printer then abort here.
				if (h != IntPtr.Zero)
				{

					// To change the settings we first have to ask the printer how big the buffer needs to be that holds these settings.
					// For that reason we call GetPrinter() with the PRINTER_INFO_2 level.The second and the third parameter are zero so this call does nothing but
					// returning how big the buffer has to be. That value is returned in the fourth parameter.
					Int32 dwNeeded = 0;
					// The first call is expected to fail with only the required size filled in;
					// its return value is ignored on purpose.
					GetPrinter(h, 2, IntPtr.Zero, 0, out dwNeeded);

					// If dwNeeded is zero we could not get the buffer size and have to abort here.
					if (dwNeeded > 0)
					{
						// Allocate the memory for the buffer.
						hMem = Marshal.AllocHGlobal(dwNeeded);

						//go ahead and call GetPrinter again, only this time we are ready for it
						if (GetPrinter(h, 2, hMem, dwNeeded, out dwNeeded))
						{
							// Create PRINTER_INFO_2 and marshal our unmanaged pointer into a managed object of this class
							PrinterInfo2 pi2 = (PrinterInfo2)Marshal.PtrToStructure(hMem, typeof(PrinterInfo2));

							// The PRINTER_INFO_2 buffer is not freed here because it is returned;
							// its string and DevMode pointers point into the same block, so it
							// must stay alive until ApplyPrinterInfo consumes it.
							printerInfo = hMem;

							// GetHdevmode allocates a new global handle each call; the locked
							// pointer is what the spooler reads as the new DEVMODE.
							IntPtr hGlobalDevMode = settings.GetHdevmode();
							IntPtr hdevmode = GlobalLock(hGlobalDevMode);

							// Then we ask how big the buffer for the PRINTER_INFO_9 level has to be.
							GetPrinter(h, 9, IntPtr.Zero, dwNeeded, out dwNeeded);

							//Pass DEVMODE object with new settings
							PrinterInfo9 devmode = new PrinterInfo9();
							devmode.DevMode = hdevmode;
							// The buffer is sized from the level 9 query, but only one pointer is
							// written into it.
							IntPtr devmodeptr = Marshal.AllocHGlobal(dwNeeded);

							Marshal.StructureToPtr(devmode, devmodeptr, false);

							if (SupportLogger.Instance.CurrentSettings.VerboseLogging)
							{
								PrinterSettings ps = new PrinterSettings();
								ps.PrinterName = settings.PrinterName;
								SupportLogger.Instance.Log(Get(10353) + ps.DefaultPageSettings.PaperSize + Get(10251) + ps.PrinterName, LogLevel.Info);
							}

							SetPrinter(h, 9, devmodeptr, 0);

							if (SupportLogger.Instance.CurrentSettings.VerboseLogging)
							{
								PrinterSettings ps = new PrinterSettings();
								ps.PrinterName = settings.PrinterName;
								SupportLogger.Instance.Log(Get(10462) + ps.DefaultPageSettings.PaperSize + Get(10251) + ps.PrinterName, LogLevel.Info);
							}

							// Always free the allocated memory.
							Marshal.FreeHGlobal(devmodeptr);
							GlobalUnlock(hGlobalDevMode);
							GlobalFree(hGlobalDevMode);
						}
						else
						{
							Marshal.FreeHGlobal(hMem);
						}
					}

					// Don't forget to close the printer.
					ClosePrinter(h);
				}
			}
			catch (Exception e)
			{
				SupportLogger.Instance.Log(Get(10569) + e.Message, LogLevel.Info);
			}

			// The caller passes this back to ApplyPrinterInfo to restore the saved settings.
			return printerInfo;
		}

		/// <summary>
		/// Restores the DEVMODE saved in a block returned by GetPrinterInfo as this user's default
		/// for printerName, then frees that block.
		/// </summary>
		public static void ApplyPrinterInfo(IntPtr printerInfo, string printerName)
		{

			IntPtr h = IntPtr.Zero;   // The handle to the printer.

			try
			{
				// Try opening the printer so we can get a handle which we can use later to change the settings.
				OpenPrinter(printerName, out h, IntPtr.Zero);

				// If we could not open the printer then abort here.
				if (h != IntPtr.Zero)
				{
					PrinterInfo9 devmode = new PrinterInfo9();
					// printerInfo must be the block from GetPrinterInfo; the DevMode pointer
					// inside it refers to memory within that same block.
					PrinterInfo2 oldpi = (PrinterInfo2)Marshal.PtrToStructure(printerInfo, typeof(PrinterInfo2));

					devmode.DevMode = oldpi.DevMode;

					// To change the settings we first have to ask the printer how big the buffer needs to be that holds these settings.
					// For that reason we call GetPrinter() with the PRINTER_INFO_9 level.The second and the third parameter are zero so this call does nothing but
					// returning how big the buffer has to be. That value is returned in the fourth parameter.
					Int32 dwNeeded = 0;
					// A size query only; a zero result skips the restore and also leaves
					// printerInfo unfreed.
					GetPrinter(h, 9, IntPtr.Zero, 0, out dwNeeded);

					// If dwNeeded is zero we could not get the buffer size and have to abort here.
					if (dwNeeded > 0)
					{
						IntPtr devmodeptr = Marshal.AllocHGlobal(dwNeeded);
						Marshal.StructureToPtr(devmode, devmodeptr, false);

						if (SupportLogger.Instance.CurrentSettings.VerboseLogging)
						{
							PrinterSettings ps = new PrinterSettings();
							ps.PrinterName = printerName;
							SupportLogger.Instance.Log(Get(10626) + ps.DefaultPageSettings.PaperSize + Get(10251) + ps.PrinterName, LogLevel.Info);
						}

						SetPrinter(h, 9, devmodeptr, 0);

						if (SupportLogger.Instance.CurrentSettings.VerboseLogging)
						{
							PrinterSettings ps = new PrinterSettings();
							ps.PrinterName = printerName;
							SupportLogger.Instance.Log(Get(10747) + ps.DefaultPageSettings.PaperSize + Get(10251) + ps.PrinterName, LogLevel.Info);
						}
						// Always free the allocated memory.
						Marshal.FreeHGlobal(devmodeptr);
						// printerInfo is released only on this path, so the caller must not use or
						// free it after a successful call.
						Marshal.FreeHGlobal(printerInfo);
					}
					ClosePrinter(h);
				}
			}
			catch (Exception e)
			{
				SupportLogger.Instance.Log(Get(10866) + e.Message, LogLevel.Error);
			}
		}
	}
}
