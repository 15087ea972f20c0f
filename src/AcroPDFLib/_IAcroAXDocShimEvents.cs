using System.Runtime.InteropServices;

namespace AcroPDFLib
{
    /// <summary>
    /// The reader control's event interface; its GUID is the IID looked up on the connection
    /// point container.
    /// </summary>
    [Guid("e790e1d1-9de8-4853-8ac6-933d4fd9c927")]
    public interface _IAcroAXDocShimEvents
    {
        void OnError();
        void OnMessage();
    }

    public delegate void _IAcroAXDocShimEvents_OnErrorEventHandler();

    public delegate void _IAcroAXDocShimEvents_OnMessageEventHandler();

    public interface _IAcroAXDocShimEvents_Event
    {
        event _IAcroAXDocShimEvents_OnErrorEventHandler OnError;
        event _IAcroAXDocShimEvents_OnMessageEventHandler OnMessage;
    }
}
