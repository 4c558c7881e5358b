/*
 * Places fire hydrant cabinet families in the active view from blocks in an imported CAD drawing,
 * and can turn each cabinet toward the nearest fire extinguisher block. DoWork only opens a
 * modeless window. Pickxhs, Pickmhq and CreateFamily run later from that window's buttons and
 * share state through the fields: each pick records the chosen CAD layer, the import's transform
 * and the CAD file path, then hides the layer in the view. Pickxhs must run before CreateFamily,
 * which reads the hydrant layer without a null check; Pickmhq is optional. CreateFamily restores
 * the layers, reads the CAD blocks on the recorded layers, creates one family type per distinct
 * block size and places one rotated instance per block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.Common.Bim.Form;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.Common.Entity.CAD;
using ObnoRex.Common.Util;
using ObnoRex.Common.Util.ProgressBar;
using ObnoRex.CADMonomer;
using UniversalTools.ExtEvent;

using ObnoRex.Common.Bim.Revit;
using UniversalTools.BuildPath;
using System.Windows;
using UniversalTools.FireHydrant.form;

namespace UniversalTools.FireHydrant.cmd
{
    [Transaction(TransactionMode.Manual)]
    public class CmdFireHydrant : YjBaseCommand
    {
        /// <summary>
        /// Path of the imported CAD file. Both pick methods overwrite it, so CreateFamily reads the
        /// file from whichever pick ran last.
        /// </summary>
        string cadFile;
        /// <summary>
        /// Layer picked by Pickmhq. It stays null until then, and CreateFamily and ShowLayerAll
        /// treat null as meaning there are no extinguishers.
        /// </summary>
        LayerEntity layerEntity_FireExtinguisher;
        /// <summary>
        /// Layer picked by Pickxhs. Its LayerName and Transform drive the block reading and every
        /// coordinate conversion in CreateFamily.
        /// </summary>
        LayerEntity layerEntity_FireHydrant;
        ImportInstance instance;
        FireHydrantForm fireHydrantForm;
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // The external event is registered here, while the command has a valid API context, so
            // the modeless window can later ask Revit to run the pick and create methods.
            var externalEventPro = new ExternalEventPro(Doc, null);
            externalEventPro.RegisterEvent();
            fireHydrantForm = new FireHydrantForm(externalEventPro, this);
            fireHydrantForm.WindowStartupLocation = WindowStartupLocation.Manual;
            // Fixed screen position in WPF units. It only takes effect because
            // WindowStartupLocation is Manual.
            fireHydrantForm.Left = 225d;
            fireHydrantForm.Top = 170d;
            ParentWPFOwner.SetWinOwner(fireHydrantForm);
            // Show, not ShowDialog, is used here. The command returns Succeeded at once and the
            // window stays open, so all later work goes through the external event.
            fireHydrantForm.Show();
            return Result.Succeeded;
        }
        public void Pickxhs()
        {
            Reference reference;
            try
            {
                // PickObject throws when the user cancels with Esc. The catch treats that as
                // nothing picked and leaves the fields as they were.
                reference = UIDoc.Selection.PickObject(ObjectType.Element, "请选择消火栓图层！");
            }
            catch (Exception)
            {
                return;
            }
            Element element = Doc.GetElement(reference);

            ImportInstance importInstance = element as ImportInstance;
            Transform transform = null;
            GeometryElement geometryElement = importInstance.get_Geometry(new Options());
            // Keeps the Transform of the last geometry instance in the import's geometry.
            // CreateFamily applies it to every CAD block location to get model coordinates.
            foreach (var item in geometryElement)
            {
                GeometryInstance geometryInstance = item as GeometryInstance;
                transform = geometryInstance.Transform;
            }
            // The reference points at the picked curve inside the import, so its GraphicsStyleId
            // identifies the CAD layer the user clicked.
            GeometryObject geometryObject = element.GetGeometryObjectFromReference(reference);
            // A fresh LayerEntity replaces any earlier pick. If the picked geometry has no
            // graphics style, the entity stays empty and has no layer name.
            layerEntity_FireHydrant = new LayerEntity();
            if (geometryObject.GraphicsStyleId != ElementId.InvalidElementId)
            {
                GraphicsStyle gStyle = Doc.GetElement(geometryObject.GraphicsStyleId) as GraphicsStyle;
                if (gStyle != null)
                {
                    //获取到图层
                    Category graphicsStyleCategory = gStyle.GraphicsStyleCategory;
                    //存储  cad ID ，CAD的 Category ,cad的图层名称，cad的GraphicsStyleId（唯一对应的图层）
                    string name = gStyle.GraphicsStyleCategory.Name;
                    layerEntity_FireHydrant.cadId = element.Id;
                    layerEntity_FireHydrant.CADCategory = graphicsStyleCategory;
                    layerEntity_FireHydrant.LayerName = name;
                    layerEntity_FireHydrant.GStyleId = geometryObject.GraphicsStyleId;
                    layerEntity_FireHydrant.Geometry = geometryElement;
                    layerEntity_FireHydrant.view = Doc.ActiveView;
                    layerEntity_FireHydrant.Transform = transform;
                }
            }
            // The path comes from the import's type, so CreateFamily re-reads the drawing from
            // disk rather than from the Revit geometry.
            cadFile = CADRead.GetCADPath(Doc.GetElement(reference).GetTypeId(), Doc);//导入CAD的路径
            instance = Doc.GetElement(reference) as ImportInstance;

            //隐藏CAD中其他图层

            View currentView = Doc.ActiveView;
            // The layer is hidden in the view that GetViewPlanFilter returns for the active view.
            // ShowLayerAll later looks up the view the same way to undo this.
            View view = JtView.GetViewPlanFilter(currentView, Doc);
            CADLayerGet.HideLayer(Doc, layerEntity_FireHydrant.CADCategory, view);

        }
        public void Pickmhq()
        {
            Reference reference;
            try
            {
                // Same flow as Pickxhs, but the layer goes into layerEntity_FireExtinguisher and
                // the file path is read before the geometry.
                reference = UIDoc.Selection.PickObject(ObjectType.Element, "请选择灭火器图层！");
            }
            catch (Exception)
            {
                return; 
            }
            cadFile = CADRead.GetCADPath(Doc.GetElement(reference).GetTypeId(), Doc);//导入CAD的路径
            Element element = Doc.GetElement(reference);

            instance = element as ImportInstance;
            Transform transform = null;
            GeometryElement geometryElement = instance.get_Geometry(new Options());
            foreach (var item in geometryElement)
            {
                GeometryInstance geometryInstance = item as GeometryInstance;
                transform = geometryInstance.Transform;
            }
            GeometryObject geometryObject = element.GetGeometryObjectFromReference(reference);
            layerEntity_FireExtinguisher = new LayerEntity();
            if (geometryObject.GraphicsStyleId != ElementId.InvalidElementId)
            {
                GraphicsStyle gStyle = Doc.GetElement(geometryObject.GraphicsStyleId) as GraphicsStyle;
                if (gStyle != null)
                {
                    //获取到图层
                    Category graphicsStyleCategory = gStyle.GraphicsStyleCategory;
                    //存储  cad ID ，CAD的 Category ,cad的图层名称，cad的GraphicsStyleId（唯一对应的图层）
                    string name = gStyle.GraphicsStyleCategory.Name;
                    layerEntity_FireExtinguisher.cadId = element.Id;
                    layerEntity_FireExtinguisher.CADCategory = graphicsStyleCategory;
                    layerEntity_FireExtinguisher.LayerName = name;
                    layerEntity_FireExtinguisher.GStyleId = geometryObject.GraphicsStyleId;
                    layerEntity_FireExtinguisher.Geometry = geometryElement;
                    layerEntity_FireExtinguisher.view = Doc.ActiveView;
                    // The transform stored here is not used for conversion. CreateFamily converts
                    // extinguisher points with the hydrant pick's transform.
                    layerEntity_FireExtinguisher.Transform = transform;
                }
            }
            //获取cad的图层
            View currentView = Doc.ActiveView;
            View view = JtView.GetViewPlanFilter(currentView, Doc);
            CADLayerGet.HideLayer(Doc, layerEntity_FireExtinguisher.CADCategory, view);

        }
        
        public void CreateFamily()
        {
            // The window is closed first, so it cannot queue another run while this one places
            // elements.
            fireHydrantForm.Close();
            List<Model> cadEntities = null;
            try
            {
                // Restores the layers hidden by the picks before reading, so the view is back to
                // normal even if reading fails.
                ShowLayerAll();
                // Progress is shown by a separate process. Each exit path below calls
                // CloseProcess.
                Process_Schedule.OpenProcess(fireHydrantForm, BPath.ProgramPath + "\\app\\MsgApp.exe");
                Process_Schedule.SendTitleSetUp("开始读取数据......", 0, 0);
                string[] layerNames = null;
                // With no extinguisher pick, only the hydrant layer is read from the CAD file.
                if (layerEntity_FireExtinguisher == null)
                {
                    layerNames = new string[] { layerEntity_FireHydrant.LayerName };
                }else
                {
                    layerNames = new string[] { layerEntity_FireHydrant.LayerName,  layerEntity_FireExtinguisher.LayerName };

                }
                Transform transform = layerEntity_FireHydrant.Transform;
                // Loads or fetches the cabinet family. Its existing types serve as the lookup list
                // and as the source for new types.
                var fire = JtFamily.Load(Doc, "消火栓-组合式消防柜-双栓", BPath.ProgramPath + "\\FireHydrant\\family\\消火栓-组合式消防柜-双栓.rfa");
                try
                {
                    // Fills cadEntities with the entries read from the file for the given layers.
                    // On a read error the progress window is closed and the method returns with
                    // nothing placed.
                    CADRead.GetCADEntity(cadFile, ref cadEntities, layerNames);
                }
                catch (Exception er)
                {
                    Process_Schedule.CloseProcess();
                    ObnoRex.Common.Bim.RevitTools.JtCADCath.CADErrorHandling(er);
                    return;
                }
                Dictionary<string, List<Block_Base>> hydrantBlocks = new Dictionary<string, List<Block_Base>>();
                Dictionary<string, List<Block_Base>> extinguisherBlocks = new Dictionary<string, List<Block_Base>>();
                // Sorts the read entries into hydrant and extinguisher block lists by layer name,
                // skipping entries that have no blocks.
                foreach (var item in cadEntities)
                {
                    string layerName = item.LayerName;
                    List<Block_Base> blockBase = item.Block_Bases;
                    if (blockBase.Count <= 0)
                        continue;
                    if (layerName.Equals(layerEntity_FireHydrant.LayerName) )
                    {
                        hydrantBlocks.Add(layerName, blockBase);
                    }
                    else if (layerName.Equals(layerEntity_FireExtinguisher.LayerName))
                    {
                        extinguisherBlocks.Add(layerName, blockBase);
                    }

                }
                List<XYZ> extinguisherPoints = new List<XYZ>();
                foreach (var item in extinguisherBlocks)
                {
                    foreach (var item1 in item.Value)
                    {
                        // Extinguisher points go through the same transform as the cabinets, so
                        // the distances compared later share one coordinate system.
                        XYZ point = CADPublicMethod.CADLocationCovert(new XYZ(item1.location.X, item1.location.Y, item1.location.Z), transform);
                        extinguisherPoints.Add(point);
                    }
                }
                foreach (var item in hydrantBlocks)
                {
                    List<Block_Base> blockBases = item.Value;
                    // num counts only the blocks that are placed; skipped blocks do not advance
                    // the progress bar.
                    int num = 0;
                    int blockNum = blockBases.Count;
                    Process_Schedule.SendTitleSetUp("正在布置：", num, blockNum);
                    foreach (var item1 in blockBases)
                    {
                        try
                        {
                            FamilySymbol familySymbol = null;
                            // The type list is rebuilt for every block, so a type created for an
                            // earlier block is found here instead of being created again.
                            List<FamilySymbol> familyTypes = fire.GetFamilySymbolIds().Select(x => Doc.GetElement(x) as FamilySymbol).ToList();
                            double Proportion_Y = Math.Abs(item1.Proportion_Y);
                            double Proportion_X = Math.Abs(item1.Proportion_X);
                            double Proportion_Z = Math.Abs(item1.Proportion_Z);
                            // Absolute scale factors that add up to exactly 3, as with an unscaled
                            // 1x1x1 insert, give no size. Such a block is skipped.
                            if (Proportion_Y + Proportion_X + Proportion_Z == 3)
                                continue;
                            num++;
                            Process_Schedule.SendValue(num, blockNum);
                            // The scale factors are read as sizes. For Z=1800, Y=700 and X=240 the
                            // type name ends in "1800x700x240", so blocks of the same size share
                            // one type.
                            String typeName = "消火栓 - " + Proportion_Z + "x" + Proportion_Y + "x" + Proportion_X;
                            foreach (var element in familyTypes)
                            {
                                if (element.Name.Equals(typeName))
                                {
                                    familySymbol = element;
                                    break;
                                }
                            }
                            // A new type is created in its own transaction before placement, so a
                            // later placement failure does not undo it.
                            if(familySymbol == null)
                            {
                                using (Transaction transaction = new Transaction(Doc, "创建类型"))
                                {
                                    transaction.Start();
                                    JtTransaction.HandleError(transaction);
                                    
                                    // The first type in the family is the template. Its width,
                                    // length and height parameters are then overwritten.
                                    familySymbol = familyTypes.First().Duplicate(typeName) as FamilySymbol;
                                    // Dividing by 304.8 turns millimetres into Revit's internal
                                    // feet; a width of 700 is set as about 2.297.
                                    double 尺寸乘系数 = 304.8;
                                    familySymbol.GetParameters("消火栓箱宽度").First().Set(Proportion_Y / 尺寸乘系数);
                                    familySymbol.GetParameters("消火栓箱长度").First().Set(Proportion_X / 尺寸乘系数);
                                    familySymbol.GetParameters("消火栓箱高度").First().Set(Proportion_Z / 尺寸乘系数);
                                    transaction.Commit();
                                }
                            }
                            XYZ xyz = CADPublicMethod.CADLocationCovert(new XYZ(item1.location.X, item1.location.Y, item1.location.Z), transform);
                            double rot = 0;
                            // With extinguishers, the rotation is the angle between the negative Y
                            // direction and the line to the target point. Without them, the
                            // block's own rotation from the CAD file is used.
                            if (extinguisherPoints.Count != 0)
                            {
                                // Gets the nearest extinguisher, or a point between two equally
                                // near ones.
                                XYZ target = GetPoint_Distnce(xyz, extinguisherPoints);
                                Line line1 = Line.CreateBound(xyz, xyz + new XYZ(0, -1, 0));
                                Line line2 = Line.CreateBound(xyz, target);
                                // GetFlatAngle's result goes through AngleToRadian before it is
                                // used as a rotation.
                                rot = JtUnitConversion.AngleToRadian(JtLine.GetFlatAngle(line1, line2));
                            }else
                            {
                                rot = item1.Rotation;
                            }
                            using (Transaction transaction = new Transaction(Doc, "布置消火栓族"))
                            {
                                transaction.Start();
                                JtTransaction.HandleError(transaction);
                                // A family type must be active before instances of it can be
                                // created.
                                if (!familySymbol.IsActive)
                                    familySymbol.Activate();
                                // Placed on the active view's level at the converted CAD point.
                                FamilyInstance instance = Doc.Create.NewFamilyInstance(xyz, familySymbol, Doc.ActiveView.GenLevel, StructuralType.NonStructural);
                                if(rot!=0)
                                {
                                    // The rotation is about a vertical axis through the insertion
                                    // point, so the cabinet turns in place.
                                    Line axis = Line.CreateBound(xyz, xyz + new XYZ(0, 0, 1));
                                    ElementTransformUtils.RotateElement(Doc, instance.Id, axis, rot);
                                }
                                transaction.Commit();
                            }
                        }
                        catch (Exception inee)
                        {
                            // A failure on one block is reported, and the loop goes on with the
                            // next block.
                            ObnoRex.Common.Bim.RevitTools.JtRevitCath.RVTErrorHandling(inee);
                        }
                    }
                }
                Process_Schedule.CloseProcess();
                TaskDialog.Show("蓝河提示", "布置完成 ！");
            }
            catch (Exception er)
            {
                // Any other failure closes the progress window before the exception is shown.
                Process_Schedule.CloseProcess();
                ObnoRex.Common.Bim.RevitTools.RevitShowMessage.ShowExceptionMessage(er);
            }
        }

        /// <summary>
        /// 全部显示隐藏的图层
        /// </summary>
        public void ShowLayerAll()
        {
            // Uses the same view lookup as the picks, so the layers are shown again in the view
            // where they were hidden.
            View currentView = Doc.ActiveView;
            View view = JtView.GetViewPlanFilter(currentView, Doc);
            List<LayerEntity> layerEntitys = new List<LayerEntity>();
            layerEntitys.Add(layerEntity_FireHydrant);
            // Before Pickmhq has run, only the hydrant layer is restored.
            if(layerEntity_FireExtinguisher != null)
            {
                layerEntitys.Add(layerEntity_FireExtinguisher);
            }
            CADLayerGet.ShowLayerAll(Doc, view, layerEntitys);
        }
        /// <summary>
        /// Returns a point between the nearest extinguisher and another one at the same rounded
        /// distance, or the nearest extinguisher itself when no tie exists. At least one point is
        /// required.
        /// </summary>
        public XYZ GetPoint_Distnce(XYZ point, List<XYZ> xYZs)
        {
            Dictionary<XYZ, double> distances = new Dictionary<XYZ, double>();
            foreach (var item in xYZs)
            {
                // Distances are rounded to three decimals, so two extinguishers at nearly the same
                // distance count as tied.
                double distance = Math.Round(item.DistanceTo(point) , 3);
                distances.Add(item, distance);
            }
            // Sorting in ascending order puts the nearest point first.
            Dictionary<XYZ, double> sorted = distances.OrderBy(enity => enity.Value).ToDictionary(pair => pair.Key, pair => pair.Value);
            XYZ nearest = sorted.First().Key;
            double dis = sorted.First().Value;
            XYZ tie = null;
            foreach (var item in sorted)
            {
                // A tie is a point at the same rounded distance that is not within 0.01 of the
                // nearest point; only the first one found is used. For example, from (0,0,0) the
                // points (2,0,0) and (-2,0,0) both give 2.000, so the result lies between them.
                if (item.Value.Equals(dis) && !item.Key.IsEqual(nearest, 0.01))
                {
                    tie = item.Key;
                    break;
                }
            }
            // With no second point at the same distance, the nearest one is the target.
            if (tie == null)
                return nearest;
            return Line.CreateBound(nearest, tie).GetEvaluate();
        }
    }
}
