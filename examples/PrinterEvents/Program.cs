using System;
using PrinterMonitorTW;

namespace PrinterEvents
{
    /// <summary>
    /// Builds two printer change notices from the flags given (decimal or 0x hex) and prints
    /// their decoded flags and whether they are equal, e.g. "0x100 0x400".
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            PrinterEventArgs first = new PrinterEventArgs(new PrinterInformation(), ParseFlags(args[0]));
            PrinterEventArgs second = new PrinterEventArgs(new PrinterInformation(), ParseFlags(args[1]));
            Console.WriteLine("first:  " + first.PrinterChangeFlags.ChangeFlags);
            Console.WriteLine("second: " + second.PrinterChangeFlags.ChangeFlags);
            Console.WriteLine("equal:  " + first.Equals(second));
        }

        static int ParseFlags(string text)
        {
            return text.StartsWith("0x") ? Convert.ToInt32(text.Substring(2), 16) : int.Parse(text);
        }
    }
}
