/*
 * Adds a modeless window whose buttons run three column-editing routines through an external
 * event, all sharing the document and form captured in DoWork. AddType copies each type of the
 * "混凝土柱-矩形" column family that "族1" lacks into "族1", carrying its 柱高h and 柱宽b into 深度 and 宽度.
 * selColumn switches picked structural columns to the "族1" type with the same name.
 * selColumnnumber writes the form's zone letter, floor number and colour material onto picked
 * columns, using columnmedia to find or create a material named after the colour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ObnoRex.Common.Bim.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.Common.Util;
using System.Windows;
using Autodesk.Revit.ApplicationServices;
using UniversalTools.ExtEvent;
using Autodesk.Revit.UI.Selection;

using System.IO;
using ObnoRex.Common.Bim.Form;
namespace MedicalModelAutoDesign.TestAAA
{
    [Transaction(TransactionMode.Manual)]
    public class CmdColumnType :YjBaseCommand
    {
        UIDocument uidoc = null;
        Document doc = null;
        /// <summary>
        /// Registered in DoWork and handed to the form, which puts AddType, selColumn or
        /// selColumnnumber on it.
        /// </summary>
        ExternalEventPro externalEvent;
        FormColumnType formColumn = null;
        /// <summary>
        /// 框调用执行
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            uidoc = commandData.Application.ActiveUIDocument;
            doc = uidoc.Document;
            externalEvent = new ExternalEventPro(doc, null);
            externalEvent.RegisterEvent();
            formColumn = new FormColumnType(this, externalEvent);
            // Sets the form's owner window before it is shown; Show is modeless, so DoWork returns
            // while the form stays open.
            ParentWPFOwner.SetWinOwner(formColumn);
            formColumn.WindowStartupLocation = WindowStartupLocation.Manual;
            formColumn.Left = 225;
            formColumn.Top = 170;
            formColumn.Show();
            return Result.Succeeded;
        }
        //添加类型
        public void AddType() {
            try
            {
                string kousuName = "族1";//口宿
                string coulunName = "混凝土柱-矩形";//立柱
                Family family = null;
                Family family2 = null;
                FilteredElementCollector fec = new FilteredElementCollector(doc);
                // Only structural-column families are searched. If either name is absent, its
                // variable stays null and the first GetFamilySymbolIds call below throws into the
                // catch.
                IEnumerable<Element> items = fec.OfClass(typeof(Family)).Where(x => (x as Family).FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_StructuralColumns);//列族那里筛选出来的结构柱族
                foreach (Element i in items)
                {
                    if (i.Name.Equals(kousuName))
                    {
                        family = i as Family;
                    }
                    if (i.Name.Equals(coulunName))
                    {
                        family2 = i as Family;
                    }
                }
                List<FamilySymbol> familySymbols = new List<FamilySymbol>();//获取口宿类型集合
                List<FamilySymbol> familySymbols2 = new List<FamilySymbol>();//获取立柱类型集合
                // Types are gathered from both families so that types already present in "族1"
                // can be skipped.
                foreach (ElementId elementId in family.GetFamilySymbolIds())
                {
                    familySymbols.Add(doc.GetElement(elementId) as FamilySymbol);
                }
                foreach (ElementId elementId in family2.GetFamilySymbolIds())
                {
                    familySymbols2.Add(doc.GetElement(elementId) as FamilySymbol);
                }
                List<FamilySymbol> familySymbols3 = new List<FamilySymbol>();
                // Collects the "混凝土柱-矩形" types whose name already exists in "族1". With 族1 types
                // {A,B} and the other family's {B,C}, familySymbols3 is {B}, and after the removal
                // below only C is copied.
                for (int i = 0; i < familySymbols.Count; i++)
                {
                    for (int j = 0; j < familySymbols2.Count; j++)
                    {
                        if (familySymbols[i].Name.Equals(familySymbols2[j].Name))
                        {
                            familySymbols3.Add(familySymbols2[j]);
                        }
                    }
                }
                // Reports how many types were skipped as already present.
                TaskDialog.Show("x", familySymbols3.Count.ToString());
                foreach (FamilySymbol familySymbol in familySymbols3)
                {
                    familySymbols2.Remove(familySymbol);
                }
                // The first "族1" type is the template for every new type; if "族1" has no types,
                // First throws into the catch.
                FamilySymbol familySymbol1 = familySymbols.First();//口宿类型
                using (Transaction transaction = new Transaction(doc, "copycreate"))
                {
                    transaction.Start();
                    foreach (FamilySymbol familySymbol in familySymbols2)
                    {
                        // Values are read and written with AsDouble and Set in Revit's internal
                        // units, so the sizes are copied without conversion.
                        double width = familySymbol.GetParameters("柱宽b").First().AsDouble();
                        double height = familySymbol.GetParameters("柱高h").First().AsDouble();
                        // Duplicate creates the type inside the "族1" family under the source
                        // type's name, which is why same-named types are removed first.
                        ElementType elementType1 = familySymbol1.Duplicate(familySymbol.Name);//定义新类型
                        Parameter depth = elementType1.GetParameters("深度").First();//获取新类型的深度
                        depth.Set(height);
                        Parameter width1 = elementType1.GetParameters("宽度").First();//获取新类型的宽度
                        width1.Set(width);

                    }
                    // The completion message shows only once the types are committed.
                    if (transaction.Commit() == TransactionStatus.Committed)
                        TaskDialog.Show("X", "添加完成！");
                }
                
            }
            catch (Exception ex)
            {
                DFExecption.ShowException(ex);
            }
        }
        public class SelectionColumnFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                FamilyInstance familyInstance = elem as FamilyInstance;
                if (familyInstance != null)
                {
                    var cat = (BuiltInCategory)familyInstance.Category.Id.IntegerValue;
                    if (cat == BuiltInCategory.OST_StructuralColumns)
                    {
                        return true;
                    }
                }
                return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }

        public void selColumn()
        {
            try
            {
                IList<Reference> reference = uidoc.Selection.PickObjects(ObjectType.Element, new SelectionColumnFilter());

                // OfCategory narrows this same collector, and ToList below re-runs it for each
                // picked column.
                var collector = new FilteredElementCollector(doc).OfClass(typeof(FamilySymbol));//获取族
                collector.OfCategory(BuiltInCategory.OST_StructuralColumns);
                foreach (Reference i in reference)
                {

                    // Each picked column gets its own transaction, so columns before a failing one
                    // stay changed.
                    using (Transaction transaction = new Transaction(doc, "ss"))
                    {
                        transaction.Start();
                        FamilyInstance column = doc.GetElement(i.ElementId) as FamilyInstance;
                        foreach (Element element in collector.ToList())
                        {

                            FamilySymbol symbol = element as FamilySymbol;
                            if (symbol.Family.Name.Equals("族1"))
                            {
                                // Only a "族1" type whose name equals the column's current type
                                // name is used; a column with no such type keeps its type, though
                                // the transaction still commits.
                                if (column.Symbol.Name.Equals(symbol.Name))
                                {
                                    column.Symbol = symbol;
                                }
                            }
                        }
                        transaction.Commit();
                    }

                }
            }
            catch (Exception ex)
            {
                DFExecption.ShowException(ex);
            }
        }


        public void selColumnnumber()
        {
            try
            {
                IList<Reference> reference = uidoc.Selection.PickObjects(ObjectType.Element, new SelectionColumnFilter());

                foreach (Reference i in reference)
                {

                    FamilyInstance column = doc.GetElement(i.ElementId) as FamilyInstance;
                    using (Transaction transaction = new Transaction(doc, "ss"))
                    {
                        transaction.Start();
                        string zoneLetter = formColumn.txt_zoneLetter.Text;
                        string floorNumber = formColumn.txt_floorNumber.Text;
                        // If either box is empty, the return leaves the using block uncommitted,
                        // so the current column's transaction is rolled back and no later column
                        // is processed.
                        if ((!zoneLetter.Equals("")) && (!floorNumber.Equals("")))
                        {
                            column.GetParameters("分区字母").First().Set(zoneLetter);
                            column.GetParameters("分层编号").First().Set(floorNumber);
                        }
                        else
                        {
                            return;
                        }
                        string color = formColumn.cb_color.Text;
                        // Only the two colours offered by the form set the material; any other
                        // text leaves 柱上下颜色 unchanged.
                        if (color.Equals("绿色"))
                        {
                            ElementId id = columnmedia(color);
                            column.GetParameters("柱上下颜色").First().Set(id);
                        }
                        if (color.Equals("蓝色"))
                        {
                            ElementId id = columnmedia(color);
                            column.GetParameters("柱上下颜色").First().Set(id);
                        }

                        transaction.Commit();
                    }

                }
            }
            catch (Exception ex)
            {
                DFExecption.ShowException(ex);
            }
        }

        //获取材质id
        public ElementId columnmedia(string colorName)
        {
            // Stays null if an exception occurs before a material is found or created, and that
            // null is returned.
            ElementId id = null;
            try
            {

                Color color = null;
                if (colorName.Equals("绿色"))
                {
                    color = new Color(0, 128, 64);
                }
                else if (colorName.Equals("蓝色"))
                {
                    color = new Color(0, 128, 255);
                }
                string colorNameall = colorName + "柱子编号";
                List<Material> materials = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Materials).OfClass(typeof(Material)).Cast<Material>().ToList();
                // If several materials share the name, the last one listed wins.
                foreach (Material m in materials)
                {
                    if (m.Name == colorNameall)
                    {
                        id = m.Id;
                    }
                }
                if (id == null)
                {
                    // Material.Create changes the model, so this must run inside an open
                    // transaction, as it does when selColumnnumber calls it.
                    id = Material.Create(Doc, colorNameall);
                }
                // The colour is set on every call, so an existing material of that name is also
                // recoloured.
                if(colorNameall!=null)
                (Doc.GetElement(id) as Material).Color = color;
            }

            catch (Exception ex)
            {
                DFExecption.ShowException(ex);
            }
            return id;
        }
    }
}
