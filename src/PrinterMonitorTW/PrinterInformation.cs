namespace PrinterMonitorTW
{
    /// <summary>
    /// The printer that a change notice is about.
    /// </summary>
    public class PrinterInformation
    {
    }
}
