/*
 * Runs the program against CUPS queues and checks exit codes, console output and job counts taken
 * from lpstat. It expects Archive_PDF and a default Office_Laser to exist, and it expects a failed
 * run to add no job.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class PrintCommandTests
    {
        private static int JobCount(string printer)
        {
            string jobs;
            // "-W all" lists finished and pending jobs one per line, so the count still rises
            // after a job completes.
            ExeRun.Run("lpstat", "-W all -o " + printer, out jobs);
            return jobs.Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries).Length;
        }

        [Fact]
        public void PrintsPageRangeOnNamedPrinterAndRestoresDefault()
        {
            int jobsBefore = JobCount("Archive_PDF");
            string output;

            // The queue is named in lower case yet the job lands on Archive_PDF. A printed run
            // answers 1 and prints [2420], and afterwards Office_Laser must be the default again.
            Assert.Equal(1, ExeRun.Run("-printer archive_pdf -range 2-3 -pdffile \"" + ExeRun.ThreePagePdf + "\"", out output));

            Assert.Equal("[2420]", output.Trim());
            Assert.Equal(jobsBefore + 1, JobCount("Archive_PDF"));
            string defaultPrinter;
            ExeRun.Run("lpstat", "-d", out defaultPrinter);
            Assert.Contains("Office_Laser", defaultPrinter);
        }

        [Fact]
        public void FailuresAnswerTheirResultCodesAndPrintNothing()
        {
            string notPdf = Path.GetTempFileName();
            File.WriteAllText(notPdf, "not a pdf");
            string pdf = " -pdffile \"" + ExeRun.ThreePagePdf + "\"";
            int jobsBefore = JobCount("Office_Laser");
            string output;

            // Each failure has its own power-of-two code: 2 for the printer, 4 for the size, 8 for
            // the source, 16 for the resolution, 32 for the properties dialog, and 64 for the
            // copies or a file that will not load.
            Assert.Equal(2, ExeRun.Run("-printer No_Such_Printer" + pdf, out output));
            Assert.Equal("[770]", output.Trim());
            Assert.Equal(4, ExeRun.Run("-setsize Nothing" + pdf, out output));
            Assert.Equal(8, ExeRun.Run("-setsource \"No Tray\"" + pdf, out output));
            Assert.Equal(16, ExeRun.Run("-setprinterresolution 1[669]1" + pdf, out output));
            Assert.Equal(32, ExeRun.Run("-printerproperties" + pdf, out output));
            Assert.Equal(64, ExeRun.Run("-copies many" + pdf, out output));
            // A file without a PDF header fails to load. It answers 64 and its path appears in the
            // output.
            Assert.Equal(64, ExeRun.Run("-pdffile \"" + notPdf + "\"", out output));
            Assert.Contains(notPdf, output);
            Assert.Equal(jobsBefore, JobCount("Office_Laser"));
        }

        [Fact]
        public void UseShellExecuteWritesNothingToTheConsole()
        {
            string output;

            Assert.Equal(1, ExeRun.Run("-useshellexecute -printer Office_Laser -setsize A4 -setprinterresolution 600[669]600 -copies 2 -pdffile \"" + ExeRun.ThreePagePdf + "\"", out output));

            // -useshellexecute leaves the console empty even when printing succeeds.
            Assert.Equal("", output);
        }
    }
}
