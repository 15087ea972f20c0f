/*
 * Acts as the event sink for an AxAcroPDF control: each COM callback becomes a call to the owner's
 * matching raise method, with the owner as sender and a new empty EventArgs.
 */
using AcroPDFLib;
using System;
using System.Runtime.InteropServices;

namespace AxAcroPDFLib
{
    [ClassInterface(ClassInterfaceType.None)]
    public class AxAcroPDFEventMulticaster : _IAcroAXDocShimEvents
    {
        private AxAcroPDF owner;
        public AxAcroPDFEventMulticaster(AxAcroPDF parent)
        {
            this.owner = parent;
        }
        public virtual void OnError()
        {
            EventArgs eventArgs = new EventArgs();
            this.owner.RaiseOnOnError(this.owner, eventArgs);
        }
        public virtual void OnMessage()
        {
            EventArgs eventArgs = new EventArgs();
            this.owner.RaiseOnOnMessage(this.owner, eventArgs);
        }
    }
}
