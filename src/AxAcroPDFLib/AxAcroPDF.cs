/*
 * Puts an AcroPDFClass inside a Windows Forms control. The constructor creates the object, asks it
 * for the connection point of the _IAcroAXDocShimEvents IID, and advises an
 * AxAcroPDFEventMulticaster bound to this control. It keeps the cookie so Dispose can unadvise
 * later. The load and print calls go straight through to the object, and the Raise methods pass
 * notifications on to the control's own OnError and OnMessage events.
 */
using AcroPDFLib;
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace AxAcroPDFLib
{
    /// <summary>
    /// Hosts the reader object in a form. A plain Control, since Mono's AxHost cannot create a
    /// window handle, and the object is made with new, since there is no COM activation.
    /// </summary>
    public class AxAcroPDF : Control
    {
        private AcroPDFClass ocx;
        private IConnectionPoint connectionPoint;
        private int cookie;

        public event EventHandler OnError;
        public event EventHandler OnMessage;

        public AxAcroPDF()
        {
            ocx = new AcroPDFClass();
            Guid iid = typeof(_IAcroAXDocShimEvents).GUID;
            // The IID comes from the Guid attribute on the event interface, the same one the
            // object's container compares against.
            ocx.FindConnectionPoint(ref iid, out connectionPoint);
            connectionPoint.Advise(new AxAcroPDFEventMulticaster(this), out cookie);
        }

        public object GetOcx()
        {
            return ocx;
        }

        public bool LoadFile(string fileName)
        {
            return ocx.LoadFile(fileName);
        }

        public void printAllFit(bool shrinkToFit)
        {
            ocx.printAllFit(shrinkToFit);
        }

        public void printPagesFit(int nFirstPage, int nLastPage, bool shrinkToFit)
        {
            ocx.printPagesFit(nFirstPage, nLastPage, shrinkToFit);
        }

        internal void RaiseOnOnError(object sender, EventArgs e)
        {
            // With no subscribers the null-conditional makes the raise a no-op.
            OnError?.Invoke(sender, e);
        }

        internal void RaiseOnOnMessage(object sender, EventArgs e)
        {
            OnMessage?.Invoke(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            // Unadvise runs only when disposing, and only once, because the field is cleared
            // afterwards. A later raise from the object no longer reaches this control.
            if (disposing && connectionPoint != null)
            {
                connectionPoint.Unadvise(cookie);
                connectionPoint = null;
            }
            base.Dispose(disposing);
        }
    }
}
