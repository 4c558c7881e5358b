/*
 * Exports chosen levels of the open Revit model either as one .rvt file per level or as one file
 * covering all chosen levels. DoWork shows a modeless level form, and CmdMain reads that form's
 * checkbox to pick StartExport_alone or StartExport. For each level, both paths build a
 * section-boxed 3D view with CreateView3D and keep what that view shows. They then keep or delete
 * groups whose names contain 楼板, 太阳能, 空调板, 栏杆, 散水, 门厅 or 跨层构件 by matching the level name, and
 * clamp walls and stairs to the slice. Finally they delete everything else and call SaveAs. The
 * per-level path reopens the source file after each save so the next level starts from the
 * unchanged model, while StartExport_fei, Export_Element and Load_Element copy elements between
 * documents.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.Common.Bim.Form;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.Common.Util;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using UniversalTools.BuildPath;
using UniversalTools.ExtEvent;
using UniversalTools.LevelExport.form;
using UniversalTools.LevelExport.util;
using UniversalTools.FenroTor;


namespace UniversalTools.LevelExport.cmd
{
    /// <summary>
    /// Manual mode lets the command open, commit and roll back its own Transactions, which every
    /// export step below depends on.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CmdLevelExport : YjBaseCommand
    {
        /// <summary>
        /// Created and registered in LoadForm and handed to the form together with this command; no
        /// other member of the class reads it.
        /// </summary>
        ExternalEventPro externalEvent;
        /// <summary>
        /// The modeless form whose checkbox, level list, folder box and name box drive CmdMain,
        /// GetSeleItem and the save steps; it stays null until LoadForm runs, so those members can
        /// only work after DoWork.
        /// </summary>
        FormLevelExport formLevel;
        /// <summary>
        /// Set in DoWork; StartExport_fei needs it to create a project from a template, and
        /// Load_Element needs it to open a file.
        /// </summary>
        private Autodesk.Revit.ApplicationServices.Application app = null;
        /// <summary>
        /// Handed to Selection.SetElementIds before each section view is collected; CreateView3D
        /// and StartExport_fei declare locals of the same name that hide this field.
        /// </summary>
        List<ElementId> eids = new List<ElementId>();
        /// <summary>
        /// 开图闲务入口
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public override Autodesk.Revit.UI.Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements) {
            // Stored now because the export methods run later, after DoWork has already returned.
            app = commandData.Application.Application;
            // The form is shown modeless, so DoWork reports Succeeded at once and the export only
            // runs when the form calls back into this command.
            LoadForm();
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// IsChecked is a nullable bool, so an unchecked box and an indeterminate box both lead to
        /// the combined export.
        /// </summary>
        public void CmdMain()
        {
            if (formLevel.ck_export.IsChecked == true)
            {
                // Checked: one file per selected level, each named after its level.
                StartExport_alone();
            }
            else
            {
                // Unchecked: a single file that keeps every selected level's slice.
                StartExport();
            }
        }

        /// <summary>
        /// Runs a full slice, prune, clamp and save pass for each selected level, and reopens the
        /// source after each save. An exception in any pass ends the whole run in the outer catch,
        /// and files written by earlier passes stay on disk.
        /// </summary>
        public void StartExport_alone()
        {
            try
            {
                // Levels are carried as integer ids rather than Level objects, because the working
                // document is closed and reopened at the end of each pass, and only ids can be
                // resolved again in the reopened document.
                List<Autodesk.Revit.DB.Level> levels = GetSeleItem();
                List<int> levelsid = new List<int>();
                foreach (var lv in levels)
                {
                    levelsid.Add(lv.Id.IntegerValue);
                }
                // GetAllLevel sorts by elevation, so alllevelsid and the AllLevel list rebuilt
                // from it are in ascending order; the index arithmetic for the levels below and
                // above relies on that.
                List<Autodesk.Revit.DB.Level> alllevels = GetAllLevel();
                List<int> alllevelsid = new List<int>();
                foreach (var lv in alllevels)
                {
                    alllevelsid.Add(lv.Id.IntegerValue);
                }
                // Read before the loop because SaveAs retargets the document to the exported file;
                // this path to the source is what gets reopened after each save.
                string activedocName = Doc.PathName;
                // Locals stand in for UIDoc and Doc because both are replaced by the reopened
                // document at the end of every pass.
                UIDocument uIDocument = UIDoc;
                Autodesk.Revit.DB.Document document = Doc;
                foreach (var lid in levelsid)
                {
                    //当前选择楼层
                    Autodesk.Revit.DB.Level it_level = document.GetElement(new Autodesk.Revit.DB.ElementId(lid)) as Autodesk.Revit.DB.Level;
                    //文档里面的全部楼层
                    List<Autodesk.Revit.DB.Level> AllLevel = new List<Autodesk.Revit.DB.Level>();
                    // Rebuilt on each pass from the stored ids, so every Level object belongs to
                    // the document that is current for this pass.
                    foreach (var lid_2 in alllevelsid)
                    {
                        Autodesk.Revit.DB.Level tlevel = document.GetElement(new Autodesk.Revit.DB.ElementId(lid_2)) as Autodesk.Revit.DB.Level;
                        AllLevel.Add(tlevel);
                    }
                    //创建三维视图
                    Autodesk.Revit.DB.View viewresult = null;
                    // Reset for each level, so an answer at the zero level affects only that
                    // level's pass; true means walls and stairs starting below the level get their
                    // base moved up to it.
                    bool clampbase = true;
                    // The comparison is exact: only a level whose elevation is exactly zero gets
                    // the dialog, and a level at any other elevation is handled as a roof or an
                    // ordinary floor.
                    if (it_level.Elevation == 0)                     //0标高楼层
                    {
                        TaskDialog taskDialog = new TaskDialog("青岩提示");
                        taskDialog.MainContent = "检测到当前标高为正负零标高，是否将此楼层底部限制划分到室外地坪标高!";
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "是");
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "否");
                        // Closing the dialog without picking a link matches neither result below,
                        // so clampbase stays true and the section starts at the level itself.
                        TaskDialogResult taskDialogResult = taskDialog.Show();
                        if (taskDialogResult == TaskDialogResult.CommandLink1)
                        {
                            // Choosing 是 sets clampbase to false. This extends the bottom
                            // downward and also turns off base clamping for walls and stairs later
                            // on.
                            clampbase = false;
                        }
                        if (taskDialogResult == TaskDialogResult.CommandLink2)
                        {
                            clampbase = true;
                        }
                        if (clampbase == false)
                        {
                            //创建三维视图
                            var templevel = AllLevel.Where(x => x.Id.Equals(it_level.Id)).First();
                            // With levels at elevations -1.5, 0 and 10, the zero level is at index
                            // 1, so index 0 (-1.5) becomes the base and the section runs from -1.5
                            // up to 10.
                            var templevelindex = AllLevel.IndexOf(templevel);
                            // The level just below in elevation order becomes the section base, so
                            // the zero floor reaches down to the outdoor grade level. When the zero
                            // level is the lowest there is none, and the section starts at the level.
                            var baselevel = AllLevel.ElementAtOrDefault(templevelindex - 1);
                            // The level below only lowers the section bottom; CreateView3D still
                            // picks the next level above as the top because no top level is
                            // passed.
                            viewresult = CreateView3D(document, AllLevel, it_level, baselevel, null);
                        }
                        else
                        {
                            // 否 keeps the plain slice, from this level's elevation up to the next
                            // level above.
                            viewresult = CreateView3D(document, AllLevel, it_level, null, null);
                        }
                    }
                    else if (it_level.Name.Contains("屋顶"))                //屋顶楼层
                    {
                        // Reached only for nonzero levels because the zero check comes first;
                        // AllLevel is ascending, so Last is the highest level, and it becomes the
                        // section top instead of the next level up.
                        var toplevel = AllLevel.Last();
                        viewresult = CreateView3D(document, AllLevel, it_level, null, toplevel);
                    }
                    else                      //其它楼层
                    {
                        // Ordinary floor: from this level to the next level above, or to the top
                        // of the model when no level is above.
                        viewresult = CreateView3D(document, AllLevel, it_level, null, null);
                    }
                    uIDocument.ActiveView = viewresult;
                    // The eids field is never filled, so this clears the
                    // selection before collecting.
                    uIDocument.Selection.SetElementIds(eids);
                    List<ElementId> getelementbefore = new List<ElementId>();
                    // A view-scoped collector yields the elements visible in that view, so this is
                    // everything the section box shows, including walls and stairs that only pass
                    // through the slice; this set is what the level keeps and what is clamped
                    // later.
                    List<Element> filloutelement = new FilteredElementCollector(document, viewresult.Id).ToList();
                    foreach (var element in filloutelement)
                    {
                        getelementbefore.Add(element.Id);
                    }
                    // An isometric view without a section box shows the whole model; its elements
                    // are the starting list of candidates for deletion.
                    View3D view3D = CreateView3D(uIDocument, document);
                    uIDocument.ActiveView = view3D;
                    ElementId view3did = view3D.Id;
                    List<Element> filloutelement_2 = new FilteredElementCollector(document, view3did).ToList();
                    List<ElementId> getelementafter = new List<ElementId>();
                    foreach (var ele in filloutelement_2)
                    {
                        getelementafter.Add(ele.Id);
                    }
                    // Taking away what the section shows leaves getelementafter with only the
                    // elements outside the slice; List.Remove drops one occurrence and ignores ids
                    // that are not present.
                    foreach (var ele in getelementbefore)
                    {
                        getelementafter.Remove(ele);
                    }
                    //楼板
                    // Slab handling depends on the group naming convention: a slab group's name
                    // must contain both 楼板 and the name of the level it belongs to.
                    var bangandergroup = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("楼板")).ToList();
                    // With no slab groups, no dialog appears and no slab group is kept or deleted.
                    if (bangandergroup.Count > 0)
                    {
                        TaskDialog taskDialog = new TaskDialog("青岩提示");
                        taskDialog.MainContent = "当前楼层显示底板还是顶板!";
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "底板");
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "顶板");
                        TaskDialogResult taskDialogResult = taskDialog.Show();
                        if (taskDialogResult == TaskDialogResult.CommandLink1)
                        {
                            // Matching uses Contains, so with levels named 1F and 11F a group
                            // named 11F楼板 also matches 1F, and FirstOrDefault takes whichever of
                            // them the collector yields first.
                            var seletegroup = bangandergroup.Where(x => x.Name.Contains(it_level.Name)).FirstOrDefault();
                            if (seletegroup != null)
                            {
                                // The group element and all of its members leave the deletion
                                // list, so this slab survives the final pass even where it lies
                                // outside the section box.
                                var memids = seletegroup.GetMemberIds().ToList();
                                memids.Add(seletegroup.Id);
                                foreach (var id in memids)
                                {
                                    getelementafter.Remove(id);
                                }
                                // Every slab group whose name lacks the level name is deleted,
                                // while any group that contains the name as a substring is kept
                                // along with the chosen one.
                                List<ElementId> tempremoveids = new List<ElementId>();
                                foreach (var group in bangandergroup)
                                {
                                    if (!group.Name.Contains(it_level.Name))
                                    {
                                        tempremoveids.Add(group.Id);
                                    }
                                }
                                // Each deletion commits in its own transaction, so later
                                // collectors in this pass no longer see the deleted groups.
                                using (Transaction transaction = new Transaction(document, "事务"))
                                {
                                    transaction.Start();
                                    #region 防错机制代码     

                                    JtTransaction.HandleError(transaction);
                                    #endregion
                                    document.Delete(tempremoveids);
                                    transaction.Commit();
                                }
                            }
                        }
                        // 顶板 keeps the slab group named after the next level up, which serves as
                        // this floor's ceiling.
                        if (taskDialogResult == TaskDialogResult.CommandLink2)
                        {
                            var templevel = AllLevel.Where(x => x.Id.Equals(it_level.Id)).First();
                            var templevelindex = AllLevel.IndexOf(templevel);
                            // The index is taken in the elevation-sorted list, so index + 1 is the
                            // next level up. The top level has none, so no slab group is kept for it.
                            var upperLevel = AllLevel.ElementAtOrDefault(templevelindex + 1);
                            // The null check inside the lambda means that for the topmost level no
                            // group matches, seletegroup stays null and no slab group is touched.
                            var seletegroup = bangandergroup.Where(x => upperLevel != null && x.Name.Contains(upperLevel.Name)).FirstOrDefault();
                            if (seletegroup != null)
                            {
                                var memids = seletegroup.GetMemberIds().ToList();
                                memids.Add(seletegroup.Id);
                                foreach (var id in memids)
                                {
                                    getelementafter.Remove(id);
                                }
                                List<ElementId> tempremoveids = new List<ElementId>();
                                foreach (var group in bangandergroup)
                                {
                                    // upperLevel is not null here, because seletegroup could only
                                    // be found when it had a value.
                                    if (!group.Name.Contains(upperLevel.Name))
                                    {
                                        tempremoveids.Add(group.Id);
                                    }
                                }
                                using (Transaction transaction = new Transaction(document, "事务"))
                                {
                                    transaction.Start();
                                    #region 防错机制代码     

                                    JtTransaction.HandleError(transaction);
                                    #endregion
                                    document.Delete(tempremoveids);
                                    transaction.Commit();
                                }
                            }
                        }
                    }
                    //太阳能板
                    // Solar panel, air-conditioner slab and railing groups follow the same rule.
                    // The group whose name contains the level name is kept, every other group of
                    // that kind is deleted, and nothing happens when no group matches.
                    var taiyangergroup = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("太阳能")).ToList();
                    // These groups get no dialog and are always matched against the current
                    // level's name, with the same substring rule as the slabs.
                    if (taiyangergroup.Count > 0)
                    {
                        var seletegroup = taiyangergroup.Where(x => x.Name.Contains(it_level.Name)).FirstOrDefault();
                        if (seletegroup != null)
                        {
                            // As with the slabs, the kept group's own id and its members both
                            // leave the deletion list.
                            var memids = seletegroup.GetMemberIds().ToList();
                            memids.Add(seletegroup.Id);
                            foreach (var id in memids)
                            {
                                getelementafter.Remove(id);
                            }
                            List<ElementId> tempremoveids = new List<ElementId>();
                            foreach (var group in taiyangergroup)
                            {
                                if (!group.Name.Contains(it_level.Name))
                                {
                                    tempremoveids.Add(group.Id);
                                }
                            }
                            // The other solar panel groups are deleted right away; the kept
                            // group's members were taken off the deletion list above.
                            using (Transaction transaction = new Transaction(document, "事务"))
                            {
                                transaction.Start();
                                #region 防错机制代码     

                                JtTransaction.HandleError(transaction);
                                #endregion
                                document.Delete(tempremoveids);
                                transaction.Commit();
                            }
                        }
                    }
                    //空调板
                    var aircheckboardgoup = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("空调板")).ToList();
                    // Groups named 空调板 follow the same rule as the solar panel groups, keyed on
                    // the current level's name.
                    if (aircheckboardgoup.Count > 0)
                    {
                        var seletegroup = aircheckboardgoup.Where(x => x.Name.Contains(it_level.Name)).FirstOrDefault();
                        if (seletegroup != null)
                        {
                            var memids = seletegroup.GetMemberIds().ToList();
                            memids.Add(seletegroup.Id);
                            foreach (var id in memids)
                            {
                                getelementafter.Remove(id);
                            }
                            List<ElementId> tempremoveids = new List<ElementId>();
                            foreach (var group in aircheckboardgoup)
                            {
                                if (!group.Name.Contains(it_level.Name))
                                {
                                    tempremoveids.Add(group.Id);
                                }
                            }
                            // The deletion commits before the railing groups are collected.
                            using (Transaction transaction = new Transaction(document, "事务"))
                            {
                                transaction.Start();
                                #region 防错机制代码     

                                JtTransaction.HandleError(transaction);
                                #endregion
                                document.Delete(tempremoveids);
                                transaction.Commit();
                            }
                        }
                    }

                    //栏杆
                    var bannerrelanggroup = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("栏杆")).ToList();
                    // Groups named 栏杆 follow the same keep-one rule; the Chinese comment below
                    // states the intent.
                    if (bannerrelanggroup.Count > 0)
                    {
                        //每层只显示当前楼层的栏杆  删除不是当前楼层的栏杆
                        var seletegroup = bannerrelanggroup.Where(x => x.Name.Contains(it_level.Name)).FirstOrDefault();
                        if (seletegroup != null)
                        {
                            var memids = seletegroup.GetMemberIds().ToList();
                            memids.Add(seletegroup.Id);
                            foreach (var id in memids)
                            {
                                getelementafter.Remove(id);
                            }
                            List<ElementId> tempremoveids = new List<ElementId>();
                            foreach (var group in bannerrelanggroup)
                            {
                                if (!group.Name.Contains(it_level.Name))
                                {
                                    tempremoveids.Add(group.Id);
                                }
                            }
                            using (Transaction transaction = new Transaction(document, "事务"))
                            {
                                transaction.Start();
                                #region 防错机制代码     

                                JtTransaction.HandleError(transaction);
                                #endregion
                                document.Delete(tempremoveids);
                                transaction.Commit();
                            }
                        }
                    }
                    //地下室散水门厅判断
                    if (it_level.Elevation == 0)
                    {
                        // At the zero level, members of the first group named 散水 leave the
                        // deletion list, so they survive even outside the section box; any later
                        // 散水 group is not handled.
                        var sansuigroup = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("散水")).FirstOrDefault();
                        if (sansuigroup != null)
                        {
                            var memids = sansuigroup.GetMemberIds().ToList();
                            memids.Add(sansuigroup.Id);
                            foreach (var id in memids)
                            {
                                getelementafter.Remove(id);
                            }
                        }
                        // Every 门厅 group contributes its members, but the group ids themselves are
                        // not taken off the list.
                        var menting = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("门厅")).ToList();
                        if (menting.Count > 0)
                        {
                            List<ElementId> thiids = new List<ElementId>();
                            foreach (var group in menting)
                            {
                                var memids = group.GetMemberIds().ToList();
                                thiids.AddRange(memids);
                            }
                            foreach (var id in thiids)
                            {
                                getelementafter.Remove(id);
                            }
                        }
                    }
                    else
                    {
                        // On any other level the same members are appended to the deletion list,
                        // so they are removed even when the slice shows them.
                        var sansuigroup = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("散水")).FirstOrDefault();
                        if (sansuigroup != null)
                        {
                            var memids = sansuigroup.GetMemberIds().ToList();
                            memids.Add(sansuigroup.Id);
                            foreach (var id in memids)
                            {
                                // Add can put an id in the list twice; the final loop deletes one
                                // id at a time, so the second attempt fails inside its own try.
                                getelementafter.Add(id);
                            }
                        }
                        var menting = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("门厅")).ToList();
                        if (menting.Count > 0)
                        {
                            List<ElementId> thiids = new List<ElementId>();
                            foreach (var group in menting)
                            {
                                var memids = group.GetMemberIds().ToList();
                                thiids.AddRange(memids);
                            }
                            foreach (var id in thiids)
                            {
                                getelementafter.Add(id);
                            }
                        }
                    }
                    //跨层构件删除
                    // Members of groups named 跨层构件 are deleted outright in every export, before
                    // the walls and stairs are clamped.
                    var isdeletegroup = new FilteredElementCollector(document).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("跨层构件")).ToList();
                    // Only member ids are gathered; the 跨层构件 group elements themselves are not
                    // added to this list.
                    List<ElementId> deleteids = new List<ElementId>();
                    foreach (var group in isdeletegroup)
                    {
                        if (group != null)
                        {
                            deleteids.AddRange(group.GetMemberIds().ToList());
                        }
                    }
                    //删除
                    using (Transaction transaction = new Transaction(document, "事务"))
                    {
                        transaction.Start();
                        document.Delete(deleteids);
                        transaction.Commit();
                    }
                    // All clamping edits share one transaction and commit together once every kept
                    // element has been visited.
                    using (Transaction transaction = new Transaction(document, "事务"))
                    {
                        transaction.Start();
                        #region 防错机制代码     

                        JtTransaction.HandleError(transaction);
                        #endregion
                        // upperLevel is the next level above the current one.
                        // It is null for the topmost level, and the clamps below then throw
                        // and are caught for each element.
                        var upperLevel = AllLevel.Where(m => m.Elevation > it_level.Elevation)?.OrderBy(m => m.Elevation)?.FirstOrDefault();
                        /*处理模型图元-跨层图元*/
                        foreach (var ele in getelementbefore)
                        {
                            // Each element has its own try, so an element whose parameter is
                            // missing, read-only or refused by Revit is skipped without undoing
                            // the edits already made to other elements.
                            try
                            {
                                //楼梯跨楼层
                                // Stairs are not family instances; any element that carries the
                                // stairs' level parameters is clamped, other elements are passed by.
                                var stair = document.GetElement(ele);
                                // GetElement returns null for ids already deleted by the group
                                // steps above; the parameter check keeps only elements that carry
                                // the stair top-level parameter.
                                if (stair != null && stair.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM) != null)
                                {
                                    //顶标高限制
                                    var toplevelparameter = document.GetElement(stair.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM).AsElementId()) as Autodesk.Revit.DB.Level;
                                    // A stair from 0 up to 20, exported for a level at 0 whose
                                    // upperLevel is at 10, has its top moved to the level at 10;
                                    // for the topmost level this comparison throws first, so such
                                    // a stair gets no base clamp either.
                                    if (toplevelparameter.Elevation > upperLevel.Elevation)
                                    {
                                        stair.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM).Set(new ElementId(upperLevel.Id.IntegerValue));
                                        // The offset is compared by its formatted display text, so
                                        // it is reset whenever that text is anything other than
                                        // exactly "0".
                                        if (!stair.get_Parameter(BuiltInParameter.STAIRS_TOP_OFFSET).AsValueString().Equals("0"))
                                        {
                                            stair.get_Parameter(BuiltInParameter.STAIRS_TOP_OFFSET).Set(0);
                                        }
                                    }
                                    //底标高限制
                                    if (clampbase)
                                    {
                                        // After 是 at the zero level, clampbase is false, so stairs
                                        // keep their lower base, which matches the lowered section
                                        // bottom.
                                        var baselevelparameter = document.GetElement(stair.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).AsElementId()) as Autodesk.Revit.DB.Level;
                                        if (baselevelparameter.Elevation < it_level.Elevation)
                                        {
                                            stair.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).Set(new ElementId(it_level.Id.IntegerValue));
                                            if (!stair.get_Parameter(BuiltInParameter.STAIRS_BASE_OFFSET).AsValueString().Equals("0"))
                                            {
                                                stair.get_Parameter(BuiltInParameter.STAIRS_BASE_OFFSET).Set(0);
                                            }
                                        }
                                    }
                                }
                                //墙、轮廓线导出跨楼层图元修改
                                var wall = document.GetElement(ele) as Autodesk.Revit.DB.Wall;
                                // Elements that are not walls give null here and are left alone by
                                // this branch.
                                if (wall != null)
                                {
                                    //墙底标高限制
                                    if (clampbase)
                                    {
                                        // A wall based at -1.5, exported for the level at 0 with
                                        // clampbase true, is re-based to that level and its base
                                        // offset is set to 0.
                                        var baselevelparameter = document.GetElement(wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId()) as Autodesk.Revit.DB.Level;
                                        if (baselevelparameter.Elevation < it_level.Elevation)
                                        {
                                            wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).Set(new ElementId(it_level.Id.IntegerValue));
                                            if (!wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsValueString().Equals("0"))
                                            {
                                                wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(0);
                                            }
                                        }
                                    }
                                    //墙顶标高限制
                                    var toplevelparameter = document.GetElement(wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId()) as Autodesk.Revit.DB.Level;
                                    // WALL_HEIGHT_TYPE holds the top constraint; for an
                                    // unconnected wall it names no level, so the cast gives null,
                                    // reading Elevation throws and the catch moves on after the
                                    // base clamp above has already been applied.
                                    if (toplevelparameter.Elevation > upperLevel.Elevation)
                                    {
                                        // The new id comes from the integer value of upperLevel's
                                        // id, so it refers to that same level.
                                        wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(new ElementId(upperLevel.Id.IntegerValue));
                                        if (!wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).AsValueString().Equals("0"))
                                        {
                                            wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(0);
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                        transaction.Commit();
                    }
                    using (TransactionGroup transactionGroup = new TransactionGroup(document, "事务组"))
                    {
                        // This transaction commits the final deletions on its own.
                        using (Transaction transaction = new Transaction(document, "事务"))
                        {
                            transaction.Start();
                            #region 防错机制代码     

                            JtTransaction.HandleError(transaction);
                            #endregion
                            //最终删除图元
                            foreach (var id in getelementafter)
                            {
                                // Deleting a single id per call inside a try means the loop keeps
                                // going when an id was listed twice or has already been removed
                                // along with a deleted group or element; one failure cannot cancel
                                // the whole batch.
                                try
                                {
                                    document.Delete(new List<ElementId>() { id });
                                }
                                catch (Exception) { }
                            }

                            transaction.Commit();
                        }

                        // The folder text is joined to the name without a separator, so it must
                        // end in one; for example "D:\out\" + "Tower" + "3F" gives
                        // "D:\out\Tower3F.rvt".
                        string savepath = formLevel.txt_filepath.Text;
                        string filename = formLevel.txt_pjname.Text;
                        // Only null, empty or a single space fall back to the source file name
                        // without its extension; any other whitespace is used as typed.
                        if (filename == null || filename == "" || filename == " ")
                        {
                            filename = Path.GetFileNameWithoutExtension(document.PathName);
                        }
                        string filename1 = filename + it_level.Name;
                        string fileresultname = savepath + filename1 + ".rvt";
                        /*导出层critical*/
                        document.SaveAs(fileresultname, new SaveAsOptions { OverwriteExistingFile = true });
                        // SaveAs has turned the working document into the exported file while the
                        // source on disk is unchanged; the source is reopened and activated first
                        // because Revit refuses to close the active document.
                        UIDocument uIDocument_2 = UIApp.OpenAndActivateDocument(activedocName);
                        Autodesk.Revit.DB.Document document_2 = uIDocument_2.Document;
                        // The exported document is closed without saving, since its edits are
                        // already in the exported file.
                        document.Close(false);
                        // The next pass reads levels and groups from this fresh copy of the
                        // source, which is why the levels are tracked by id.
                        uIDocument = uIDocument_2;
                        document = document_2;
                    }
                }
                //导出结束
                TaskDialog.Show("青岩提示", "导出成功！");
            }
            catch (Exception ex)
            {
                // Any failure in any pass ends up here and stops the remaining levels.
                TallaNex.ExportErrorHandling(ex);
            }
        }

        /// <summary>
        /// Builds one full-model deletion list and lets every selected level's slice narrow it, so
        /// the saved file keeps the union of the slices. It edits Doc in place and never reopens
        /// the source, so after SaveAs the active document is the exported file.
        /// </summary>
        public void StartExport()
        {
            try
            {
                List<Autodesk.Revit.DB.Level> levels = GetSeleItem();
                List<Autodesk.Revit.DB.Level> alllevels = GetAllLevel();
                //三维
                View3D view3D = CreateView3D(UIDoc, Doc);
                UIDoc.ActiveView = view3D;
                ElementId view3did = view3D.Id;
                List<Element> filloutelement = new FilteredElementCollector(Doc, view3did).ToList();
                List<ElementId> elementsIds = new List<ElementId>();
                /*模型图元元素id*/
                foreach (var ele in filloutelement) { elementsIds.Add(ele.Id); }
                // GetSeleItem returns levels in the order of the form's list, which LoadLevel
                // fills by ascending elevation, so the passes run from bottom to top.
                foreach (var level in levels)
                {
                    Autodesk.Revit.DB.Level it_level = level;
                    //创建三维视图
                    Autodesk.Revit.DB.View viewresult = null;
                    bool clampbase = true;
                    if (it_level.Elevation == 0)                     //0标高楼层
                    {
                        TaskDialog taskDialog = new TaskDialog("青岩提示");
                        taskDialog.MainContent = "检测到当前标高为正负零标高，是否将此楼层底部限制划分到室外地坪标高!";
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "是");
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "否");
                        TaskDialogResult taskDialogResult = taskDialog.Show();
                        if (taskDialogResult == TaskDialogResult.CommandLink1)
                        {
                            // The same choice as in the single-level path, scoped to this pass
                            // because clampbase is reset at the start of each level.
                            clampbase = false;
                        }
                        if (taskDialogResult == TaskDialogResult.CommandLink2)
                        {
                            clampbase = true;
                        }
                        if (clampbase == false)
                        {
                            //创建三维视图
                            var templevel = alllevels.Where(x => x.Id.Equals(it_level.Id)).First();
                            var templevelindex = alllevels.IndexOf(templevel);
                            // This is the level below, and it is passed as the
                            // section base; null (the level itself) when there is none below.
                            var baselevel = alllevels.ElementAtOrDefault(templevelindex - 1);
                            // The level below is found in alllevels, which GetAllLevel returned
                            // sorted by elevation.
                            viewresult = CreateView3D(Doc, alllevels, it_level, baselevel, null);
                        }
                        else
                        {
                            viewresult = CreateView3D(Doc, alllevels, it_level, null, null);
                        }
                    }
                    else if (it_level.Name.Contains("屋顶"))                //屋顶楼层
                    {
                        var toplevel = alllevels.Last();
                        viewresult = CreateView3D(Doc, alllevels, it_level, null, toplevel);
                    }
                    else                      //其它楼层
                    {
                        viewresult = CreateView3D(Doc, alllevels, it_level, null, null);
                    }
                    UIDoc.ActiveView = viewresult;
                    UIDoc.Selection.SetElementIds(eids);
                    List<ElementId> getelementbefore = new List<ElementId>();
                    List<Element> filloutelement_2 = new FilteredElementCollector(Doc, viewresult.Id).ToList();
                    // Removing each slice from the shared list means an element seen by any
                    // selected level survives; for example, with 1F and 2F chosen, anything
                    // visible in either section stays.
                    filloutelement_2.ForEach(x => getelementbefore.Add(x.Id));
                    foreach (var ele in getelementbefore)
                    {
                        elementsIds.Remove(ele);
                    }
                    //楼板
                    var bangandergroup = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("楼板")).ToList();
                    if (bangandergroup.Count > 0)
                    {
                        TaskDialog taskDialog = new TaskDialog("青岩提示");
                        taskDialog.MainContent = "当前楼层显示底板还是顶板!";
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "底板");
                        taskDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "顶板");
                        TaskDialogResult taskDialogResult = taskDialog.Show();
                        if (taskDialogResult == TaskDialogResult.CommandLink1)
                        {
                            var seletegroup = bangandergroup.Where(x => x.Name.Contains(it_level.Name)).FirstOrDefault();
                            if (seletegroup != null)
                            {
                                var memids = seletegroup.GetMemberIds().ToList();
                                memids.Add(seletegroup.Id);
                                foreach (var id in memids)
                                {
                                    elementsIds.Remove(id);
                                }
                                List<ElementId> tempremoveids = new List<ElementId>();
                                foreach (var group in bangandergroup)
                                {
                                    if (!group.Name.Contains(it_level.Name))
                                    {
                                        tempremoveids.Add(group.Id);
                                    }
                                }
                                using (Transaction transaction = new Transaction(Doc, "事务"))
                                {
                                    transaction.Start();
                                    #region 防错机制代码     

                                    JtTransaction.HandleError(transaction);
                                    #endregion
                                    Doc.Delete(tempremoveids);
                                    transaction.Commit();
                                }
                            }
                        }
                        if (taskDialogResult == TaskDialogResult.CommandLink2)
                        {
                            var templevel = alllevels.Where(x => x.Id.Equals(it_level.Id)).First();
                            var templevelindex = alllevels.IndexOf(templevel);
                            // The level above is found by index in the ascending list; for the
                            // topmost level it is null and no slab group is kept.
                            var upperLevel = alllevels.ElementAtOrDefault(templevelindex + 1);
                            var seletegroup = bangandergroup.Where(x => upperLevel != null && x.Name.Contains(upperLevel.Name)).FirstOrDefault();
                            if (seletegroup != null)
                            {
                                var memids = seletegroup.GetMemberIds().ToList();
                                memids.Add(seletegroup.Id);
                                foreach (var id in memids)
                                {
                                    elementsIds.Remove(id);
                                }
                                List<ElementId> tempremoveids = new List<ElementId>();
                                foreach (var group in bangandergroup)
                                {
                                    if (!group.Name.Contains(upperLevel.Name))
                                    {
                                        tempremoveids.Add(group.Id);
                                    }
                                }
                                using (Transaction transaction = new Transaction(Doc, "事务"))
                                {
                                    transaction.Start();
                                    #region 防错机制代码     

                                    JtTransaction.HandleError(transaction);
                                    #endregion
                                    Doc.Delete(tempremoveids);
                                    transaction.Commit();
                                }
                            }
                        }
                    }
                    //太阳能板
                    var taiyangergroup = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("太阳能")).ToList();
                    // The group rules match the single-level path, but the kept ids are taken out
                    // of the shared list that all passes narrow.
                    if (taiyangergroup.Count > 0)
                    {
                        var seletegroup = taiyangergroup.Where(x => x.Name.Contains(it_level.Name)).FirstOrDefault();
                        if (seletegroup != null)
                        {
                            var memids = seletegroup.GetMemberIds().ToList();
                            memids.Add(seletegroup.Id);
                            foreach (var id in memids)
                            {
                                elementsIds.Remove(id);
                            }
                            List<ElementId> tempremoveids = new List<ElementId>();
                            foreach (var group in taiyangergroup)
                            {
                                if (!group.Name.Contains(it_level.Name))
                                {
                                    tempremoveids.Add(group.Id);
                                }
                            }
                            using (Transaction transaction = new Transaction(Doc, "事务"))
                            {
                                transaction.Start();
                                #region 防错机制代码     

                                JtTransaction.HandleError(transaction);
                                #endregion
                                Doc.Delete(tempremoveids);
                                transaction.Commit();
                            }
                        }
                    }
                    //空调板
                    var aircheckboardgoup = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("空调板")).ToList();
                    if (aircheckboardgoup.Count > 0)
                    {
                        // Substring matching on the level name applies here too.
                        var seletegroup = aircheckboardgoup.Where(x => x.Name.Contains(it_level.Name)).FirstOrDefault();
                        if (seletegroup != null)
                        {
                            var memids = seletegroup.GetMemberIds().ToList();
                            memids.Add(seletegroup.Id);
                            foreach (var id in memids)
                            {
                                elementsIds.Remove(id);
                            }
                            List<ElementId> tempremoveids = new List<ElementId>();
                            foreach (var group in aircheckboardgoup)
                            {
                                if (!group.Name.Contains(it_level.Name))
                                {
                                    tempremoveids.Add(group.Id);
                                }
                            }
                            using (Transaction transaction = new Transaction(Doc, "事务"))
                            {
                                transaction.Start();
                                #region 防错机制代码     

                                JtTransaction.HandleError(transaction);
                                #endregion
                                Doc.Delete(tempremoveids);
                                transaction.Commit();
                            }
                        }
                    }

                    //栏杆
                    var bannerrelanggroup = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("栏杆")).ToList();
                    if (bannerrelanggroup.Count > 0)
                    {
                        //每层只显示当前楼层的栏杆  删除不是当前楼层的栏杆
                        var seletegroup = bannerrelanggroup.Where(x => x.Name.Contains(it_level.Name)).FirstOrDefault();
                        if (seletegroup != null)
                        {
                            var memids = seletegroup.GetMemberIds().ToList();
                            memids.Add(seletegroup.Id);
                            foreach (var id in memids)
                            {
                                elementsIds.Remove(id);
                            }
                            List<ElementId> tempremoveids = new List<ElementId>();
                            foreach (var group in bannerrelanggroup)
                            {
                                if (!group.Name.Contains(it_level.Name))
                                {
                                    tempremoveids.Add(group.Id);
                                }
                            }
                            using (Transaction transaction = new Transaction(Doc, "事务"))
                            {
                                transaction.Start();
                                #region 防错机制代码     

                                JtTransaction.HandleError(transaction);
                                #endregion
                                Doc.Delete(tempremoveids);
                                transaction.Commit();
                            }
                        }
                    }
                    //地下室散水门厅判断
                    if (it_level.Elevation == 0)
                    {
                        // Passes run bottom to top, so when the zero level and a higher level are
                        // both chosen, the higher pass appends these 散水 and 门厅 ids again and the
                        // final deletion removes them.
                        var sansuigroup = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("散水")).FirstOrDefault();
                        if (sansuigroup != null)
                        {
                            var memids = sansuigroup.GetMemberIds().ToList();
                            memids.Add(sansuigroup.Id);
                            foreach (var id in memids)
                            {
                                elementsIds.Remove(id);
                            }
                        }
                        var menting = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("门厅")).ToList();
                        if (menting.Count > 0)
                        {
                            List<ElementId> thiids = new List<ElementId>();
                            foreach (var group in menting)
                            {
                                var memids = group.GetMemberIds().ToList();
                                thiids.AddRange(memids);
                            }
                            foreach (var id in thiids)
                            {
                                elementsIds.Remove(id);
                            }
                        }
                    }
                    else
                    {
                        // On a nonzero level these members are queued for deletion whether or not
                        // this pass's slice shows them.
                        var sansuigroup = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("散水")).FirstOrDefault();
                        if (sansuigroup != null)
                        {
                            var memids = sansuigroup.GetMemberIds().ToList();
                            memids.Add(sansuigroup.Id);
                            foreach (var id in memids)
                            {
                                elementsIds.Add(id);
                            }
                        }
                        var menting = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("门厅")).ToList();
                        if (menting.Count > 0)
                        {
                            List<ElementId> thiids = new List<ElementId>();
                            foreach (var group in menting)
                            {
                                var memids = group.GetMemberIds().ToList();
                                thiids.AddRange(memids);
                            }
                            foreach (var id in thiids)
                            {
                                elementsIds.Add(id);
                            }
                        }
                    }
                    //跨层构件删除
                    var isdeletegroup = new FilteredElementCollector(Doc).OfClass(typeof(Group)).Cast<Group>().Where(x => x.Name.Contains("跨层构件")).ToList();
                    // Members of 跨层构件 groups are deleted at once in Doc, as in the single-level
                    // path.
                    List<ElementId> deleteids = new List<ElementId>();
                    foreach (var group in isdeletegroup)
                    {
                        if (group != null)
                        {
                            deleteids.AddRange(group.GetMemberIds().ToList());
                        }
                    }
                    //删除
                    using (Transaction transaction = new Transaction(Doc, "事务"))
                    {
                        transaction.Start();
                        Doc.Delete(deleteids);
                        transaction.Commit();
                    }
                    using (Transaction transaction = new Transaction(Doc, "事务"))
                    {
                        transaction.Start();
                        #region 防错机制代码     

                        JtTransaction.HandleError(transaction);
                        #endregion
                        // Next level above this one, or null at the top, in which case the
                        // comparisons below throw and the catch skips the element.
                        var upperLevel = alllevels.Where(m => m.Elevation > it_level.Elevation)?.OrderBy(m => m.Elevation)?.FirstOrDefault();
                        /*处理模型图元-跨层图元*/
                        foreach (var ele in getelementbefore)
                        {
                            try
                            {
                                //楼梯跨楼层
                                var stair = Doc.GetElement(ele);
                                // Edits from earlier passes are already committed, so this pass
                                // reads each element's constraints as those passes left them.
                                if (stair != null && stair.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM) != null)
                                {
                                    //顶标高限制
                                    var toplevelparameter = Doc.GetElement(stair.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM).AsElementId()) as Autodesk.Revit.DB.Level;
                                    if (toplevelparameter.Elevation > upperLevel.Elevation)
                                    {
                                        stair.get_Parameter(BuiltInParameter.STAIRS_TOP_LEVEL_PARAM).Set(new ElementId(upperLevel.Id.IntegerValue));
                                        if (!stair.get_Parameter(BuiltInParameter.STAIRS_TOP_OFFSET).AsValueString().Equals("0"))
                                        {
                                            stair.get_Parameter(BuiltInParameter.STAIRS_TOP_OFFSET).Set(0);
                                        }
                                    }
                                    //底标高限制
                                    if (clampbase)
                                    {
                                        var baselevelparameter = Doc.GetElement(stair.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).AsElementId()) as Autodesk.Revit.DB.Level;
                                        if (baselevelparameter.Elevation < it_level.Elevation)
                                        {
                                            stair.get_Parameter(BuiltInParameter.STAIRS_BASE_LEVEL_PARAM).Set(new ElementId(it_level.Id.IntegerValue));
                                            if (!stair.get_Parameter(BuiltInParameter.STAIRS_BASE_OFFSET).AsValueString().Equals("0"))
                                            {
                                                stair.get_Parameter(BuiltInParameter.STAIRS_BASE_OFFSET).Set(0);
                                            }
                                        }
                                    }
                                }
                                //墙、轮廓线导出跨楼层图元修改
                                var wall = Doc.GetElement(ele) as Autodesk.Revit.DB.Wall;
                                if (wall != null)
                                {
                                    //墙底标高限制
                                    if (clampbase)
                                    {
                                        var baselevelparameter = Doc.GetElement(wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).AsElementId()) as Autodesk.Revit.DB.Level;
                                        if (baselevelparameter.Elevation < it_level.Elevation)
                                        {
                                            wall.get_Parameter(BuiltInParameter.WALL_BASE_CONSTRAINT).Set(new ElementId(it_level.Id.IntegerValue));
                                            if (!wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsValueString().Equals("0"))
                                            {
                                                wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).Set(0);
                                            }
                                        }
                                    }
                                    //墙顶标高限制
                                    var toplevelparameter = Doc.GetElement(wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).AsElementId()) as Autodesk.Revit.DB.Level;
                                    // The top clamp uses the level above this pass's level, not
                                    // the highest selected level.
                                    if (toplevelparameter.Elevation > upperLevel.Elevation)
                                    {
                                        wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(new ElementId(upperLevel.Id.IntegerValue));
                                        if (!wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).AsValueString().Equals("0"))
                                        {
                                            wall.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(0);
                                        }
                                    }
                                }
                            }
                            catch (Exception) { }
                        }
                        transaction.Commit();
                    }
                }
                // After every pass, a single transaction deletes whatever is still in elementsIds.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc, "事务组"))
                {
                    using (Transaction transaction = new Transaction(Doc, "事务"))
                    {
                        transaction.Start();
                        #region 防错机制代码     

                        JtTransaction.HandleError(transaction);
                        #endregion
                        //最终删除图元
                        foreach (var id in elementsIds)
                        {
                            try
                            {
                                // One id per call, so an id added twice or already removed by a
                                // group deletion only fails its own attempt.
                                Doc.Delete(new List<ElementId>() { id });
                            }
                            catch (Exception) { }
                        }

                        transaction.Commit();
                    }
                    string savepath = formLevel.txt_filepath.Text;
                    string filename = formLevel.txt_pjname.Text;
                    // Null, empty or a single space fall back to the source file name.
                    if (filename == null || filename == "" || filename == " ")
                    {
                        filename = Path.GetFileNameWithoutExtension(Doc.PathName);
                    }
                    // levels is in ascending order, so this takes the lowest and highest selected
                    // names; "P" with 1F and 5F gives "P1F-5F", and a single level gives "P1F-1F".
                    string filename1 = filename + levels.First().Name + "-" + levels.Last().Name;
                    string fileresultname = savepath + filename1 + ".rvt";
                    /*导出层critical*/
                    Doc.SaveAs(fileresultname, new SaveAsOptions { OverwriteExistingFile = true });
                    //导出结束
                    TaskDialog.Show("青岩提示", "导出成功！");
                }
            }
            catch (Exception ex)
            {
                // Every failure in the combined export ends here, with Doc left in whatever state
                // the failing step reached.
                TallaNex.ExportErrorHandling(ex);
            }
        }

        /// <summary>
        /// A new view is created whatever the active view is (plan, perspective or isometric).
        /// This returns null, leaving the active view as it is, only when creating it fails.
        /// </summary>
        public View3D CreateView3D(UIDocument uIDocument, Autodesk.Revit.DB.Document document)
        {
            // The view looks toward -X, +Y and downward.
            XYZ directionVector = new XYZ(-1, 1, -1);
            View3D view3D = null;
            try
            {
                // Creation commits in its own transaction before the display settings, so if
                // creation fails view3D stays null and the settings block is skipped.
                using (Transaction transaction = new Transaction(document, "sa"))
                {
                    transaction.Start();
                    view3D = NewView3D(document, directionVector);
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                // The error goes to the shared handler and is not rethrown, so callers receive
                // null.
                TallaNex.ExportErrorHandling(ex);
            }
            if (view3D != null)
            {
                using (Transaction transaction = new Transaction(document, "view3d"))
                {
                    transaction.Start();
                    // Some views do not allow their detail level to be changed, so the setter is
                    // guarded by this check.
                    if (view3D.CanModifyDetailLevel())
                    {
                        view3D.DetailLevel = ViewDetailLevel.Fine;
                    }
                    view3D.DisplayStyle = DisplayStyle.FlatColors;
                    transaction.Commit();
                }
                // StartExport_alone sets ActiveView again right after this call returns, which
                // changes nothing.
                uIDocument.ActiveView = view3D;
            }
            return view3D;
        }

        /// <summary>
        /// 创建新的三维视图
        /// </summary>
        /// <param name="direction">方向向量</param>
        private View3D NewView3D(Autodesk.Revit.DB.Document Doc, XYZ direction)
        {
            // Needs an open transaction from the caller because it creates and changes a view;
            // CreateView3D supplies one.
            View3D view3D = null;
            ElementId familyTypeId = GetView3DFamilyTypeId(Doc);
            // Without a 3D view family type no view can be created, so null is returned to the
            // caller.
            if (null == familyTypeId)
                return null;

            view3D = View3D.CreateIsometric(Doc, familyTypeId);
            if (view3D != null)
            {
                // For the direction CreateView3D passes, the eye lies at (-10,10,-10).
                var eye = direction * 10;
                XYZ viewDirection = direction;
                // side is the horizontal part of the direction, and it is zero only when the view
                // looks straight up or down; BasisY then serves as the up vector.
                var side = new XYZ(direction.X, direction.Y, 0);
                XYZ up;
                if (side.IsAlmostEqualTo(XYZ.Zero))
                {
                    up = XYZ.BasisY;
                }
                else
                {
                    // A quarter turn clockwise about Z gives a horizontal axis at right angles to
                    // the view; for (-1,1,-1) that axis is (1,1,0).
                    side = RotateTo(side, -Math.PI / 2, XYZ.BasisZ);
                    // A quarter turn of the view direction about that axis gives an up vector at
                    // right angles to it, as ViewOrientation3D requires; for (-1,1,-1) it points
                    // along (-1,1,2), with positive Z.
                    up = RotateTo(viewDirection, Math.PI / 2, side);
                }
                ViewOrientation3D viewOrientation3D = new ViewOrientation3D(eye, up, viewDirection);
                // The orientation is set before the caller commits, inside the same transaction
                // that created the view.
                view3D.SetOrientation(viewOrientation3D);

                //设置视图的 '区域剪裁' 属性(Crop View)
                view3D.get_Parameter(BuiltInParameter.VIEWER_MODE).Set(1);
            }

            return view3D;
        }

        /// <summary>
        /// 获取3D视图ID（族）
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        private ElementId GetView3DFamilyTypeId(Autodesk.Revit.DB.Document doc)
        {
            FilteredElementCollector collector = new FilteredElementCollector(doc);
            // Views are created from the first 3D view family type the collector yields.
            var vfts = collector.OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().Where(x => x.ViewFamily == ViewFamily.ThreeDimensional);
            if (vfts.First() == null)
            {
                TaskDialog.Show("R", "空集合");
                return null;
            }
            return vfts.First().Id;
        }

        /// <summary>
        /// 将点xyz绕轴旋转指定角度
        /// </summary>
        /// <param name="xyz"></param>
        /// <param name="angle"></param>
        /// <param name="axis"></param>
        /// <returns></returns>
        private static XYZ RotateTo(XYZ xyz, double angle, XYZ axis)
        {
            // The rotation axis passes through the origin, so the input is turned as a direction
            // vector, which is how NewView3D uses it.
            Transform transform = Transform.CreateRotationAtPoint(axis, angle, new XYZ(0, 0, 0));
            return TransformPoint(xyz, transform);
        }

        /// <summary>
        /// 转换坐标
        /// </summary>
        /// <param name="point"></param>
        /// <param name="transform"></param>
        /// <returns></returns>
        private static XYZ TransformPoint(XYZ point, Transform transform)
        {
            // The result is x·BasisX + y·BasisY + z·BasisZ + Origin; a -π/2 turn about Z has
            // BasisX (0,-1,0) and BasisY (1,0,0), so (-1,1,0) becomes (0,1,0) + (1,0,0) = (1,1,0).
            double x = point.X;
            double y = point.Y;
            double z = point.Z;

            XYZ basisX = transform.get_Basis(0);
            XYZ basisY = transform.get_Basis(1);
            XYZ basisZ = transform.get_Basis(2);
            // RotateTo builds its transform at the origin, so for its calls this adds nothing.
            XYZ origin = transform.Origin;

            double transformedX = x * basisX.X + y * basisY.X + z * basisZ.X + origin.X;
            double transformedY = x * basisX.Y + y * basisY.Y + z * basisZ.Y + origin.Y;
            double transformedZ = x * basisX.Z + y * basisY.Z + z * basisZ.Z + origin.Z;
            return new XYZ(transformedX, transformedY, transformedZ);
        }

        /// <summary>
        /// Returns the ids of left that are absent from right, compared by IntegerValue with a
        /// nested scan, keeping left's order and any duplicates; left [5,7,5] with right [7] gives
        /// [5,5].
        /// </summary>
        public List<ElementId> DifferenceListDIY(List<ElementId> left, List<ElementId> right)
        {
            // A null right returns the same list object as left, not a copy.
            if (right == null)
                return left;
            else
            {
                List<ElementId> returnresult = new List<ElementId>();
                foreach (var leftid in left)
                {
                    bool isex = false;
                    foreach (var rightid in right)
                    {
                        if (leftid.IntegerValue == rightid.IntegerValue)
                        {
                            isex = true;
                            // One match is enough to exclude the id, so the inner scan stops
                            // there.
                            break;
                        }
                    }
                    if (isex == false)
                    {
                        returnresult.Add(leftid);
                    }
                }
                return returnresult;
            }
        }

        /// <summary>
        /// Returns a new isometric view whose section box spans the whole model in plan and runs
        /// from the base level up to the top level. It opens its own transactions, so it must not
        /// be called while another transaction is open.
        /// </summary>
        public View CreateView3D(Autodesk.Revit.DB.Document document, List<Autodesk.Revit.DB.Level> levels, Autodesk.Revit.DB.Level thilevel, Autodesk.Revit.DB.Level baselevel = null, Autodesk.Revit.DB.Level toplevel = null)
        {
            //find
            var ViewFamilyTypelist = new FilteredElementCollector(document).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().ToList();
            // First throws when the document has no floor plan or no 3D view family type, and the
            // caller's catch receives that exception.
            var planViewFamilyType = ViewFamilyTypelist.Where(m => m.ViewFamily == ViewFamily.FloorPlan).First();
            var view3Dfamilytype = ViewFamilyTypelist.Where(m => m.ViewFamily == ViewFamily.ThreeDimensional).First();
            //level reorder
            levels = levels.OrderBy(x => x.Elevation).ToList();
            if (baselevel == null)
            {
                // By default the section starts at the level itself.
                baselevel = thilevel;
            }
            var baselevel1 = baselevel;
            Autodesk.Revit.DB.Level toplevel1 = null;
            if (toplevel == null)
            {
                // The nearest level above by elevation, or null when thilevel is the topmost.
                toplevel1 = levels.Where(m => m.Elevation > thilevel.Elevation)?.OrderBy(m => m.Elevation)?.FirstOrDefault();
            }
            else
            {
                toplevel1 = toplevel;
            }
            //check
            var categoryspace = document.Settings.Categories;
            // All model categories are joined in one OR filter so the collector yields every model
            // instance and no annotation elements or types.
            var cateforylist = categoryspace.Cast<Category>().Where(m => m.CategoryType == CategoryType.Model).ToList();
            List<ElementFilter> elementFilters = new List<ElementFilter>();
            foreach (var category in cateforylist)
            {
                ElementCategoryFilter elementCategoryFilter = new ElementCategoryFilter(category.Id);
                elementFilters.Add(elementCategoryFilter);
            }
            LogicalOrFilter logicalOrFilter = new LogicalOrFilter(elementFilters);
            var tcalc = new FilteredElementCollector(document);
            var checkelementlist = tcalc.WherePasses(logicalOrFilter).WhereElementIsNotElementType().Where(m => m.Category.CategoryType == CategoryType.Model);
            var checkelementlist_id = checkelementlist.Select(m => m.Id).ToList();
            //计算框noelement error
            Autodesk.Revit.DB.BoundingBoxXYZ temBox = null;
            // The temporary group and plan view exist only to read a bounding box; RollBack
            // discards both and leaves the document as it was.
            using (Transaction transaction = new Transaction(document, "temtransaction"))
            {
                transaction.Start();
                #region 防错机制代码     

                JtTransaction.HandleError(transaction);
                #endregion
                // Grouping every model element yields one element whose box covers the whole
                // model.
                var tempelementgroup = document.Create.NewGroup(checkelementlist_id);
                // The box is read for a plan on the base level, since get_BoundingBox takes the
                // view as an argument.
                var temviewplan = ViewPlan.Create(document, planViewFamilyType.Id, baselevel1.Id);
                temBox = tempelementgroup.get_BoundingBox(temviewplan);
                transaction.RollBack();
            }
            //计算框退一步
            double lowele = baselevel1.Elevation;
            // With a base at 10 and the next level at 20, the box runs in Z from 10 to 20; for the
            // topmost level at 30 with the model reaching 42, it runs from 30 to 42.
            double highele = toplevel1?.Elevation ?? temBox.Max.Z;
            var temMin = temBox.Min;
            var temMax = temBox.Max;
            Autodesk.Revit.DB.BoundingBoxXYZ newbox = new Autodesk.Revit.DB.BoundingBoxXYZ();
            // X and Y come from the model's extents, so the box only cuts the model by height.
            newbox.Min = new XYZ(temMin.X, temMin.Y, lowele);
            newbox.Max = new XYZ(temMax.X, temMax.Y, highele);
            //新建领域
            Autodesk.Revit.DB.View3D new3dview = null;
            TransactionHelper.Invoke(document, (m) =>
            {
                new3dview = View3D.CreateIsometric(document, view3Dfamilytype.Id);
                // The section box decides which elements a later view-scoped collector returns for
                // this view.
                new3dview.SetSectionBox(newbox);
            }, "楼层三维");

            using (Transaction transaction = new Transaction(document, "事务"))
            {
                transaction.Start();
                #region 防错机制代码     

                JtTransaction.HandleError(transaction);
                #endregion
                //剖面框
                var sectionBoxes = new FilteredElementCollector(document, new3dview.Id).OfCategory(BuiltInCategory.OST_SectionBox).ToList();
                Element sectionBox = null;
                // If several section box elements can be hidden, the last one found is used.
                foreach (var ele in sectionBoxes)
                {
                    if (ele.CanBeHidden(new3dview))
                    {
                        sectionBox = ele;
                    }
                }
                List<ElementId> eids = new List<ElementId>();
                eids.Add(sectionBox.Id);
                // Hiding the box only stops it from being drawn; the section still clips the view.
                if (!sectionBox.IsHidden(new3dview))
                {
                    new3dview.HideElements(eids);
                }
                transaction.Commit();
            }
            return new3dview;
        }


        /// <summary>
        /// Maps the checked names in the form list to Level objects by exact name and skips names
        /// that are no longer found. When nothing is checked it shows a message and returns null
        /// rather than an empty list.
        /// </summary>
        public List<Autodesk.Revit.DB.Level> GetSeleItem()
        {
            List<Autodesk.Revit.DB.Level> levels = new List<Autodesk.Revit.DB.Level>();
            // Levels come back in the order of the form list, not in the order they were checked.
            var items = formLevel.comboxcontrol.ItemsSource.Where(x => x.IsSelect).ToList().ConvertAll(x => x.Name);
            if (items.Count > 0)
            {
                // Levels are collected fresh from Doc on every call.
                List<Autodesk.Revit.DB.Level> level_list = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Autodesk.Revit.DB.Level)).ToList().ConvertAll(x => x as Autodesk.Revit.DB.Level);
                items.ForEach(l =>
                {
                    var lllevel = level_list.Where(x => x.Name.Equals(l)).FirstOrDefault();
                    if (lllevel != null)
                        levels.Add(lllevel);
                });
            }
            else
            {
                TaskDialog.Show("青岩提示", "请先选择楼层!");
                return null;
            }
            return levels;
        }

        /// <summary>
        /// Ascending elevation, so the neighbours of an index are the levels just below and just
        /// above.
        /// </summary>
        public List<Autodesk.Revit.DB.Level> GetAllLevel()
        {
            List<Autodesk.Revit.DB.Level> levels = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Autodesk.Revit.DB.Level)).ToList().ConvertAll(x => x as Autodesk.Revit.DB.Level);
            levels = levels.OrderBy(x => x.Elevation).ToList();
            return levels;
        }

        /// <summary>
        /// Fills the form list with level names in ascending elevation; this is the order
        /// GetSeleItem returns and the combined file name relies on.
        /// </summary>
        public void LoadLevel()
        {
            try
            {
                List<Autodesk.Revit.DB.Level> levels = new FilteredElementCollector(Doc).OfCategory(BuiltInCategory.OST_Levels).OfClass(typeof(Autodesk.Revit.DB.Level)).ToList().ConvertAll(x => x as Autodesk.Revit.DB.Level);
                levels = levels.OrderBy(x => x.Elevation).ToList();
                List<NativeDataInfo> dataInfos = new List<NativeDataInfo>();
                levels.OrderBy(x => x.Elevation).ToList().ForEach(x =>
                {
                    dataInfos.Add(new NativeDataInfo() { Name = x.Name });
                });
                // Replacing ItemsSource discards any checks made in the earlier list.
                formLevel.comboxcontrol.ItemsSource = dataInfos;
            }
            catch (Exception ex)
            {
                TallaNex.ExportErrorHandling(ex);
            }
        }

        /// <summary>
        /// 加载窗体
        /// </summary>
        public void LoadForm()
        {
            //注册事件
            externalEvent = new ExternalEventPro(Doc, null);
            // The event is registered before the form is built, so the form receives a usable
            // event.
            externalEvent.RegisterEvent();
            formLevel = new FormLevelExport(this, externalEvent);
            ParentWPFOwner.SetWinOwner(formLevel);
            formLevel.WindowStartupLocation = WindowStartupLocation.Manual;
            // Fixed screen position, in WPF device-independent units.
            formLevel.Left = 225;
            formLevel.Top = 170;
            // Show, not ShowDialog, keeps the form modeless, so Revit stays usable while it is
            // open.
            formLevel.Show();
        }

        /// <summary>
        /// Copies elements the user picks in the current model into a new project created from a
        /// template under the program folder, saved under the form's folder and name. Every failure
        /// goes to its own exception display instead of the shared export handler.
        /// </summary>
        public void StartExport_fei()
        {
            try
            {
                List<Autodesk.Revit.DB.Level> levels = GetSeleItem();
                List<Autodesk.Revit.DB.Level> alllevels = GetAllLevel();
                // The template path is fixed relative to the program folder.
                string tempfiletemplate = BPath.ProgramPath + @"\FamilyLib2016\model\大风样板.rte";
                string filedir = formLevel.txt_filepath.Text;
                string filename = formLevel.txt_pjname.Text;
                // Needs app, which only DoWork sets.
                Autodesk.Revit.DB.Document document = app.NewProjectDocument(tempfiletemplate);
                string filefullname = filedir + filename + ".rvt";
                // The file is saved at once so the Close(true) below writes to this path; the name
                // is used as typed, without the fallback the export paths use.
                document.SaveAs(filefullname, new SaveAsOptions { OverwriteExistingFile = true });
                // The view uses only the first selected level, with default base and top, as the
                // backdrop for picking.
                View view = CreateView3D(Doc, alllevels, levels.First());
                UIDoc.ActiveView = view;
                //进入选择状态，按着Shift健连续选择图元，完成后按Enter键结束
                List<ElementId> eids = new List<ElementId>();
                // PickObjects blocks until the user finishes; cancelling throws into the catch
                // below and creates no copies.
                List<Reference> refList = UIDoc.Selection.PickObjects(ObjectType.Element).ToList();
                foreach (var reference in refList)
                {
                    eids.Add(reference.ElementId);
                }
                // The returned ids of the copies are not used here.
                Export_Element(Doc, document, eids);
                // The copies are saved into the new file, which is then closed.
                document.Close(true);
            }
            catch (Exception ex)
            {
                // The new document stays open if the failure happens before Close.
                DFExecption.ShowException(ex, null);
            }
        }
        /// <summary>
        /// 复制图元至新图
        /// </summary>
        /// <param name="thiDoc">来源文件</param>
        /// <param name="newDoc">目标文件</param>
        /// <param name="elementsToCopy">需要拷贝的图元ID</param>
        /// <returns>拷贝后的图元</returns>
        public List<ElementId> Export_Element(Autodesk.Revit.DB.Document thiDoc, Autodesk.Revit.DB.Document newDoc, List<ElementId> elementsToCopy)
        {
            // Only copies that succeed are collected and returned.
            List<ElementId> copiedElementIds = new List<ElementId>();
            //这是你拷贝元素出来的视图
            Autodesk.Revit.DB.View view = Doc.GetElement(new ElementId(3269718)) as Autodesk.Revit.DB.View;
            Autodesk.Revit.DB.View newView = newDoc.GetElement(new ElementId(3269718)) as Autodesk.Revit.DB.View;
            //获取/创建坐标系，坐标系要求与目标文件的坐标系一至，这个坐标系是从另一个文件拷贝过来的3Dview，原点位置是一至的
            Element coordinateElement = thiDoc.GetElement(new ElementId(3518490));
            // Shows the element's name, or an empty text when it has none.
            TaskDialog.Show("x", coordinateElement.Name ?? "");
            GeometryElement geometryElement = coordinateElement.get_Geometry(new Options());
            Autodesk.Revit.DB.Transform tempTransform = null;
            // If the geometry holds several instances, the last one's transform is used.
            foreach (var item in geometryElement)
            {
                GeometryInstance geometryInstance = item as GeometryInstance;
                tempTransform = geometryInstance.Transform;
            }
            using (Transaction transaction = new Transaction(newDoc, "复制新元素"))
            {
                transaction.Start();
                #region 防错机制代码     

                JtTransaction.HandleError(transaction);
                #endregion
                //拷贝图元
                foreach (var elementId in elementsToCopy)
                {

                    // Each element is copied on its own, so one failed copy does not stop the
                    // others.
                    try
                    {
                        // The view-to-view overload applies tempTransform to the copies as they
                        // land in newView.
                        copiedElementIds.AddRange(ElementTransformUtils.CopyElements(view, new List<ElementId>() { elementId }, newView, tempTransform, null));
                    }
                    catch (Exception)
                    {
                    }
                }
                //提交事物
                transaction.Commit();
            }
            //返回拷贝后的图元
            return copiedElementIds;
        }

        /// <summary>
        /// Opens the file at path, copies one fixed element from a fixed view in it into the
        /// current active view using that element's own instance transform, then closes the file.
        /// It returns the ids of the copies in the current document.
        /// </summary>
        public List<ElementId> Load_Element(string path)
        {
            List<ElementId> copiedElementIds = new List<ElementId>();
            // Needs app from DoWork.
            Autodesk.Revit.DB.Document doc = app.OpenDocumentFile(path);
            List<Autodesk.Revit.DB.View> alltwodviews = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).Cast<Autodesk.Revit.DB.View>().ToList();
            Element tempelement = doc.GetElement(new ElementId(3518490));
            TaskDialog.Show("x", tempelement.Name ?? "");
            // First throws when the opened file has no view with this id.
            Autodesk.Revit.DB.View selected2dview = alltwodviews.Where(x => x.Id.IntegerValue == 3269718).First();

            List<ElementId> tempeid = new List<ElementId>() { tempelement.Id };
            // The copies land in whichever view of Doc is active at call time.
            var activeview = Doc.ActiveView;
            GeometryElement tempgele = tempelement.get_Geometry(new Options());
            Autodesk.Revit.DB.Transform tempTransform = null;
            foreach (var item in tempgele)
            {
                var geometryInstance = item as GeometryInstance;
                tempTransform = geometryInstance.Transform;
            }
            // The transaction is opened on Doc, the document receiving the copies.
            using (Transaction transaction = new Transaction(Doc, "复制新元素"))
            {
                transaction.Start();
                copiedElementIds = ElementTransformUtils.CopyElements(selected2dview, tempeid, activeview, tempTransform, null).ToList();
                transaction.Commit();
            }
            // The source file is only read from, so it is closed without saving.
            doc.Close(false);
            // The ids belong to Doc, not to the file that was opened.
            return copiedElementIds;
        }
    }
}
