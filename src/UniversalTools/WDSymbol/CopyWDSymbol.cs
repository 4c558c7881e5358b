/*
 * Revit command that collects every window family instance in the document. It then takes the type
 * of the first instance whose name equals a shared window-name constant.
 */
namespace UniversalTools.WDSymbol
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using ObnoRex.Common.Bim.Revit;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    [Transaction(TransactionMode.Manual)]
    public class CopyWDSymbol : YjBaseCommand
    {
        /// <summary>
        /// Collects every window instance in the document.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            List<FamilyInstance> windows =
                new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Windows).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().ToList<FamilyInstance>();

            //复制单扇窗,替换为双扇窗
            string nameSingleW = ObnoRex.RevitCommon.ElementFilters.Windows.WindowNames.Window1515;

            // First throws InvalidOperationException when no window instance has that name, and
            // the exception then leaves DoWork.
            FamilySymbol oldWindow = windows.Where(x => x.Name.Equals(nameSingleW)).Select(x => x.Symbol).First();

        return Result.Succeeded;
        }
    }
}
