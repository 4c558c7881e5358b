#region 引用命名空间
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim;
using ObnoRex.Common.Bim.Revit;
using UniversalTools.ElementManagement.form;
using ObnoRex.Common.Bim.Form;
using UniversalTools.ExtEvent;
#endregion
namespace UniversalTools.ElementManagement.cmd
{
    [Transaction(TransactionMode.Manual)]
    public class CmdElementManagement : YjBaseCommand
    {
        private Autodesk.Revit.DB.View setView;

        private ElemMangerForm elemMangerForm;
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            ExternalEventPro eep = new ExternalEventPro(Doc, null);

            eep.RegisterEvent();


            View v = Doc.ActiveView;
            setView = ObnoRex.Common.Bim.RevitTools.JtView.GetViewPlanFilter(v, Doc);
            elemMangerForm = new ElemMangerForm(eep, this);
            // Manual lets WPF use Left and Top as given instead of centering.
            elemMangerForm.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            elemMangerForm.Left = 225;
            elemMangerForm.Top = 170;

            ParentWPFOwner.SetWinOwner(elemMangerForm);
            // Show returns at once and leaves the window open after DoWork ends, so later work
            // from the window goes through the event object passed in rather than this command's
            // context.
            elemMangerForm.Show();
            return Result.Succeeded;
        }

       
        public void GetViewComplete()
        {            
            // setView is assigned only in DoWork, so calling this first throws a
            // NullReferenceException.
            var detailLevel = setView.DetailLevel;
        }
        public void GetViewDisplayStyle()
        {          
        }
        public void SetViewComplete()
        {
        }
        public void SetViewDisplayStyle()
        {
        }
        public void SetOption()
        {
        }

    }


}
