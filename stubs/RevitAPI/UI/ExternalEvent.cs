// Stand-in for the Revit host UI API (not Revit): raised events wait in a queue that the host runs when idle.
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);

        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied }

    public partial class ExternalEvent : System.IDisposable
    {
        private static readonly Queue<ExternalEvent> queue = new Queue<ExternalEvent>();
        private readonly IExternalEventHandler handler;
        private bool disposed;

        private ExternalEvent(IExternalEventHandler handler)
        {
            this.handler = handler;
        }

        public static ExternalEvent Create(IExternalEventHandler handler)
        {
            if (handler == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("No handler.");
            return new ExternalEvent(handler);
        }

        private bool IsPending => queue.Contains(this);

        /// <summary>Queues the handler to run when the host is idle (once, however often raised before).</summary>
        public ExternalEventRequest Raise()
        {
            if (disposed)
                return ExternalEventRequest.Denied;
            if (IsPending)
                return ExternalEventRequest.Pending;
            queue.Enqueue(this);
            return ExternalEventRequest.Accepted;
        }

        /// <summary>Host side: runs the queued handlers in order with the application (those raised meanwhile too); returns how many ran.</summary>
        public static int RunPending(UIApplication application)
        {
            int count = 0;
            while (queue.Count > 0)
            {
                ExternalEvent e = queue.Dequeue();
                if (e.disposed)
                    continue;
                e.handler.Execute(application);
                count++;
            }
            return count;
        }

        public void Dispose() => disposed = true;
    }
}
