/*
 * Parses one mixed command line into an AdobePrintCommand. The quoted program path is skipped,
 * switch case is ignored, quotes are stripped from values, and -unknown is dropped while its value
 * is passed over as a non-switch token. Properties that were never named keep their defaults.
 */
using AcroPdfEventBridge;
using CLPrintMini;
using Xunit;

namespace Tests
{
    public class ParserTests
    {
        [Fact]
        public void SetsTaggedPropertiesHonouringQuotesAndSkippingUnknownSwitches()
        {
            AdobePrintCommand command = new AdobePrintCommand();

            new Parser("\"/opt/my tools/print.exe\" -PRINTER \"Office Laser\" -scale -unknown value -pauseduration 5 -copies 3", command).Parse();

            Assert.Equal("Office Laser", command.Printer);
            Assert.True(command.Scale);
            Assert.False(command.UseShellExecute);
            Assert.Equal(5, command.PauseDuration);
            Assert.Equal("3", command.Copies);
            Assert.Equal("", command.PdfFile);
        }
    }
}
