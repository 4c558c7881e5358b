/*
 * A Revit command that opens a non-modal window listing the model groups whose names contain 跨层构件,
 * then exports the ticked groups as a separate .rvt file. To export, it makes an isometric 3D
 * view, deletes every element visible in that view except the chosen groups and their member
 * elements, and saves the reduced document under a folder path plus project name. The form and the
 * external event are fields created by LoadForm. LoadMember and ExportMember read or fill that
 * form, so LoadForm must run first.
 */
using Autodesk.Revit.Attributes;
using ObnoRex.Common.Util;
using Autodesk.Revit.DB;
using System;
 
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.Common.Bim.Revit;
using System.Windows;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.DB.Electrical;

 
using System.Collections.Generic;
using System.Linq;
 
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using ObnoRex.Common.Bim.Form;
 
 
using UniversalTools.FenroTor;
using UniversalTools.LevelExport.form;
using UniversalTools.LevelExport.util;
using UniversalTools.ExtEvent;

namespace UniversalTools.LevelExport.cmd
{
    [Autodesk.Revit.Attributes.TransactionAttribute(TransactionMode.Manual)]

    public class CmdCrossLayerExport : YjBaseCommand
    {
        /// <summary>
        /// Set in LoadForm; stays null until then. LoadMember writes its combo list and
        /// ExportMember reads its text boxes and ticked items.
        /// </summary>
        private FormCrossLayerExport formCrossLayer;
        /// <summary>
        /// Created with Doc, registered in LoadForm and handed to the form's constructor.
        /// </summary>
        private ExternalEventPro externalEvent;

        /// <summary>
        /// The form is shown with Show, not ShowDialog, so this returns Succeeded while the window
        /// stays open; the export happens in a later call, not here.
        /// </summary>
        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            LoadForm();
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// 导出主程
        /// </summary>
        public void ExportMember()
        {
            try
            {
                string path = formCrossLayer.txt_filepath.Text;
                string pjName = formCrossLayer.txt_pjname.Text;

                // Only null or empty is rejected; a path of spaces passes and fails later at
                // SaveAs.
                if (path == null || path == "")
                {
                    TaskDialog.Show("蓝海提示", "请选择保存地址!");
                    return;
                }
                if (pjName == null || pjName == "")
                {
                    TaskDialog.Show("蓝海提示", "请输入项目名称!");
                    return;
                }

                // Null means nothing was ticked and a message was already shown, so it returns
                // without a second dialog. An empty list means ticked ids matched no group in the
                // document.
                List<Group> select_list = this.GetSeleItemMember();
                if (select_list == null)
                {
                    return;
                }
                if (select_list.Count == 0)
                {
                    TaskDialog.Show("蓝海提示", "请选择导出构件!");
                    return;
                }

                // Collects the ids to keep: each selected group and its member ids.
                List<ElementId> deleteIds = new List<ElementId>();
                foreach (Group group in select_list)
                {
                    deleteIds.Add(group.Id);
                    deleteIds.AddRange(group.GetMemberIds().ToList());
                }

                View3D view3D = this.CreateView3D();
                UIDoc.ActiveView = view3D;

                ElementId viewid = view3D.Id;
                // The collector is scoped to the new view, so it yields only elements visible
                // there. These, minus the kept ids, are the deletion list.
                List<Element> View3D_list = new FilteredElementCollector(Doc, viewid).ToList();
                List<ElementId> deleteviewIds = new List<ElementId>();

                foreach (Element View3D_item in View3D_list)
                {
                    deleteviewIds.Add(View3D_item.Id);
                }

                // Removing an id that is not in the list does nothing, so kept ids that were not
                // visible in the view are harmless.
                foreach (ElementId deleteId in deleteIds)
                {
                    deleteviewIds.Remove(deleteId);
                }

                using (Transaction tran = new Transaction(Doc, "事务"))
                {
                    tran.Start();

                    JtTransaction.HandleError(tran);

                    // Elements are deleted one at a time so that one failed Delete does not
                    // abandon the rest. Deleting an element can also remove its dependents, so a
                    // later id may already be gone and throw, which the catch skips.
                    foreach (ElementId item in deleteviewIds)
                    {
                        try
                        {
                            Doc.Delete(new List<ElementId>() { item });
                        }
                        catch (Exception)
                        {
                            continue;
                        }
                    }

                    tran.Commit();
                }

                // The name is appended directly to the folder text, so the folder must end with a
                // separator. For example, "D:\out\" + "Proj" gives "D:\out\Proj.rvt", but "D:\out"
                // would give "D:\outProj.rvt".
                string path_ = formCrossLayer.txt_filepath.Text;
                string name = formCrossLayer.txt_pjname.Text;
                string full_path = path_ + name + ".rvt";

                // SaveAs runs after the transaction has committed, so the file holds the reduced
                // model. The open document is also reduced at this point and now points at the new
                // file. A file of that name from an earlier export is replaced.
                Doc.SaveAs(full_path, new SaveAsOptions { OverwriteExistingFile = true });

            }
            catch (Exception ex)
            {
                // Any exception from validation through SaveAs ends here, and the method returns
                // normally.
                TallaNex.ExportErrorHandling(ex);
            }
        }

        public View3D CreateView3D()
        {
            // View direction (-1, 1, -1): toward -X and +Y and downward.
            XYZ xyz = new XYZ(-1, 1, -1);
            View3D view3d = null;

            try
            {
                // The new isometric view does not depend on the active view, so it is made from a
                // plan or perspective view as well. view3d stays null only when creating it fails.
                using (Transaction transaction = new Transaction(this.Doc, "sa"))
                {
                    transaction.Start();
                    view3d = this.NewView3D(this.Doc, xyz);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                DFExecption.ShowException(ex, null);
            }

            // Styling is a second transaction so that a failed creation, which leaves view3d null,
            // skips it entirely.
            if ((view3d != null))
            {
                using (Transaction transaction = new Transaction(this.Doc, "view3d"))
                {
                    transaction.Start();

                    // Detail level is set only when the view allows it, and the realistic style is
                    // always applied.
                    if (view3d.CanModifyDetailLevel())
                    {
                        view3d.DetailLevel = ViewDetailLevel.Fine;
                    }

                    view3d.DisplayStyle = DisplayStyle.Realistic;
                    transaction.Commit();
                }

                // The active view is changed only after the transaction commits, because Revit
                // does not allow switching views while one is open.
                UIDoc.ActiveView = view3d;
            }

            return view3d;
        }

        /// <summary>
        /// Builds the orientation from direction. For (-1, 1, -1), the eye is (-10, 10, -10). Side
        /// starts as (-1, 1, 0) and turning it -90° about Z gives (1, 1, 0). Up is the forward
        /// direction turned a quarter turn about that side axis.
        /// </summary>
        private View3D NewView3D(Autodesk.Revit.DB.Document Doc, XYZ direction)
        {
            View3D view = null;
            ElementId id = this.GetView3DFamilyTypeId(Doc);

            // When no 3D view type is found, the result is null.
            if (null == id)
            {
                return null;
            }

            view = View3D.CreateIsometric(Doc, id);

            if (view != null)
            {
                XYZ eye = direction * 10;
                XYZ forward = direction;
                XYZ side = new XYZ(direction.X, direction.Y, 0);
                XYZ up = null;

                // For a straight up or down direction, the horizontal part is zero and no side
                // axis exists, so Y is used as up.
                if (side.IsAlmostEqualTo(XYZ.Zero))
                {
                    up = XYZ.BasisY;
                }
                else
                {
                    side = RotateTo(side, -Math.PI / 2, XYZ.BasisZ);
                    up = RotateTo(forward, Math.PI / 2, side);
                }

                ViewOrientation3D orientatin = new ViewOrientation3D(eye, up, forward);

                view.SetOrientation(orientatin);

                // Turns the annotation crop on by setting the parameter to 1.
                view.get_Parameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE).Set(1);
            }

            return view;
        }

        /// <summary>
        /// Returns the id of the first view family type whose family is ThreeDimensional, searched
        /// in this.Doc.
        /// </summary>
        private ElementId GetView3DFamilyTypeId(Autodesk.Revit.DB.Document doc)
        {
            FilteredElementCollector filteredElementCollector = new FilteredElementCollector(this.Doc);
            IEnumerable<ViewFamilyType> viewFamilyTypes = from x in filteredElementCollector.OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>() where x.ViewFamily == ViewFamily.ThreeDimensional select x;

            if ((viewFamilyTypes.First<ViewFamilyType>() == null))
            {
                TaskDialog.Show("R", "空集合");

                return null;
            }

            return viewFamilyTypes.First<ViewFamilyType>().Id;
        }

        /// <summary>
        /// Rotates by angle radians about an axis through the origin.
        /// </summary>
        private static XYZ RotateTo(XYZ xyz, double angle, XYZ axis)
        {
            Transform transform = Transform.CreateRotationAtPoint(axis, angle, new XYZ(0, 0, 0));
            return TransformPoint(xyz, transform);
        }

        /// <summary>
        /// Applies the transform by hand: each coordinate is the matching row of x·BasisX +
        /// y·BasisY + z·BasisZ + Origin, the same result as Transform.OfPoint.
        /// </summary>
        private static XYZ TransformPoint(XYZ point, Transform transform)
        {
            double para_x = point.X, para_y = point.Y, para_z = point.Z;
            XYZ basisX = transform.get_Basis(0);
            XYZ basisY = transform.get_Basis(1);
            XYZ basisZ = transform.get_Basis(2);
            XYZ origin = transform.Origin;
            double x = para_x * basisX.X + para_y * basisY.X + para_z * basisZ.X + origin.X;
            double y = para_x * basisX.Y + para_y * basisY.Y + para_z * basisZ.Y + origin.Y;
            double z = para_x * basisX.Z + para_y * basisY.Z + para_z * basisZ.Z + origin.Z;
            return new XYZ(x, y, z);
        }

        /// <summary>
        /// 获取导出构件的ID集合
        /// </summary>
        /// <returns></returns>
        public List<Group> GetSeleItemMember()
        {
            List<Group> groups = new List<Group>();
            // Ids of the combo items whose IsSelect is true.
            List<int> selectedIds = formCrossLayer.comboxcontrol.ItemsSource.Where(x => x.IsSelect == true).ToList().ConvertAll(x => x.ID);

            if (selectedIds.Count > 0)
            {
                // All groups are collected once and each ticked id is matched against them. Ids
                // with no matching group, for example a group deleted after loading, are skipped
                // silently.
                List<Group> group_list = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().ToList();

                selectedIds.ForEach(l =>
                {
                    Group group = group_list.Where(x => x.Id.IntegerValue == l).FirstOrDefault();
                    if (group != null) groups.Add(group);
                });
            }
            else
            {
                TaskDialog.Show("蓝海提示", "请选择导出构件!");
                return null;
            }
            return groups;
        }

        /// <summary>
        /// 加载所有构件组
        /// </summary>
        public void LoadMember()
        {
            try
            {
                // Any group whose name contains the substring is listed, wherever it appears in
                // the name.
                List<Group> groups = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("跨层构件")).ToList();
                List<NativeDataInfo> dataInfos = new List<NativeDataInfo>();

                groups.ForEach(x =>
                {
                    NativeDataInfo info = new NativeDataInfo();
                    info.ID = x.Id.IntegerValue;
                    info.Name = x.Name;
                    dataInfos.Add(info);
                });

                // Replaces the whole item list, so earlier ticks are lost when this runs again.
                formCrossLayer.comboxcontrol.ItemsSource = dataInfos;
            }
            catch (Exception ex)
            {
                TallaNex.ExportErrorHandling(ex);
            }
        }


        public void LoadForm()
        {
            // The event is registered before the form receives it, so the form can raise it.
            externalEvent = new ExternalEventPro(Doc, null);
            externalEvent.RegisterEvent();

            formCrossLayer = new FormCrossLayerExport(this, externalEvent);
            ParentWPFOwner.SetWinOwner(formCrossLayer);
            // Places the window at fixed coordinates 225, 170 in WPF device-independent units, not
            // centred on its owner.
            formCrossLayer.WindowStartupLocation = WindowStartupLocation.Manual;
            formCrossLayer.Left = 225;
            formCrossLayer.Top = 170;
            formCrossLayer.Show();
        }
    }
}
