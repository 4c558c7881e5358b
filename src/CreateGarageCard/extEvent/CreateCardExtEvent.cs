/*
 * Gives the garage card command the external-event handler it registers; its own Execute override
 * only reads the active UI document and returns when there is none.
 */
using ObnoRex.RevitCommon.ExternalEventHelper;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;


namespace CreateGarageCard.extEvent
{
    public class CreateCardExtEvent : ExternalEventHandlerBase  
    {
        public CreateCardExtEvent(Document doc, BimTempData tempData) : base(doc, tempData)
        {
        }


        public override void Execute()
        {
            var uiDoc = UiApp.ActiveUIDocument;
            if (uiDoc == null)
            {
                return;
            }
        }
    }

}
