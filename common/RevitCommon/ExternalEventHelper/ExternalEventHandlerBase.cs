using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ObnoRex.RevitCommon.ExternalEventHelper
{
    /// <summary>The work a window hands to the external event; Revit runs it in its API context.</summary>
    public delegate void ExecutedDelegate();

    /// <summary>Data a window may hand to its handler.</summary>
    public class BimTempData
    {
    }

    /// <summary>
    /// External-event handler: a window sets ExecutedDelegate and calls TriggerExecute; when Revit is
    /// idle it calls Execute(UIApplication), which runs Execute() and then the delegate.
    /// </summary>
    public abstract class ExternalEventHandlerBase : IExternalEventHandler
    {
        private ExternalEvent externalEvent;

        protected ExternalEventHandlerBase(Document doc, BimTempData tempData)
        {
            Doc = doc;
            TempData = tempData;
        }

        public Document Doc { get; protected set; }

        public BimTempData TempData { get; }

        /// <summary>The Revit that runs the handler, kept on each run.</summary>
        public UIApplication UiApp { get; private set; }

        public ExecutedDelegate ExecutedDelegate { get; set; }

        /// <summary>Creates the Revit external event for this handler.</summary>
        public void RegisterEvent()
        {
            externalEvent = ExternalEvent.Create(this);
        }

        /// <summary>Asks Revit to run the handler when it is idle.</summary>
        public void TriggerExecute()
        {
            if (externalEvent == null)
                RegisterEvent();
            externalEvent.Raise();
        }

        public void ClearExecutedDelegate()
        {
            ExecutedDelegate = null;
        }

        public void Execute(UIApplication app)
        {
            UiApp = app;
            Execute();
            ExecutedDelegate?.Invoke();
        }

        /// <summary>Runs before the delegate; by default follows the active document.</summary>
        public virtual void Execute()
        {
            UIDocument uiDoc = UiApp.ActiveUIDocument;
            if (uiDoc != null)
                Doc = uiDoc.Document;
        }

        public string GetName() => GetType().Name;
    }

    /// <summary>The ready-made handler: the base behaviour as it is.</summary>
    public class ExternalEventUtil : ExternalEventHandlerBase
    {
        public ExternalEventUtil(Document doc, BimTempData tempData) : base(doc, tempData)
        {
        }
    }
}
