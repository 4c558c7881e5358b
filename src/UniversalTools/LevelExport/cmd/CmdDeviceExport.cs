/*
 * Exports each checked storey of the open Revit model to its own .rvt file. DoWork only shows a
 * modeless form listing the model's levels. For each checked level, StartExport_alone builds a
 * section-boxed 3D view from that level up to the next higher one, splits vertical pipes at those
 * two elevations, deletes everything outside the view and saves what remains under a per-level
 * name. After each save the original file is reopened and becomes the working document, so every
 * storey starts from the unmodified model. The form, held in a field, supplies the level names,
 * output folder and project name, so LoadForm must run before any export.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim;
using ObnoRex.Common.Bim.Form;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.Common.Util;
using UniversalTools.FenroTor;
using UniversalTools.ExtEvent;
using UniversalTools.LevelExport.form;
using UniversalTools.LevelExport.util;

namespace UniversalTools.LevelExport.cmd
{
    /// <summary>
    /// Runs with manual transaction mode; each helper below opens and commits its own transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdDeviceExport : YjBaseCommand
    {
        #region 字段
        Autodesk.Revit.ApplicationServices.Application app = null;
        List<ElementId> eids = new List<ElementId>();
        /// <summary>
        /// Created and registered in LoadForm, then handed to the form.
        /// </summary>
        private ExternalEventPro externalEvent;
        /// <summary>
        /// Modeless window created in LoadForm; the export reads the checked levels, output folder
        /// and project name from it, so it must be set before any export method runs.
        /// </summary>
        private FormDeviceExport formDevice;
        #endregion

        #region 主入口
        /// <summary>
        /// Only opens the form and returns at once; the window stays open after the command has
        /// finished.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            app = commandData.Application.Application;
            LoadForm();

            return Result.Succeeded;
        }

        /// <summary>
        /// Runs the whole export by delegating to StartExport_alone.
        /// </summary>
        public void CmdMain()
        {

            StartExport_alone();
        }

        /// <summary>
        /// 独立出来开始导出
        /// </summary>
        public void StartExport_alone()
        {
            // An exception escaping the per-level loop ends the whole export with the failure
            // dialog; storey files saved before it stay on disk.
            try
            {
                var level_list = GetSeleItem();
                // Null means nothing was checked, and GetSeleItem has already told the user.
                if (level_list == null)
                {
                    return;
                }
                // Levels are kept as integer ids rather than Level objects because the document is
                // closed and reopened after each storey. Objects from the closed document cannot
                // be used again, but the ids stay valid in the reopened copy of the same file.
                List<int> id_list = new List<int>();
                foreach (var level in level_list)
                {

                    id_list.Add(level.Id.IntegerValue);
                }


                var alllevels_list = GetAllLevel();
                List<int> all_id_list = new List<int>();
                foreach (var level in alllevels_list)
                {

                    all_id_list.Add(level.Id.IntegerValue);
                }
                // Path of the original model, reopened after each storey is saved under a new
                // name.
                string targetfile = Doc.PathName;

                //根据所选中的选择楼层  高度不能为0
                var it_doc = UIDoc;
                Document doc = Doc;


                foreach (var leve_item in id_list)
                {
                    // From the second pass on, doc is the reopened document, so the level and the
                    // full level list are looked up again by id.
                    var it_level = doc.GetElement(new ElementId(leve_item)) as Level;
                   
                    List<Level> levels = new List<Level>();
                    foreach (var item in all_id_list)
                    {
                        var level = doc.GetElement(new ElementId(item)) as Level;
                        levels.Add(level);
                    }
                    View it_view = null;
                    // Sorting by elevation makes the next index the level directly above, e.g.
                    // elevations 0, 3.5 and 7 with this level at 3.5 give the level at 7 as the
                    // top.
                    levels = levels.OrderBy(x => x.Elevation).ToList();
                    Level thislevel = levels.First(x => x.Id.Equals(it_level.Id));
                    int thisindex = levels.IndexOf(thislevel);
                    Level toplevel = thisindex + 1 < levels.Count ? levels[thisindex + 1] : null;
                    // The highest level has no level above it, so its view is bounded by the
                    // model's top instead.
                    if (it_level.Id.IntegerValue == levels.Last().Id.IntegerValue)
                    {
                        it_view = CreateView3D_BOX(doc, levels, it_level);
                    }
                    else
                    {
                        it_view = CreateView3D_BOX(doc, levels, it_level, toplevel);
                    }
                    // Both directions count as vertical, since a riser may be drawn upward or
                    // downward.
                    XYZ zaxid = new XYZ(0, 0, 1);
                    XYZ zaxid1 = new XYZ(0, 0, -1);

                    Level zhong_l = levels.First(x => x.Id.Equals(it_level.Id));
                    int zhong_i = levels.IndexOf(zhong_l);
                    Level le = it_level;
                    Level le_up = null;
                    // le_up is found the same way as toplevel and is null only for the highest
                    // level.
                    if (zhong_i + 1 != levels.Count)
                    {
                        le_up = levels[zhong_i + 1];

                    }


                    // A collector given a view id returns only the pipes visible in the storey's
                    // section box; of those, only pipes whose direction is within 0.001 of
                    // straight up or down are kept.
                    List<Pipe> pipelist = new FilteredElementCollector(doc, it_view.Id).OfClass(typeof(Pipe)).OfCategory(BuiltInCategory.OST_PipeCurves).Cast<Pipe>().ToList();
                    List<Pipe> list = new List<Pipe>();
                    foreach (var item in pipelist)
                    {
                        Line line = (item.Location as LocationCurve).Curve as Line;
                        if (line.Direction.DistanceTo(zaxid) < 0.001 || line.Direction.DistanceTo(zaxid1) < 0.001)
                        {
                            list.Add(item);
                        }
                    }

                    // Cuts vertical pipes that run past the upper level, so the part above can
                    // drop out of the storey view and be removed along with the other elements
                    // outside it.
                    if (le_up != null)
                    {
                        foreach (var item in list)
                        {
                            // A pipe that fails to split is left whole and the loop moves on.
                            try
                            {
                                LocationCurve lc = item.Location as LocationCurve;

                                var crv = lc.Curve;

                                // Tessellating a bound line yields its end points, start first.
                                XYZ p1 = crv.Tessellate().First();
                                XYZ p2 = crv.Tessellate().Last();
                                // An end exactly at the level means the pipe does not cross it, so
                                // nothing is split; the comparison is exact.
                                if (p1.Z == le_up.Elevation || p2.Z == le_up.Elevation)
                                {
                                    continue;
                                }

                                XYZ splitPoint = null;
                                // If both checks hold, the p2 result wins; for a vertical pipe
                                // both give the same X and Y. Example: ends at Z 0 and 15 with the
                                // upper level at 10 split at Z 10, leaving pieces 0–10 and 10–15.
                                if (p1.Z > le_up.Elevation)
                                {
                                    splitPoint = new XYZ(p1.X, p1.Y, le_up.Elevation);
                                }
                                if (p2.Z > le_up.Elevation)
                                {
                                    splitPoint = new XYZ(p2.X, p2.Y, le_up.Elevation);
                                }
                                if (splitPoint != null)
                                {
                                    MepCurveBreak(doc, item, splitPoint);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }

                    // Collected again because each split added a copied pipe that the first list
                    // does not hold.
                    List<Pipe> pipelist1 = new FilteredElementCollector(doc, it_view.Id).OfClass(typeof(Pipe)).OfCategory(BuiltInCategory.OST_PipeCurves).Cast<Pipe>().ToList();

                    List<Pipe> list1 = new List<Pipe>();
                    foreach (var item in pipelist1)
                    {
                        Line line = (item.Location as LocationCurve).Curve as Line;
                        if (line.Direction.DistanceTo(zaxid) < 0.001 || line.Direction.DistanceTo(zaxid1) < 0.001)
                        {
                            list1.Add(item);
                        }
                    }
                    // Same cut at this storey's own level, for pipe parts running below it; the
                    // copies made by the upper cut are included here.
                    foreach (var item in list1)
                    {
                        try
                        {
                            LocationCurve lc = item.Location as LocationCurve;

                            var crv = lc.Curve;

                            XYZ p1 = crv.Tessellate().First();
                            XYZ p2 = crv.Tessellate().Last();
                            if (p1.Z == le.Elevation || p2.Z == le.Elevation)
                            {
                                continue;
                            }

                            XYZ splitPoint = null;
                            // Example: ends at Z -5 and 8 with this level at 0 split at Z 0,
                            // giving pieces -5–0 and 0–8; the lower piece lies below the section
                            // box.
                            if (p1.Z < le.Elevation)
                            {
                                splitPoint = new XYZ(p1.X, p1.Y, le.Elevation);
                            }
                            if (p2.Z < le.Elevation)
                            {
                                splitPoint = new XYZ(p2.X, p2.Y, le.Elevation);
                            }
                            if (splitPoint != null)
                            {
                                MepCurveBreak(doc, item, splitPoint);
                            }

                        }
                        catch (Exception)
                        {
                        }
                    }
                    // A plain 3D view without a section box shows the whole model, so its element
                    // list is the starting set for deletion.
                    View3D view3d = CreateView3D(it_doc, doc);
                    it_doc.ActiveView = view3d;
                    ElementId newview3did = view3d.Id;
                    List<Element> allele = new FilteredElementCollector(doc, newview3did).ToList();
                    List<ElementId> deleteIds = new List<ElementId>();
                    foreach (var item in allele)
                    {
                        deleteIds.Add(item.Id);
                    }
                    // Removing every id seen in the storey view leaves only the elements that the
                    // full view shows but the section-boxed view hides.
                    List<ElementId> storeyIds = new List<ElementId>();
                    List<Element> storeyElements = new FilteredElementCollector(doc, it_view.Id).ToList();
                    foreach (var item in storeyElements)
                    {
                        storeyIds.Add(item.Id);
                    }

                    foreach (var item in storeyIds)
                    {
                        deleteIds.Remove(item);
                    }
                    // Each id is deleted on its own and failures are ignored, so an id already
                    // removed with an earlier element, or one Revit refuses to delete, does not
                    // stop the rest.
                    using (var t = new Transaction(doc, "事务"))
                    {
                        t.Start();
                        t.HandleError();
                        foreach (var item in deleteIds)
                        {
                            try
                            {
                                doc.Delete(new List<ElementId>() { item });
                            }
                            catch (Exception)
                            {
                            }

                        }
                        t.Commit();
                    }



                    // The folder text is joined by plain concatenation, so it must end with a
                    // separator for the file to land inside it; e.g. folder out\, name Proj and
                    // level L1 give out\ProjL1.rvt.
                    string pp = formDevice.txt_filepath.Text;
                    string pp_name = formDevice.txt_pjname.Text;
                    // An empty or single-space project name falls back to the model's file name
                    // without its extension.
                    if (pp_name == null || pp_name == "" || pp_name == " ")
                    {
                        pp_name = Path.GetFileNameWithoutExtension(doc.PathName);
                    }
                    string pp_one = pp + pp_name + it_level.Name + ".rvt";
                    // SaveAs writes the trimmed model under the new name, so the source file on
                    // disk never gets the splits and deletions. A storey file from an earlier
                    // export to the same folder is replaced.
                    doc.SaveAs(pp_one, new SaveAsOptions { OverwriteExistingFile = true });

                    // Reopens the original file and makes it active first, so the saved copy is no
                    // longer the active document when it is closed. The next level is then
                    // processed on this fresh document, and the view, splits and deletions of this
                    // pass remain only in the saved storey file.
                    var uidoc_target = UIApp.OpenAndActivateDocument(targetfile);
                    Document doc_target = uidoc_target.Document;
                    doc.Close(false);
                    it_doc = uidoc_target;
                    doc = doc_target;



                }
                // Shown once, after every selected level has been saved.
                TaskDialog.Show("晴川提示", "导出成功!");
            }
            catch (Exception ex)
            {
                TaskDialog.Show("晴川提示", "导出失败!");
                TallaNex.ExportErrorHandling(ex);
            }

        }


        #endregion

        #region 创建三维视图

        /// <summary>
        /// 在当前文档中创建一个三维视图并激活
        /// </summary>
        /// <param name="uIDocument"></param>
        /// <param name="document"></param>
        /// <returns></returns>
        public View3D CreateView3D(UIDocument uIDocument, Document document)
        {
            // Viewing direction toward negative X, positive Y and downward; NewView3D builds the
            // camera from it.
            XYZ direction = new XYZ(-1, 1, -1);
            View3D view3D = null;
            try
            {
                // The 3D view is created whatever the active view is (plan, perspective or
                // isometric); null is returned only when creating it fails.
                using (Transaction tr = new Transaction(document, "sa"))
                {
                    tr.Start();
                    view3D = NewView3D(document, direction);
                    tr.Commit();
                }
            }
            catch (Exception ex)
            {
                // On failure the error is shown and view3D stays null, so the styling step and
                // activation below are skipped.
                DFExecption.ShowException(ex);
            }

            if (view3D != null)
            {
                // Detail level and display style are set in a second transaction once the view
                // exists; the view is activated only after that commits.
                using (Transaction tr = new Transaction(document, "view3d"))
                {
                    tr.Start();
                    if (view3D.CanModifyDetailLevel())
                    {
                        view3D.DetailLevel = ViewDetailLevel.Fine;
                    }
                    view3D.DisplayStyle = DisplayStyle.Realistic;
                    tr.Commit();
                }
                uIDocument.ActiveView = view3D;
            }
            return view3D;
        }

        /// <summary>
        /// Creates an isometric view pointed along direction, or returns null when no 3D view type
        /// is found.
        /// </summary>
        private View3D NewView3D(Document Doc, XYZ direction)
        {
            View3D view3D = null;
            ElementId typeId = GetView3DFamilyTypeId(Doc);
            if (null == typeId)
            {
                return null;
            }

            view3D = View3D.CreateIsometric(Doc, typeId);
            if (view3D != null)
            {
                // The eye sits ten units along the direction from the origin, and forward is the
                // direction itself.
                XYZ eye = direction * 10;
                XYZ forward = direction;
                XYZ side = new XYZ(direction.X, direction.Y, 0);
                XYZ up = null;
                // A straight up or down direction has no horizontal part, so Y is used as up in
                // that case.
                if (side.IsAlmostEqualTo(XYZ.Zero))
                {
                    up = XYZ.BasisY;
                }
                else
                {
                    // Side is the horizontal part turned a quarter turn clockwise about Z, e.g.
                    // (-1, 1, -1) gives (-1, 1, 0), then (1, 1, 0). Up is forward turned a quarter
                    // turn about that side, which keeps it perpendicular to forward as
                    // ViewOrientation3D requires.
                    side = RotateTo(side, -Math.PI / 2, XYZ.BasisZ);
                    up = RotateTo(forward, Math.PI / 2, side);
                }
                ViewOrientation3D orientation = new ViewOrientation3D(eye, up, forward);
                view3D.SetOrientation(orientation);
                view3D.get_Parameter(BuiltInParameter.VIEW_DISCIPLINE).Set(1);
            }
            return view3D;
        }

        /// <summary>
        /// Returns the first 3D view family type in the model; its id is used to create the
        /// isometric view.
        /// </summary>
        private ElementId GetView3DFamilyTypeId(Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            IEnumerable<ViewFamilyType> viewFamilyTypes = collector.OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().Where(x => x.ViewFamily == ViewFamily.ThreeDimensional);
            if (viewFamilyTypes.First() == null)
            {
                TaskDialog.Show("R", "空集合");
                return null;
            }
            return viewFamilyTypes.First().Id;
        }

        /// <summary>
        /// Rotates about an axis through the origin; with no translation the result also serves as
        /// a rotated direction vector.
        /// </summary>
        private static XYZ RotateTo(XYZ xyz, double angle, XYZ axis)
        {
            Transform transform = Transform.CreateRotationAtPoint(axis, angle, new XYZ(0, 0, 0));
            return TransformPoint(xyz, transform);
        }

        /// <summary>
        /// Applies the transform by hand: origin plus each coordinate times the matching basis
        /// vector, the same as mapping a point through the transform.
        /// </summary>
        private static XYZ TransformPoint(XYZ point, Transform transform)
        {
            double x = point.X;
            double y = point.Y;
            double z = point.Z;
            XYZ b0 = transform.get_Basis(0);
            XYZ b1 = transform.get_Basis(1);
            XYZ b2 = transform.get_Basis(2);
            XYZ origin = transform.Origin;
            double xTemp = x * b0.X + y * b1.X + z * b2.X + origin.X;
            double yTemp = x * b0.Y + y * b1.Y + z * b2.Y + origin.Y;
            double zTemp = x * b0.Z + y * b1.Z + z * b2.Z + origin.Z;
            return new XYZ(xTemp, yTemp, zTemp);
        }

        #endregion

        #region 2扫描需要生成图纸的首层平面的档层    如非首层楼层，则导出该楼层及以上楼层的外包围盒

        /// <summary>
        /// 根据唯一首层标高生成外包在框的三维视图
        /// </summary>
        /// <param name="document"></param>
        /// <param name="levels"></param>
        /// <param name="thilevel"></param>
        /// <param name="toplevel"></param>
        /// <returns></returns>
        public View CreateView3D_BOX(Document document, List<Level> levels, Level thilevel, Level toplevel = null)
        {

            // Returns a 3D view whose section box runs from just above thilevel to just below
            // toplevel, or to the model's top when toplevel is null; in X and Y the box covers the
            // whole model.
            List<ViewFamilyType> viewfamilytypes = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().ToList();


            // The first floor plan type is used only for a temporary plan view that measures the
            // model.
            ViewFamilyType viewFamilyType = viewfamilytypes.Where(m => m.ViewFamily == ViewFamily.FloorPlan).First();


            ViewFamilyType view3Dfamilytype = viewfamilytypes.Where(m => m.ViewFamily == ViewFamily.ThreeDimensional).First();

            levels = levels.OrderBy(x => x.Elevation).ToList();

            #region 计算高度上下端打断 生成三维视图
            Level firstlevel = thilevel;
            Level endlevel = null;
            if (toplevel != null)
            {
                endlevel = toplevel;
            }

            Categories categories = document.Settings.Categories;

            // Only model categories are kept, so annotation and other non-model elements do not
            // widen the box.
            List<Category> categorieslist = categories.Cast<Category>().Where(m => m.CategoryType == Autodesk.Revit.DB.CategoryType.Model).ToList();

            List<ElementFilter> filterlist = new List<ElementFilter>();
            foreach (Category item in categorieslist)
            {

                ElementCategoryFilter elementCategoryFilter = new ElementCategoryFilter(item.Id);
                filterlist.Add(elementCategoryFilter);
            }


            LogicalOrFilter filter = new LogicalOrFilter(filterlist);

            FilteredElementCollector collector = new FilteredElementCollector(document);

            // Element types are excluded, so only placed instances go into the group.
            IEnumerable<Element> elements = collector.WherePasses(filter).WhereElementIsNotElementType().Where(m => m.Category.CategoryType == Autodesk.Revit.DB.CategoryType.Model);

            List<ElementId> ids = elements.Select(m => m.Id).ToList();

            BoundingBoxXYZ box = null;



            //以选定高度过滤包围盒
            using (Transaction tr = new Transaction(document, "temtransaction"))
            {
                // The group and the plan view exist only to read the box: the group's bounding box
                // in a plan on this level spans every collected element, and the rollback then
                // removes both.
                tr.Start();
                tr.HandleError();



                Group group = document.Create.NewGroup(ids);

                ViewPlan viewPlan = ViewPlan.Create(document, viewFamilyType.Id, firstlevel.Id);

                box = group.get_BoundingBox(viewPlan);

                tr.RollBack();
            }



            // The Z range starts at this level's elevation, while X and Y come from the measured
            // box.
            double lowele = firstlevel.Elevation;

            double highele = 0;
            if (endlevel != null)
            {
                // endlevel is non-null on this branch, so its elevation is always the one used.
                highele = (endlevel?.Elevation) ?? box.Max.Z;
            }
            else
            {
                // The highest storey has no level above it, so its box reaches the model's top.
                highele = box.Max.Z;
            }




            #endregion

            XYZ min = box.Min;
            XYZ max = box.Max;

            // Both Z faces move inward by the same small margin, e.g. levels at 0 and 10 give a
            // box from about 0.066 to 9.934 in the model's internal units.
            BoundingBoxXYZ newbox = new BoundingBoxXYZ()
            {

                Min = new XYZ(min.X, min.Y, lowele + 0.0656167979002625),

                Max = new XYZ(max.X, max.Y, highele - 0.0656167979002625),

            };
            View3D new3dview = null;
            //创建三维视图定为选择层的范围

            TransactionHelper.Invoke(document, m =>
            {
                //创建完整三维视图


               new3dview = View3D.CreateIsometric(document, view3Dfamilytype.Id);

               
                // The section box limits what the view shows, and the export's view-filtered
                // collectors rely on that limit.
                new3dview.SetSectionBox(newbox);

            }, "楼层三维");

            //隐藏三维视图的剖面框

            using (Transaction tr = new Transaction(document, "事务"))
            {
                // Hides the section box outline in the new view; the last section box element that
                // can be hidden there is the one chosen.
                tr.Start();
                tr.HandleError();
                List<Element> sectionBoxes = new FilteredElementCollector(document, new3dview.Id).OfCategory(BuiltInCategory.OST_SectionBox).ToList();

                Element sectionBox = null;
                foreach (Element item in sectionBoxes)
                {
                    if (item.CanBeHidden(new3dview))
                    {
                        sectionBox = item;
                    }
                    else
                    {

                    }

                }

                List<ElementId> hideIds = new List<ElementId>();
                hideIds.Add(sectionBox.Id);
                if (sectionBox.IsHidden(new3dview))
                {

                }
                else
                {
                    new3dview.HideElements(hideIds);
                }
                tr.Commit();
            }



            return new3dview;
        }

        #endregion


        #region 收集
        public List<Level> GetSeleItem()
        {
            // Returns the levels whose names are checked in the form, in the order of the checked
            // items; names with no matching level are skipped, and when nothing is checked the
            // user is prompted and null is returned.
            List<Level> levels = new List<Level>();

            List<string> sels = formDevice.comboxcontrol.ItemsSource.Where(x => x.IsSelect).ToList().ConvertAll(x => x.Name);

            if (sels.Count > 0)
            {

                var level_list = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).ToList().ConvertAll((x) => x as Level);
                sels.ForEach((l) =>
                {
                    // Matches by exact name and takes the first match.
                    Level fl = level_list.Where(x => x.Name.Equals(l)).FirstOrDefault();

                    if (fl != null) levels.Add(fl);
                });

            }

            else
            {
                TaskDialog.Show("晴川提示", "请先选择楼层!");
                return null;
            }

            return levels;
        }
        public List<Level> GetAllLevel()
        {
            // Every level in the active document, lowest elevation first.
            var level_list = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).ToList().ConvertAll((x) => x as Level);

            level_list = level_list.OrderBy(x => x.Elevation).ToList();
            return level_list;
        }

        #endregion

        #region 装料
        public void LoadLevel()
        {
            try
            {
                // Fills the form's list with one entry per level name, lowest first; GetSeleItem
                // later maps the checked names back to levels, and any error is shown rather than
                // thrown.
                var level_list = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Level)).ToList().ConvertAll((x) => x as Level);

                level_list = level_list.OrderBy(x => x.Elevation).ToList();

                List<NativeDataInfo> dataInfos = new List<NativeDataInfo>();
                level_list.OrderBy(x => x.Elevation).ToList().ForEach(x =>
                {
                    dataInfos.Add(new NativeDataInfo() { Name = x.Name });
                }
                );

                formDevice.comboxcontrol.ItemsSource = dataInfos;
            }
            catch (Exception ex)
            {
                DFExecption.ShowException(ex);
            }
        }



        #endregion

        #region 加载窗体

        /// <summary>
        /// Registers the external event before building the form, since the form receives it. The
        /// window is placed at a fixed screen position and shown modeless, so DoWork returns while
        /// it stays open.
        /// </summary>
        public void LoadForm()
        {
            externalEvent = new ExternalEventPro(Doc, null);
            externalEvent.RegisterEvent();
            formDevice = new FormDeviceExport(this, externalEvent);
            formDevice.SetWinOwner();
            formDevice.WindowStartupLocation = WindowStartupLocation.Manual;
            formDevice.Left = 225;
            formDevice.Top = 170;
            formDevice.Show();
        }
        #endregion


        #region 管线打断
        /// <summary>
        /// Splits a pipe in two at a point by copying it in place. The original is cut back to run
        /// from its start to the point, and the copy runs from the point to the old end. Both
        /// changes share one transaction, so a failure rolls the pipe back unchanged.
        /// </summary>
        public void MepCurveBreak(Document document, Autodesk.Revit.DB.Plumbing.Pipe pipe, XYZ xYZ)
        {



            XYZ xYZ1 = xYZ;

            Reference reference = new Reference(pipe);

            MEPCurve mep = MepUtil.GetElement(reference, document) as MEPCurve;
            Line mepLine2 = ((mep.Location as LocationCurve).Curve as Line);

            // The split point is first passed through MepUtil.ProjectToXLine with the pipe's line,
            // and that result is where the two pieces meet.
            xYZ1 = MepUtil.ProjectToXLine(xYZ1, mepLine2);
            XYZ lSPoint2 = MepUtil.StartPoint(mepLine2), lEPoint2 = MepUtil.EndPoint(mepLine2);

            XYZ copyStart = lSPoint2,
                 copyEnd = xYZ1,
                 copyCurr_Start = xYZ1,
                 copyCurr_End = lEPoint2;
            Transaction trans = new Transaction(document, "MepCurveBreak");
            try
            {
                trans.Start();

                // A zero translation puts the copy exactly on top of the original until its curve
                // is reset below.
                ElementId copyID = ElementTransformUtils.CopyElement(document, mep.Id, new XYZ()).First();
                MEPCurve copyMep = MepUtil.GetElement(copyID, document) as MEPCurve;

                chagnemeplen(mep, copyStart, copyEnd);
                chagnemeplen(copyMep, copyCurr_Start, copyCurr_End);
                trans.Commit();

            }
            catch (Exception ex)
            {
                TallaNex.ExportErrorHandling(ex);
                // Rollback is attempted only while the transaction is still open, since one that
                // has already ended cannot be rolled back.
                if (trans.GetStatus() == TransactionStatus.Started)
                {
                    trans.RollBack();
                }
            }
        }


        #endregion

        #region 重设管线端点
        /// <summary>
        /// Replaces the pipe's location curve with a straight line between the two points, which
        /// moves both ends at once.
        /// </summary>
        private void chagnemeplen(MEPCurve mep, XYZ p1, XYZ p2)
        {
            (mep.Location as LocationCurve).Curve = Line.CreateBound(p1, p2);
        }
        #endregion
    }
}
