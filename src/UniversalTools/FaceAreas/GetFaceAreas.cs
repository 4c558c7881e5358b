/*
 * Lets the user pick faces in the model, adds up their areas and shows the total in square metres.
 * Revit reports Face.Area in square feet, so each area is converted before it is added.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;
using ObnoRex.Common.Bim.RevitTools;
using System.Collections.Generic;
using System.Linq;

namespace UniversalTools.FaceAreas
{
    /// <summary>
    /// 获取造型面面积
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class GetFaceAreas : ObnoRex.Common.Bim.Revit.YjBaseCommand
    {
        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Cancelling the pick makes PickObjects throw instead of returning an empty list.
            List<Reference> references = UIDoc.Selection.PickObjects(ObjectType.Face).ToList();

            double allArea = 0;
            foreach (Reference reference in references)
            {
                Element element = Doc.GetElement(reference);
                Face face = element.GetGeometryObjectFromReference(reference) as Face;

                double area = SquareFeetToSquareMeter(face.Area);
                allArea += area;
            }
            RevitShowMessage.ShowDebug(TaskDialog, allArea + "");

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public double SquareFeetToSquareMeter(double value)
        {
            // This is 0.3048 squared, the number of square metres in one square foot. For example,
            // 10 ft² gives about 0.929 m².
            double squareFeetToSquareMeter = 0.092903040144221200;
            return value * squareFeetToSquareMeter;
        }

        public double SquareMeterToSquareFeet(double value)
        {
            double squareMeterToSquareFeet = 10.763910400000000;
            return value * squareMeterToSquareFeet;
        }
    }
}
