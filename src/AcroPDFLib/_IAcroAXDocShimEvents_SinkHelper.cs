/*
 * Serves as one COM event sink: each incoming OnError or OnMessage call invokes the delegate
 * stored in the matching field, and the call is ignored when that field is null.
 */
using System.Runtime.InteropServices;

namespace AcroPDFLib
{
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class _IAcroAXDocShimEvents_SinkHelper : _IAcroAXDocShimEvents
    {
        public _IAcroAXDocShimEvents_OnErrorEventHandler m_OnErrorDelegate;
        public _IAcroAXDocShimEvents_OnMessageEventHandler m_OnMessageDelegate;
        /// <summary>
        /// Cookie returned by Advise for this sink, needed later to unadvise exactly this
        /// registration.
        /// </summary>
        public int m_dwCookie;

        internal _IAcroAXDocShimEvents_SinkHelper()
        {
            m_dwCookie = 0;
            m_OnErrorDelegate = null;
            m_OnMessageDelegate = null;
        }

        public void OnError()
        {
            if (m_OnErrorDelegate != null)
            {
                m_OnErrorDelegate();
            }
        }

        public void OnMessage()
        {
            if (m_OnMessageDelegate != null)
            {
                m_OnMessageDelegate();
            }
        }
    }
}
