/*
 * Places parking-space tag family instances above picked parking spaces from a modeless window.
 * Execute captures the active document and view, registers the external event and shows the form,
 * which later calls CreateCard through that event. CreateCard reads the type chosen in the form,
 * lets the user pick parking spaces through the selectgenericModel filter, and places one tag
 * above each space. Each tag goes at the top-centre of the space's bounding box in the captured
 * view, turned by the space's rotation and raised 2400 mm above the view's level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using CreateGarageCard.extEvent;
using CreateGarageCard.form;

namespace CreateGarageCard
{
    [Transaction(TransactionMode.Manual)]
    public class createGarageCardcmd : IExternalCommand
    {
        private UIDocument UIDoc;
        private Document Doc;
        /// <summary>
        /// Set once in Execute, so CreateCard reads the level and bounding boxes of the view that
        /// was active when the command started, not the view active when the button is pressed.
        /// </summary>
        private View view;
        private CreateCardExtEvent extEvent;
        private createGarageCardForm form;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDoc = commandData.Application.ActiveUIDocument;
            Doc = UIDoc.Document;
            view = Doc.ActiveView;
            //extEvent
            extEvent = new CreateCardExtEvent(Doc, null);
            extEvent.RegisterEvent();
            //Form
            form = new createGarageCardForm(UIDoc, extEvent, this);
            form.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            form.ResizeMode = ResizeMode.NoResize;
            form.Left = 225;
            form.Top = 170;
            // Show is modeless, so Execute returns Succeeded at once while the window stays open,
            // and later model changes go through the external event.
            form.Show();
            return Result.Succeeded;
        }

        /// <summary>
        /// 自动生成吊牌
        /// </summary>
        public void CreateCard()
        {
            try
            {

                // If the combo box has no items, SelectedItem is null and ToString throws, which
                // lands in the catch below.
                string chooseType = form.cmb_ChooseCard.SelectedItem.ToString();//选择的哪一种类型
                // Pressing Escape during the pick makes PickObjects throw, so a cancelled pick
                // also ends in the catch and nothing is placed.
                List<Reference> genList = UIDoc.Selection.PickObjects(ObjectType.Element, new selectgenericModel()).ToList();//选择的车位
                List<Element> genElements = genList.ConvertAll(x => Doc.GetElement(x));//将选择的车位ID转为element
                //通过选择的类型名称，获取族类型，并激活类型
                FamilySymbol fmlSymbol = new FilteredElementCollector(Doc).OfClass(typeof(FamilySymbol)).Where(x => x.Name.Equals(chooseType)).First() as FamilySymbol;


                // GenLevel is null for views without an associated level (3D, sections), which
                // makes the elevation read below throw.
                Level level = view.GenLevel;
                // The level's elevation (feet) in millimetres, as the division by 304.8 below expects.
                double offs = level.Elevation * 304.8;


                // All tags are placed in one transaction; if any step throws, the using block
                // disposes it uncommitted and every placement in this run is rolled back.
                using (Transaction t = new Transaction(Doc, "Create card"))
                {
                    t.Start();
                    foreach (FamilyInstance famIns in genElements)
                    {
                        XYZ centerPoint = null;
                        double rotation = (famIns.Location as LocationPoint).Rotation;//旋转角度
                        getcenterPoint(famIns, view, ref centerPoint);
                        if (centerPoint != null)
                        {
                            // A symbol must be active before NewFamilyInstance can place it, and
                            // activation needs the open transaction; after the first pass IsActive
                            // is true and this is skipped.
                            if (fmlSymbol.IsActive == false)
                                fmlSymbol.Activate();
                            FamilyInstance fm = Doc.Create.NewFamilyInstance(centerPoint, fmlSymbol, StructuralType.NonStructural);
                            // The axis is a vertical segment through the tag's centre, so the turn
                            // happens in plan; the angle is the space's own rotation plus 3.141594
                            // radians.
                            ElementTransformUtils.RotateElement(Doc, fm.Id, Autodesk.Revit.DB.Line.CreateBound(centerPoint, new XYZ(centerPoint.X, centerPoint.Y, centerPoint.Z + 1 / 304.8)), rotation + 3.141594);
                            // The value is in feet. For a level at 3000 mm, offs is 3000, so
                            // 3000/304.8 + 2400/304.8 sets about 17.72 ft, i.e. 5400 mm.
                            fm.get_Parameter(BuiltInParameter.INSTANCE_ELEVATION_PARAM).Set(offs / 304.8 + 2400 / 304.8);
                        }

                    }
                    t.Commit();
                }
                // The count is the number of picked spaces, not the number of instances created.
                TaskDialog.Show("提示", "生成" + genElements.Count.ToString() + "个");//提示一共布置了几个
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + "\n" + ex.StackTrace);
            } 
        }


        //获取元素的中心点
        private void getcenterPoint(Element element, View view, ref XYZ centerPoint)
        {
            BoundingBoxXYZ boundBox = element.get_BoundingBox(view);//图纸元素的边界框
            XYZ boundmax = boundBox.Max;//获取最大点
            // The bottom corner is lifted to the top Z, so the midpoint lies at the top of the
            // box. For max (10,4,3) and min (2,0,0), the line runs to (2,0,3) and the centre is
            // (6,2,3).
            XYZ boundmin = new XYZ(boundBox.Min.X, boundBox.Min.Y, boundmax.Z);
            centerPoint = Autodesk.Revit.DB.Line.CreateBound(boundmax, boundmin).Evaluate(0.5, true);//获取中心点
        }




        /// <summary>
        /// 筛选车位
        /// </summary>
        public class selectgenericModel : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                // Only elements whose name contains "标准车位" and whose category is Generic Models
                // can be picked.
                if (elem.Name.Contains("标准车位"))//名称为标准车位的车位
                {
                    if (elem != null)
                    {
                        BuiltInCategory category = (BuiltInCategory)elem.Category.Id.IntegerValue;
                        if (category == BuiltInCategory.OST_GenericModel)//为常规模型类型的均可以被捕捉到
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                // Returning false rejects sub-element references, so only whole elements pass
                // through AllowElement.
                return false;
            }
        }
    }
}
