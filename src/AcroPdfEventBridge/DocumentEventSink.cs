/*
 * Lets .NET code subscribe to a COM document's OnError and OnMessage events through the document's
 * connection point. The connection point is found lazily on the first add, and every add creates
 * its own sink helper, advises it and keeps it in a list together with its cookie. A remove
 * unadvises the first helper whose delegate equals the handler; if that helper was the last in the
 * list, the connection point is released and the list dropped, so a later add starts over. All
 * adds and removes lock on this instance.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace AcroPdfEventBridge
{
    internal sealed partial class DocumentEventSink : AcroPDFLib._IAcroAXDocShimEvents_Event, IDisposable
    {
        private IConnectionPointContainer connectionPointContainer;
        private ArrayList sinkHelpers;
        private IConnectionPoint connectionPoint;

        /// <summary>
        /// Only casts the source; a source that does not implement IConnectionPointContainer fails
        /// here with InvalidCastException, and no connection is made until a handler is added.
        /// </summary>
        public DocumentEventSink(Object source)
        {
            connectionPointContainer = (IConnectionPointContainer)source;
        }

        private void InitializeConnectionPoint()
        {
            IConnectionPoint foundPoint = null;
            // Interface id of the outgoing event interface whose connection point is requested.
            Guid iid = new Guid(new byte[] { 0xd1, 0xe1, 0x90, 0xe7, 0xe8, 0x9d, 0x53, 0x48, 0x8a, 0xc6, 0x93, 0x3d, 0x4f, 0xd9, 0xc9, 0x27 });
            connectionPointContainer.FindConnectionPoint(ref iid, out foundPoint);
            connectionPoint = foundPoint;
            // A new list goes with each newly found connection point, matching the remove path,
            // which clears both together.
            sinkHelpers = new ArrayList();
        }

        public event AcroPDFLib._IAcroAXDocShimEvents_OnErrorEventHandler OnError
        {
            add
            {
                lock (this)
                {
                    // Null both before the first add and after the last handler was removed, so
                    // the lookup can happen more than once.
                    if (connectionPoint == null)
                    {
                        InitializeConnectionPoint();
                    }
                    AcroPDFLib._IAcroAXDocShimEvents_SinkHelper sinkHelper = new AcroPDFLib._IAcroAXDocShimEvents_SinkHelper();
                    Int32 dwCookie = default(Int32);
                    // The helper's delegate is still null while Advise runs, so a callback
                    // arriving before the next two lines is ignored by the helper's null check.
                    connectionPoint.Advise(sinkHelper, out dwCookie);
                    sinkHelper.m_dwCookie = dwCookie;
                    sinkHelper.m_OnErrorDelegate = value;
                    sinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    if (sinkHelpers != null)
                    {
                        // The count is read before the loop; because the loop breaks right after
                        // RemoveAt, shifting indexes never matter. If the count is 1, the helper
                        // being removed is the only one left.
                        Int32 count = sinkHelpers.Count;
                        for (Int32 i = 0; i < count; i++)
                        {
                            AcroPDFLib._IAcroAXDocShimEvents_SinkHelper sinkHelper = (AcroPDFLib._IAcroAXDocShimEvents_SinkHelper)sinkHelpers[i];
                            // Helpers created for OnMessage have no OnError delegate and are
                            // skipped; if nothing matches, the remove does nothing.
                            if (sinkHelper.m_OnErrorDelegate != null)
                            {
                                // Delegate equality compares target and method, so a handler added
                                // twice loses only its first registration per remove.
                                if (sinkHelper.m_OnErrorDelegate.Equals(value))
                                {
                                    sinkHelpers.RemoveAt(i);
                                    connectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    // Example: with one OnError and one OnMessage handler the
                                    // count is 2, so removing the OnError handler leaves the
                                    // connection point open for the other.
                                    if (count <= 1)
                                    {
                                        // Releasing and clearing the fields makes the next add
                                        // find the connection point again.
                                        Marshal.ReleaseComObject(connectionPoint);
                                        connectionPoint = null;
                                        sinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        public event AcroPDFLib._IAcroAXDocShimEvents_OnMessageEventHandler OnMessage
        {
            add
            {
                lock (this)
                {
                    if (connectionPoint == null)
                    {
                        InitializeConnectionPoint();
                    }
                    AcroPDFLib._IAcroAXDocShimEvents_SinkHelper sinkHelper = new AcroPDFLib._IAcroAXDocShimEvents_SinkHelper();
                    Int32 dwCookie = default(Int32);
                    connectionPoint.Advise(sinkHelper, out dwCookie);
                    sinkHelper.m_dwCookie = dwCookie;
                    sinkHelper.m_OnMessageDelegate = value;
                    sinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock (this)
                {
                    // Works like the OnError remove but matches on the message delegate, and
                    // shares the same list, so helpers of both events count toward the last-helper
                    // check.
                    if (sinkHelpers != null)
                    {
                        Int32 count = sinkHelpers.Count;
                        for (Int32 i = 0; i < count; i++)
                        {
                            AcroPDFLib._IAcroAXDocShimEvents_SinkHelper sinkHelper = (AcroPDFLib._IAcroAXDocShimEvents_SinkHelper)sinkHelpers[i];
                            if (sinkHelper.m_OnMessageDelegate != null)
                            {
                                if (sinkHelper.m_OnMessageDelegate.Equals(value))
                                {
                                    sinkHelpers.RemoveAt(i);
                                    connectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                    if (count <= 1)
                                    {
                                        Marshal.ReleaseComObject(connectionPoint);
                                        connectionPoint = null;
                                        sinkHelpers = null;
                                    }
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Releases the connection point, then stops the garbage collector from finalizing this
        /// object.
        /// </summary>
        public void Dispose()
        {
            ReleaseConnectionPoint();
            GC.SuppressFinalize(this);
        }
    }
}
