/*
 * Declares the spooler's PRINTER_CHANGE_* bits as a [Flags] uint enum and wraps one notice's
 * dwFlags as that enum.
 */
using System;

namespace PrinterMonitorTW
{
    /// <summary>
    /// The spooler's PRINTER_CHANGE_* bits of one notice.
    /// </summary>
    [Flags]
    public enum PrinterChanges : uint
    {
        AddPrinter = 0x00000001,
        SetPrinter = 0x00000002,
        DeletePrinter = 0x00000004,
        FailedConnectionPrinter = 0x00000008,
        AddJob = 0x00000100,
        SetJob = 0x00000200,
        DeleteJob = 0x00000400,
        WriteJob = 0x00000800,
        AddForm = 0x00010000,
        SetForm = 0x00020000,
        DeleteForm = 0x00040000,
        AddPort = 0x00100000,
        ConfigurePort = 0x00200000,
        DeletePort = 0x00400000,
        AddPrintProcessor = 0x01000000,
        DeletePrintProcessor = 0x04000000,
        AddPrinterDriver = 0x10000000,
        SetPrinterDriver = 0x20000000,
        DeletePrinterDriver = 0x40000000,
        /// <summary>
        /// The top bit does not fit a positive int, which is why the underlying type is uint.
        /// </summary>
        Timeout = 0x80000000,
    }

    public class PrinterInfoChangeFlagDecoder
    {
        private PrinterChanges changeFlags;

        /// <summary>
        /// The signed int is reinterpreted bit for bit. unchecked((int)0x80000000) decodes to
        /// Timeout, and 0x100 | 0x400 prints as "AddJob, DeleteJob". If any bit has no member,
        /// ToString shows the whole value as a number.
        /// </summary>
        public PrinterInfoChangeFlagDecoder(int dwFlags)
        {
            this.changeFlags = (PrinterChanges)dwFlags;
        }

        public PrinterChanges ChangeFlags
        {
            get { return this.changeFlags; }
        }
    }
}
