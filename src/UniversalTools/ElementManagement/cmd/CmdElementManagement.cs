/*
 * Runs a Revit command that opens a modeless element-management window. DoWork registers an
 * external event helper and gets the view to work on from the active view through
 * JtView.GetViewPlanFilter. It stores that view's current detail level and display style, then
 * shows the window with Revit's window as owner. Later, SetOption reads the window's ViewAccuracy
 * and GraphicDisplay selections and writes both settings to that view inside one transaction.
 */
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
        /// <summary>
        /// The view that every Get and Set method reads or writes is assigned only in DoWork, so
        /// those methods must not run before DoWork.
        /// </summary>
        private Autodesk.Revit.DB.View setView;

        /// <summary>视图精度 and 图形显示 in the order of the window's lists.</summary>
        internal static readonly ViewDetailLevel[] DetailLevels = { ViewDetailLevel.Coarse, ViewDetailLevel.Medium, ViewDetailLevel.Fine };
        /// <summary>
        /// A list's SelectedIndex is used directly as an index into these arrays, so the lists must
        /// keep this order and count.
        /// </summary>
        internal static readonly DisplayStyle[] DisplayStyles = { DisplayStyle.Wireframe, DisplayStyle.HLR, DisplayStyle.Shading, DisplayStyle.FlatColors, DisplayStyle.Realistic };

        /// <summary>The view's detail level and display style when the command started, for 修复.</summary>
        internal ViewDetailLevel detailLevel;
        internal DisplayStyle displayStyle;

        private ElemMangerForm elemMangerForm;
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {

            ExternalEventPro eep = new ExternalEventPro(Doc, null);

            eep.RegisterEvent();


            View v = Doc.ActiveView;
            setView = ObnoRex.Common.Bim.RevitTools.JtView.GetViewPlanFilter(v, Doc);
            GetViewDetailLevel();
            GetViewDisplayStyle();
            elemMangerForm = new ElemMangerForm(eep, this);
            elemMangerForm.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            elemMangerForm.Left = 225;
            elemMangerForm.Top = 170;

            ParentWPFOwner.SetWinOwner(elemMangerForm);
            // Show is modeless, so DoWork returns Succeeded while the window stays open.
            elemMangerForm.Show();
            return Result.Succeeded;
        }

       
        public void GetViewDetailLevel()
        {            
            detailLevel = setView.DetailLevel;
        }
        public void GetViewDisplayStyle()
        {          
            displayStyle = setView.DisplayStyle;
        }
        public void SetViewDetailLevel()
        {
            // An index of -1 means nothing is selected, so the level stays as it is. Index 2 gives
            // Fine.
            int index = elemMangerForm.ViewAccuracy.SelectedIndex;
            if (index >= 0)
                setView.DetailLevel = DetailLevels[index];
        }
        public void SetViewDisplayStyle()
        {
            // With nothing chosen the display style stays as it is.
            int index = elemMangerForm.GraphicDisplay.SelectedIndex;
            if (index >= 0)
                setView.DisplayStyle = DisplayStyles[index];
        }
        public void SetOption()
        {
            // The command uses TransactionMode.Manual, so changing the view needs this
            // transaction.
            using (Transaction transaction = new Transaction(Doc, "构件管理"))
            {
                transaction.Start();
                SetViewDetailLevel();
                SetViewDisplayStyle();
                transaction.Commit();
            }
        }

    }


}
