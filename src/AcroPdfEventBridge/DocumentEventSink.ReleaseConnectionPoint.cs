using System;
using System.Runtime.InteropServices;

namespace AcroPdfEventBridge
{
    internal sealed partial class DocumentEventSink
    {
        /// <summary>
        /// Unadvises every helper and releases the connection point, then clears both fields.
        /// Errors are swallowed: Mono's ReleaseComObject refuses a managed connection point.
        /// </summary>
        private void ReleaseConnectionPoint()
        {
            lock (this)
            {
                try
                {
                    if (connectionPoint != null)
                    {
                        foreach (AcroPDFLib._IAcroAXDocShimEvents_SinkHelper sinkHelper in sinkHelpers)
                        {
                            connectionPoint.Unadvise(sinkHelper.m_dwCookie);
                        }
                        Marshal.ReleaseComObject(connectionPoint);
                    }
                }
                catch (Exception)
                {
                }
                connectionPoint = null;
                sinkHelpers = null;
            }
        }
    }
}
