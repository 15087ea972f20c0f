/*
 * Carries one printer change notification to event handlers: the printer's information, the local
 * time this object was built, and a decoder wrapping the raw change flags.
 */
using System;

namespace PrinterMonitorTW
{
    public class PrinterEventArgs : EventArgs
    {
        private PrinterMonitorTW.PrinterInformation printerInformation;
        private System.DateTime eventTime;
        private PrinterMonitorTW.PrinterInfoChangeFlagDecoder printerChangeFlags;

        public PrinterEventArgs(PrinterMonitorTW.PrinterInformation printerInformation, int dwFlags)
        {
            this.printerInformation = printerInformation;
            // The time is taken from the local clock when the constructor runs, not from the
            // notification itself.
            this.eventTime = System.DateTime.Now;
            this.printerChangeFlags = new PrinterMonitorTW.PrinterInfoChangeFlagDecoder(dwFlags);
        }

        public PrinterMonitorTW.PrinterInformation PrinterInformation
        {
            get { return this.printerInformation; }
        }

        public System.DateTime EventTime
        {
            get { return this.eventTime; }
        }

        public PrinterMonitorTW.PrinterInfoChangeFlagDecoder PrinterChangeFlags
        {
            get { return this.printerChangeFlags; }
        }

        /// <summary>
        /// Two args are equal when their decoders expose the same ChangeFlags value; printer
        /// information and event time are ignored, and a null argument gives false.
        /// </summary>
        public bool Equals(PrinterEventArgs other)
        {
            if (other != null)
            {
                if (other.PrinterChangeFlags.ChangeFlags == this.printerChangeFlags.ChangeFlags)
                {
                    return true;
                }
                return false;
            }
            return false;
        }
    }
}
