/*
 * Builds a custom-profile structural column family from detail lines the user draws. DoWork
 * registers an external event and shows a modeless ShapedForm. GetColumnLine starts Revit's
 * detail-line tool and subscribes App_DocumentChanged, which gathers each added detail curve into
 * detailCurves. CreateColumnFamily then unsubscribes and makes one extrusion profile from those
 * curves in a new family built from a template next to the program. It locks the top to a level,
 * ties the material to a family parameter, loads the family into the project, renames it with the
 * next free number and deletes the drawn lines. GetColumnLine must run first, or the list holds no
 * curves.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.ExtensibleStorage;
using ObnoRex.Common.Bim.Form;
using ObnoRex.Common.Bim.RevitTools;
using System;
using System.Collections.Generic;
using System.Linq;
using UniversalTools.BuildPath;
using UniversalTools.SpecialShapedColumnFamily.form;
using UniversalTools.ExtEvent;


namespace UniversalTools.SpecialShapedColumnFamily.cmd
{
    [Autodesk.Revit.Attributes.Transaction(TransactionMode.Manual)]
    public class SpecialShapedColumn : ObnoRex.Common.Bim.Revit.YjBaseCommand
    {
        private ShapedForm shapedForm;

        /// <summary>
        /// The form receives this command and the registered event; the command returns Succeeded
        /// at once while the modeless form stays open.
        /// </summary>
        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {

            ExternalEventPro externalEventPro = new ExternalEventPro(Doc,null);

            //注册事件
            externalEventPro.RegisterEvent();

            shapedForm = new ShapedForm(externalEventPro, this);

            shapedForm.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            //窗口距左侧的偏移量，可用于设置窗口位置
            shapedForm.Left = 225;
            //窗口距上侧的偏移量，可用于设置窗口位置
            shapedForm.Top = 170;
            ParentWPFOwner.SetWinOwner(shapedForm);
            shapedForm.Show();


            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// 文档变更事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void App_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Each added element is looked up and only detail curves are kept, in the order Revit
            // reports them; collecting goes on until CreateColumnFamily removes the handler.
            ICollection<ElementId> elementIds = e.GetAddedElementIds();
            foreach (ElementId elementId in elementIds)
            {
                if (Doc.GetElement(elementId) is DetailCurve)
                {
                    detailCurves.Add(Doc.GetElement(elementId) as DetailCurve);
                }
            }
        }

        List<DetailCurve> detailCurves = new List<DetailCurve>();
        /// <summary>
        /// 获取线
        /// </summary>
        public void GetColumnLine()
        {
            // Starts a fresh list so lines from an earlier pick are not reused.
            detailCurves = new List<DetailCurve>();
            detailCurves.Clear();
            // PostCommand only queues the detail-line tool, which starts after this method
            // returns, so the new lines are caught later by the DocumentChanged handler subscribed
            // below.
            commandData.Application.PostCommand(Autodesk.Revit.UI.RevitCommandId.LookupPostableCommandId(Autodesk.Revit.UI.PostableCommand.DetailLine));

            // Removed first so that pressing again before creating keeps a single subscription.
            UIApp.Application.DocumentChanged -= App_DocumentChanged;
            UIApp.Application.DocumentChanged += new EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(App_DocumentChanged);

        }

        /// <summary>
        /// 生成异形柱
        /// </summary>
        public void CreateColumnFamily()
        {
            // The lines are taken now, so the handler goes whether creation succeeds or fails, and
            // the family document's own changes below are not collected.
            UIApp.Application.DocumentChanged -= new EventHandler<Autodesk.Revit.DB.Events.DocumentChangedEventArgs>(App_DocumentChanged);
            Autodesk.Revit.DB.Document familyDoc = null;
            try
            {
                Family family = null;
                FamilySymbol familySymbol = null;
                // Curves are read from the detail lines here, while those lines still exist; the
                // lines are deleted from the project only at the end.
                List<Autodesk.Revit.DB.Curve> curves = detailCurves.Select(x => x.GetCurve()).ToList();

                string path = BPath.ProgramPath + @"\SpecialShapedColumnFamily\file\公制结构柱16.rft";

                familyDoc = commandData.Application.Application.NewFamilyDocument(path);
                FamilyManager familyManager = familyDoc.FamilyManager;
                bool isInstance = false;
                FamilyParameter familyParameter = null;
                using (Transaction transaction2 = new Transaction(familyDoc, "创建异形柱"))
                {
                    transaction2.Start();
                    transaction2.HandleError();

                    // isInstance false makes the material a type parameter; it is later bound to
                    // the extrusion's material.
                    familyParameter = familyManager.AddParameter("材质", BuiltInParameterGroup.PG_MATERIALS, ParameterType.Material, isInstance);  //特性参数

                    transaction2.Commit();
                }


                // Called for its effect on curves, since its return value is not kept; all curves
                // then go into one CurveArray, which gives a single profile loop.
                curves.LineGroupSorting();

                CurveArrArray curveArrs = new CurveArrArray();

                CurveArray curveArray = new CurveArray();

                foreach (var item in curves)
                {
                    curveArray.Append(item);
                }
                curveArrs.Append(curveArray);



                Type[] type1 = new Type[] { typeof(SketchPlane) };


                // The sketch plane, views and top level are found by their names in the template;
                // First throws when a name is missing, and the catch then closes the family
                // document.
                SketchPlane Ref_FL = familyDoc.GetFilter(type1).First(m => m.Name == "低于参照标高") as SketchPlane;

                Type[] type2 = new Type[] { typeof(View) };
                View Ref_Front = familyDoc.GetFilter(type2).First(m => m.Name == "前") as View;
                View Ref_FL_V = familyDoc.GetFilter(type2).First(m => m.Name == "低于参照标高") as View;

                Type[] type3 = new Type[] { typeof(Level) };
                Level Ref_T = familyDoc.GetFilter(type3).First(m => m.Name == "高于参照标高") as Level;

                Extrusion columnExtrusion = null;

                using (Transaction transaction3 = new Transaction(familyDoc, "创建异形柱"))
                {
                    transaction3.Start();
                    transaction3.HandleError();

                    //列族
                    columnExtrusion = familyDoc.FamilyCreate.NewExtrusion(true, curveArrs, Ref_FL, 13.123359580052494);

                    //更新文档
                    familyDoc.Regenerate();

                    transaction3.Commit();
                }

                //移动列族中心点位置
                XYZ center = columnExtrusion.get_BoundingBox(Ref_FL_V).GetCenterPoint(0);
                XYZ vectorXYZ = center.GetMoveVector(XYZ.Zero);
                using (Transaction transaction3 = new Transaction(familyDoc, "创建异形柱"))
                {
                    transaction3.Start();
                    transaction3.HandleError();

                     ElementTransformUtils.MoveElement(familyDoc, columnExtrusion.Id, vectorXYZ);

                    transaction3.Commit();
                }

                //设置标注
                Reference topFaceReference = null;
                Options opt = new Options();
                opt.ComputeReferences = true;
                opt.DetailLevel = ViewDetailLevel.Fine;
                // ComputeReferences must be on, or the faces carry no references that NewAlignment
                // can use.
                GeometryElement geoElem = columnExtrusion.get_Geometry(opt);
                foreach (GeometryObject obj in geoElem)
                {
                    if (obj is Solid)
                    {
                        Solid solid = obj as Solid;
                        foreach (Face face in solid.Faces)
                        {
                            // The top face is the one whose normal points straight up at its UV
                            // origin; if several match, the last one wins, and if none does,
                            // topFaceReference stays null.
                            if (face.ComputeNormal(new UV(0, 0)).IsAlmostEqualTo(new XYZ(0, 0, 1)))
                            {
                                topFaceReference = face.Reference;
                            }

                        }
                    }
                }
                Reference topLevelReference = new Reference(Ref_T);
                using (Transaction transaction4 = new Transaction(familyDoc, "创建异形柱"))
                {
                    transaction4.Start();
                    transaction4.HandleError();

                    //创建对齐尺寸,创建之前更新视图
                    Dimension dimension = familyDoc.FamilyCreate.NewAlignment(Ref_Front, topLevelReference, topFaceReference);
                    dimension.IsLocked = true;
                    familyDoc.Regenerate();
                    transaction4.Commit();
                }

                //柱编辑

                using (Transaction transaction5 = new Transaction(familyDoc, "创建异形柱"))
                {
                    transaction5.Start();
                    transaction5.HandleError();
                    Parameter paratoassociate = columnExtrusion.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM);
                    familyManager.AssociateElementParameterToFamilyParameter(paratoassociate, familyParameter);

                    //载入族
                    family = familyDoc.LoadFamily(Doc);
                    transaction5.Commit();
                }


                //关闭族文档
                familyDoc.Close(false);
                familyDoc = null;

                #region 修改族名称

                List<Family> familiesList = new FilteredElementCollector(Doc).OfClass(typeof(Family)).Cast<Family>().Where
                    (x => x.Name.Contains("异形柱 - ")).ToList();

                // Numbers by count plus one: with 2 existing families named "异形柱 - 1" and "异形柱 -
                // 2", the new one is "异形柱 - 3". If one was deleted and that name is still taken,
                // the next free number is used.
                int familiesCount = familiesList.Count + 1;
                while (familiesList.Any(x => x.Name == "异形柱 - " + familiesCount))
                {
                    familiesCount++;
                }
                string name = "异形柱 - " + familiesCount;



                using (Transaction transaction = new Transaction(Doc, "修改柱名称"))
                {
                    transaction.Start();
                    transaction.HandleError();

                    family.Name = name;

                    // The first type of the loaded family takes the same name as the family.
                    familySymbol = Doc.GetElement(family.GetFamilySymbolIds().First()) as FamilySymbol;

                    familySymbol.Name = name;

                    // The drawn detail lines are removed from the project only here, so after a
                    // failure they stay in the project.
                    Doc.Delete(detailCurves.Select(x => x.Id).ToList());

                    transaction.Commit();
                }

                #endregion

                RevitShowMessage.ShowDebug(TaskDialog, "创建成功！");
            }
            catch (Exception Ex)
            {
                // A family document left open by a failed step is closed unsaved.
                familyDoc?.Close(false);
                RevitShowMessage.ShowExceptionMessage(Ex);
            }

        }
    }
}
