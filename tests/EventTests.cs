/*
 * Tests event delivery from the reader object through AxAcroPDF and DocumentEventSink, and
 * PrinterEventArgs' flag decoding and equality. Each event test gets its OnError by loading a path
 * that does not exist.
 */
using AcroPDFLib;
using AcroPdfEventBridge;
using AxAcroPDFLib;
using PrinterMonitorTW;
using Xunit;

namespace Tests
{
    public class EventTests
    {
        private const string Missing = "/nonexistent/file.pdf";

        [Fact]
        public void AxAcroPDFRaisesOnErrorWithItselfAsSender()
        {
            using (AxAcroPDF control = new AxAcroPDF())
            {
                object sender = null;
                control.OnError += (s, e) => sender = s;

                // AcroPDFClass.LoadFile cannot open the file, returns false and raises OnError on
                // every advised sink.
                Assert.False(control.LoadFile(Missing));

                Assert.Same(control, sender);
            }
        }

        [Fact]
        public void DocumentEventSinkDeliversUntilRemovedOrDisposed()
        {
            AcroPDFClass reader = new AcroPDFClass();
            DocumentEventSink sink = new DocumentEventSink(reader);
            int errors = 0;
            _IAcroAXDocShimEvents_OnErrorEventHandler handler = () => errors++;
            sink.OnError += handler;
            sink.OnMessage += () => { };

            reader.LoadFile(Missing);
            Assert.Equal(1, errors);

            // After the handler is removed, and again after Dispose with it added back, the count
            // stays at 1. Neither path still delivers.
            sink.OnError -= handler;
            reader.LoadFile(Missing);
            Assert.Equal(1, errors);

            sink.OnError += handler;
            sink.Dispose();
            reader.LoadFile(Missing);
            Assert.Equal(1, errors);
        }

        [Fact]
        public void PrinterEventArgsDecodesFlagsAndComparesByThem()
        {
            PrinterEventArgs jobAdded = new PrinterEventArgs(new PrinterInformation(), 0x100 | unchecked((int)0x80000000));

            Assert.Equal(PrinterChanges.AddJob | PrinterChanges.Timeout, jobAdded.PrinterChangeFlags.ChangeFlags);
            // This is equal even though the printer is null, so equality rests on the flags: 0x100
            // | 0x80000000 is the same int as 0x80000100.
            Assert.True(jobAdded.Equals(new PrinterEventArgs(null, unchecked((int)0x80000100))));
            Assert.False(jobAdded.Equals(new PrinterEventArgs(new PrinterInformation(), 0x100)));
            // Comparing with null answers false rather than throwing.
            Assert.False(jobAdded.Equals(null));
        }
    }
}
