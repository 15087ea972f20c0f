// Stand-in for the PDF reader's ActiveX control (COM class AcroPDF.PDF), which only Windows with
// the reader installed has. It loads a file that is a PDF and prints it with CUPS `lp` on the
// default destination, as the reader prints to the default printer, and raises OnError and
// OnMessage through its one connection point.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace AcroPDFLib
{
    public class AcroPDFClass : IAcroAXDocShim, IConnectionPointContainer
    {
        private readonly EventConnectionPoint connectionPoint;
        private string loadedFile;

        public AcroPDFClass()
        {
            connectionPoint = new EventConnectionPoint(this);
        }

        public bool LoadFile(string fileName)
        {
            loadedFile = null;
            try
            {
                byte[] header = new byte[5];
                using (FileStream stream = File.OpenRead(fileName))
                {
                    if (stream.Read(header, 0, 5) == 5 && System.Text.Encoding.ASCII.GetString(header) == "%PDF-")
                    {
                        loadedFile = fileName;
                        return true;
                    }
                }
            }
            catch (Exception)
            {
            }
            connectionPoint.RaiseOnError();
            return false;
        }

        public void printAllFit(bool shrinkToFit)
        {
            Print("", shrinkToFit);
        }

        public void printPagesFit(int nFirstPage, int nLastPage, bool shrinkToFit)
        {
            Print("-P " + nFirstPage + "-" + nLastPage + " ", shrinkToFit);
        }

        private void Print(string pageOption, bool shrinkToFit)
        {
            if (loadedFile == null)
            {
                connectionPoint.RaiseOnError();
                return;
            }
            ProcessStartInfo startInfo = new ProcessStartInfo("lp", pageOption + (shrinkToFit ? "-o fit-to-page " : "") + "\"" + loadedFile + "\"");
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;
            int exitCode;
            try
            {
                using (Process lp = Process.Start(startInfo))
                {
                    lp.StandardError.ReadToEnd();
                    lp.StandardOutput.ReadToEnd();
                    lp.WaitForExit();
                    exitCode = lp.ExitCode;
                }
            }
            catch (Exception)
            {
                exitCode = -1;
            }
            if (exitCode == 0)
                connectionPoint.RaiseOnMessage();
            else
                connectionPoint.RaiseOnError();
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw new NotImplementedException();
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            // An unknown IID gives null here and no error, unlike a COM container, where
            // CONNECT_E_NOCONNECTION comes through this interop interface as a COMException.
            ppCP = riid == typeof(_IAcroAXDocShimEvents).GUID ? connectionPoint : null;
        }

        private class EventConnectionPoint : IConnectionPoint
        {
            private readonly IConnectionPointContainer container;
            private readonly Dictionary<int, _IAcroAXDocShimEvents> sinks = new Dictionary<int, _IAcroAXDocShimEvents>();
            private int lastCookie;

            internal EventConnectionPoint(IConnectionPointContainer container)
            {
                this.container = container;
            }

            public void Advise(object pUnkSink, out int pdwCookie)
            {
                // A sink without the event interface fails here with InvalidCastException, whereas
                // a COM connection point answers CONNECT_E_CANNOTCONNECT, which comes through as a
                // COMException.
                _IAcroAXDocShimEvents sink = (_IAcroAXDocShimEvents)pUnkSink;
                pdwCookie = ++lastCookie;
                sinks.Add(pdwCookie, sink);
            }

            public void Unadvise(int dwCookie)
            {
                sinks.Remove(dwCookie);
            }

            public void GetConnectionInterface(out Guid pIID)
            {
                pIID = typeof(_IAcroAXDocShimEvents).GUID;
            }

            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC)
            {
                ppCPC = container;
            }

            public void EnumConnections(out IEnumConnections ppEnum)
            {
                throw new NotImplementedException();
            }

            internal void RaiseOnError()
            {
                foreach (_IAcroAXDocShimEvents sink in new List<_IAcroAXDocShimEvents>(sinks.Values))
                    sink.OnError();
            }

            internal void RaiseOnMessage()
            {
                foreach (_IAcroAXDocShimEvents sink in new List<_IAcroAXDocShimEvents>(sinks.Values))
                    sink.OnMessage();
            }
        }
    }
}
