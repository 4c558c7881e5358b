/*
 * Turns a beam schedule drawn in an imported CAD file into new beam types of a chosen structural
 * framing family. DoWork collects the loaded framing families and opens a modeless layer window.
 * PickSize and PickTable each record one picked CAD layer and hide it. CovertTypeSymbol reads both
 * layers from the CAD file, rebuilds the table's cells from its horizontal and vertical lines,
 * sorts the text inside each cell into number, size and model, and lists the rows through
 * TableDate. CreateSymbol then duplicates a type per row and sets its dimensions from the parsed
 * size. The methods share the layer entities, cadFile, bemaTypes and the two windows, so both
 * picks must run before conversion.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using ObnoRex.Common.Bim;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.Form;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.Common.Entity.CAD;
using ObnoRex.CADMonomer;
using Microsoft.Win32;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Windows;
using UniversalTools.ChartConversionType.enity;
using UniversalTools.ChartConversionType.form;
using UniversalTools.ExtEvent;

namespace UniversalTools.ChartConversionType.cmd
{
    /// <summary>
    /// Manual mode lets the methods start their own Transaction and TransactionGroup objects;
    /// DoWork itself changes nothing in the model and only opens the first window.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CovertType : YjBaseCommand
    {
        /// <summary>
        /// Path of the CAD file behind the picked import, set by PickSize and PickTable and read by
        /// CovertTypeSymbol to load the two layers' text and lines from the file itself.
        /// </summary>
        private string cadFile;
        /// <summary>
        /// 表格类型的图层
        /// </summary>
        private LayerEntity layerEntity_Table = null;
        /// <summary>
        /// 编号标注类型的图层
        /// </summary>
        private LayerEntity layerEntity_Size;
            
        /// <summary>
        /// Set to the picked import by both pick methods.
        /// </summary>
        private ImportInstance instance;

        /// <summary>
        /// Rows found by the last conversion; CovertTypeSymbol replaces the list on each run before
        /// handing it to TableDate.
        /// </summary>
        private List<TableInfo> tableInfos = new List<TableInfo>();
        /// <summary>
        /// cad选择框体
        /// </summary>
        private CovertForm covertForm;

        /// <summary>
        /// Window shown first for picking the two layers; CovertTypeSymbol closes it before
        /// converting.
        /// </summary>
        private SelectionLayer selectionLayer;

        /// <summary>
        /// 项目中能用的梁族
        /// </summary>
        private List<Family> bemaTypes = new List<Family>();
        

        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            // OfCategory and OfClass together keep only types of structural framing families;
            // several types of one family all lead to the same Family.
            List<FamilySymbol> symbols = new FilteredElementCollector(Doc)
                .OfCategory(BuiltInCategory.OST_StructuralFraming).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>().ToList();

            // Families are kept once per name: a symbol whose family name is already in bemaTypes
            // is skipped, so three types of one family add that family once.
            foreach (var item in symbols)
            {
                var listed = false;
                if (bemaTypes.Count > 0)
                {
                    foreach (var itemType in bemaTypes)
                    {
                        if (itemType.Name.Equals(item.Family.Name))
                        {
                            listed = true;
                            break;
                        }
                    }
                }
                
                if (listed==true)
                {
                    continue;
                }
                bemaTypes.Add(item.Family);
            }
            // With no framing family loaded no window opens and the command fails; otherwise the
            // windows stay open after DoWork returns.
            if (bemaTypes.Count==0)
            {

                TaskDialog.Show("系统提示", "请载入梁族！");
                return Result.Failed;
            }
            else
            {
                //创建触发器
                ExternalEventPro externalEvent = new ExternalEventPro(Doc, null);
                // Both windows share this one registered external event and are given the command
                // itself.
                externalEvent.RegisterEvent();

                //创建窗口
                selectionLayer = new SelectionLayer(externalEvent, this);
                covertForm = new CovertForm(externalEvent, this);

                //显示窗口
                selectionLayer.WindowStartupLocation = WindowStartupLocation.Manual;
                // Fixed screen position; Manual startup location is needed for Left and Top to
                // take effect.
                selectionLayer.Left = 225;
                selectionLayer.Top = 170;
                ParentWPFOwner.SetWinOwner(selectionLayer);
                // Show is modeless, so DoWork returns Succeeded while the window stays open.
                selectionLayer.Show();
                return Result.Succeeded;
            }
        }

        /// <summary>
        /// 选择墙边线类
        /// </summary>
        public void PickSize()
        {
            // PickObject throws when the user cancels, so the catch is the cancel path and nothing
            // is recorded.
            Reference pickedref = null;
            try
            {
                pickedref = UIDoc.Selection.PickObject(ObjectType.Element,"请选择CAD墙边线！");//用户成功选择，则pickedref不为空
            }
            catch (Exception)
            {
                //用户取消选择，运行到此处
                return;
            }
            Element cadElement = Doc.GetElement(pickedref);//获取CAD元素
            ImportInstance importInstance = cadElement as ImportInstance;
            Transform instanceTransform = null;

            GeometryElement geomElement = importInstance.get_Geometry(new Options());

            // Keeps the Transform of the last GeometryInstance in the import's geometry; later
            // steps convert CAD points into model coordinates with it.
            foreach (GeometryObject geomObj in geomElement)
            {
                GeometryInstance geomInst = geomObj as GeometryInstance;
                instanceTransform = geomInst.Transform;
            }

            // The picked sub-object carries the graphics style of the CAD layer it lies on, which
            // is how the layer is identified.
            GeometryObject geomObject = cadElement.GetGeometryObjectFromReference(pickedref);

            layerEntity_Size = new LayerEntity();

            // Without a valid style or GraphicsStyle the entity keeps its default field values.
            if (geomObject.GraphicsStyleId != ElementId.InvalidElementId)
            {
                GraphicsStyle graphicStyle = Doc.GetElement(geomObject.GraphicsStyleId) as GraphicsStyle;  //获取图层
                if (graphicStyle != null)
                {
                    //获取图层的类别
                    Category CADCategory = graphicStyle.GraphicsStyleCategory;
                    string layername = graphicStyle.GraphicsStyleCategory.Name;
                    layerEntity_Size.cadId= cadElement.Id;
                    layerEntity_Size.CADCategory = CADCategory;
                    layerEntity_Size.LayerName = layername;
                    layerEntity_Size.GStyleId = geomObject.GraphicsStyleId;
                    
                    layerEntity_Size.Geometry = geomElement;
                    layerEntity_Size.view = Doc.ActiveView;
                    // This transform, not the table entity's, is the one CovertTypeSymbol applies
                    // to every text and line it converts.
                    layerEntity_Size.Transform = instanceTransform;
                }
            }
            //获取导入路径得到CAD文件路径
            cadFile = CADRead.GetCADPath(Doc.GetElement(pickedref).GetTypeId(), Doc);
            instance = Doc.GetElement(pickedref) as ImportInstance;
            //隐藏创建的梁符号线图层
            var activeView = Doc.ActiveView;
            // The layer is hidden in the plan view found for the active view; ShowLayerAll shows
            // it again when conversion starts.
            View plan = JtView.GetViewPlanFilter(activeView, Doc);
            CADLayerGet.HideLayer(Doc, layerEntity_Size.CADCategory, plan);


        }

        /// <summary>
        /// 拾取表格
        /// </summary>
        public void PickTable()
        {
            // Same steps as PickSize, but for the table layer; here cadFile is read before the
            // geometry and the import goes straight into instance.
            Reference pickedref = null;
            try
            {
                pickedref = UIDoc.Selection.PickObject(ObjectType.Element, "请选择CAD墙边线！");//用户成功选择，则pickedref不为空
            }
            catch (Exception)
            {
                //用户取消选择，运行到此处
                return;
            }
            cadFile = CADRead.GetCADPath(Doc.GetElement(pickedref).GetTypeId(), Doc);
            Element cadElement = Doc.GetElement(pickedref);//获取CAD元素
            instance = cadElement as ImportInstance;
            Transform instanceTransform = null;

            GeometryElement geomElement = instance.get_Geometry(new Options());

            foreach (GeometryObject geomObj in geomElement)
            {
                GeometryInstance geomInst = geomObj as GeometryInstance;
                instanceTransform = geomInst.Transform;
            }

            GeometryObject geomObject = cadElement.GetGeometryObjectFromReference(pickedref);

            // In CovertTypeSymbol only this entity's LayerName is read; its Transform is not used
            // there.
            layerEntity_Table = new LayerEntity();

            if (geomObject.GraphicsStyleId != ElementId.InvalidElementId)
            {
                GraphicsStyle graphicStyle = Doc.GetElement(geomObject.GraphicsStyleId) as GraphicsStyle;  //获取图层
                if (graphicStyle != null)
                {
                    //获取图层的类别
                    Category CADCategory = graphicStyle.GraphicsStyleCategory;
                    string layername = graphicStyle.GraphicsStyleCategory.Name;
                    layerEntity_Table.cadId = cadElement.Id;
                    layerEntity_Table.CADCategory = CADCategory;
                    layerEntity_Table.LayerName = layername;
                    layerEntity_Table.GStyleId = geomObject.GraphicsStyleId;

                    layerEntity_Table.Geometry = geomElement;
                    layerEntity_Table.view = Doc.ActiveView;
                    layerEntity_Table.Transform = instanceTransform;
                }
            }
            //隐藏创建的梁符号线图层
            var activeView = Doc.ActiveView;
            View plan = JtView.GetViewPlanFilter(activeView, Doc);
            CADLayerGet.HideLayer(Doc, layerEntity_Table.CADCategory, plan);



        }


        //转换梁类型的核心代码
        public void CovertTypeSymbol()
        {
                // models stays null unless GetCADEntity fills it through the ref parameter.
                List<Model> models = null;
                //关闭窗口
                selectionLayer.Close();
                //执行任务
            try
            {
                //打开全部图层
                ShowLayerAll();



                // Both picks must have run: if either entity is still null, reading LayerName
                // throws and the outer catch shows the error. Only these two layers are read from
                // the file.
                string[] layerNames = new string[2] { layerEntity_Size.LayerName, layerEntity_Table.LayerName };

                try
                {
                    // On a read failure the error is handled and conversion stops before the table
                    // window opens.
                    CADRead.GetCADEntity(cadFile, ref models, layerNames);
                }
                catch (Exception ex)
                {
                    JtCADCath.CADErrorHandling(ex);
                    return;
                }



                //获取到文本类型
                Dictionary<string, List<CADTextTag>> text = new Dictionary<string, List<CADTextTag>>();
                Dictionary<string, List<CADModel>> cadLevels = new Dictionary<string, List<CADModel>>();
                // Each model is one layer; its texts and its geometry go into two maps keyed by
                // layer name, and a layer with none of a kind is left out of that map. Texts of
                // both layers are pooled below.
                foreach (var item in models)
                {
                    string code = item.LayerName;
                    List<CADTextTag> textTags = item.CADTextTags;
                    if (textTags.Count > 0)
                        text.Add(code, textTags);
                    List<CADModel> cADModels = item.CADModels;
                    if (cADModels.Count > 0)
                        cadLevels.Add(code, cADModels);
                }

                TextNoteType noteType = JtText.GetTextNoteType(Doc, "CADTextTag");

                // Keys are text insertion points in model coordinates, values the text strings;
                // these positions are later tested against each cell.
                Dictionary<XYZ, string> xYZs_Text = new Dictionary<XYZ, string>();
                #region 获取文本和文本位置

                //获取文本 然后把文本加到字典里面
                foreach (var item in text)
                {
                    List<CADTextTag> value = item.Value;
                    
                    foreach (var item_Text in value)
                    {
                        try
                        {
                            //变换坐标
                            XYZ xyz = CADPublicMethod.CADLocationCovert(new XYZ(item_Text.Location.X, item_Text.Location.Y, item_Text.Location.Z), layerEntity_Size.Transform, false);
                            // If the conversion or Add throws, the error is handled and only that
                            // text is dropped.
                            xYZs_Text.Add(xyz,item_Text.Text);
                        }
                        catch (Exception e)
                        {
                            JtCADCath.CADErrorHandling(e);
                            continue;
                        }
                        
                    }
                }
                #endregion


                #region 获取边线
                //保存所有的线
                List<Line> linesD = new List<Line>();
                foreach (var item in cadLevels)
                {
                    List<CADModel> cADModels = item.Value;

                    
                    // Every layer's curves are converted with the size layer's transform, as the
                    // texts were.
                    List<Curve> curves = CADPublicMethod.ToRvtCurve(cADModels, layerEntity_Size.Transform,false);
                    //去除重复的线
                    for (int i = 0; i < curves.Count; i++)
                    {
                        // Curves within 0.01 of each other count as duplicates; j runs down from
                        // the end so RemoveAt never shifts an index still to be visited. With A,
                        // B, A' where A' matches A, i = 0 removes index 2 and B is then compared.
                        for (int j = curves.Count - 1; j > i; j--)
                        {
                            if (JtCurve.IsEqual(curves[i], curves[j], 0.01))
                            {
                                curves.RemoveAt(j);
                            }
                        }
                    }
                    List<Line> lines = new List<Line>();
                    List<Arc> arcs = new List<Arc>();
                    // Only straight lines are gathered into linesD for rebuilding the table.
                    foreach (var i in curves)
                    {
                        if (i is Line)
                        {
                            lines.Add(JtCurve.GetLine(i));
                        }
                        if (i is Arc)
                        {
                            arcs.Add(JtCurve.GetArc(i));
                        }
                    }
                    linesD.AddRange(lines);
                    
                }
                #endregion 获取边线
                //从主线中获取表线
                List<Line> line_X = new List<Line>();
                List<Line> line_Y = new List<Line>();
                //记录X坐标值和长度的值
                Dictionary<double, double> lengthByMidX = new Dictionary<double, double>();
                // Lines within 0.01 of the X axis in either direction are table rules, lines along
                // the Y axis are column borders, and slanted lines are dropped.
                foreach (var item in linesD)
                {
                    //横线
                    if (JtXYZ.IsEqual(item.Direction, XYZ.BasisX, 0.01) || JtXYZ.IsEqual(item.Direction, XYZ.BasisX.Negate(), 0.01))
                    {
                        line_X.Add(item);
                        // lengthByMidX keeps one length per exact GetEvaluate X: the first
                        // horizontal line with that X sets the length, later ones are only added
                        // to line_X.
                        if (lengthByMidX.Count > 0)
                        {
                            bool seen = false;
                            foreach (var key in lengthByMidX)
                            {
                                if (key.Key.Equals(item.GetEvaluate().X))
                                {
                                    seen = true;
                                }
                            }
                            if (seen)
                            {
                                continue;
                            }
                        }

                        lengthByMidX.Add(item.GetEvaluate().X,item.Length);

                    }
                    else if(JtXYZ.IsEqual(item.Direction, XYZ.BasisY, 0.01) || JtXYZ.IsEqual(item.Direction, XYZ.BasisY.Negate(), 0.01))
                    {
                        line_Y.Add(item);
                    }
                }
                
                #region  筛选
                //长度相等并且坐标相等（主要在x方向上坐标相等）
                List<List<Line>> lineGroups = new List<List<Line>>();
                // A group gathers horizontal lines whose length and GetEvaluate X both match a key
                // exactly, with no tolerance, so it holds rules of one span stacked at different
                // heights.
                foreach (var item in lengthByMidX)
                {
                    List<Line> group = new List<Line>();
                    foreach (var line in line_X)
                    {
                        if (line.Length.Equals(item.Value)&&line.GetEvaluate().X.Equals(item.Key))
                        {
                            
                            group.Add(line);
                            
                        }
                    }
                    lineGroups.Add(group);
                }
               
             #endregion

                //对分好的两根线根据y值排序，r然后取最大的进行交点的查询
                tableInfos = new List<TableInfo>();
                List<List<Curve>> curves_XY = new List<List<Curve>>();
                foreach (var item in lineGroups)
                {
                    // Sorted top to bottom. line1 starts at the top rule and moves down after each
                    // used pair, so bands are formed from neighboring rules: rules at Y 30, 20 and
                    // 10 give the bands 30–20 and 20–10. At i = 0 line1 is lines1[0] itself, which
                    // the IsEqual test skips.
                    List<Line> lines1 = item.OrderByDescending(x => x.GetEvaluate().Y).ToList();
                    var line1 = lines1.First();
                    for (int i = 0; i < lines1.Count; i++)
                    {
                        List<XYZ> XYZ_intersections = new List<XYZ>();

                        //判断两条线是否是在一起的线，如果是在一起就找下一个
                        if (JtCurve.IsEqual(line1, lines1[i], 0.01))
                        {
                            continue;
                        }

                        var line = line1;
                        var line2 = lines1[i];

                        var XYZ_S = line.GetEndPoint(0);
                        var XYZ_S1 = line2.GetEndPoint(0);
                        var XYZ_E = line.GetEndPoint(1);
                        var XYZ_E1 = line2.GetEndPoint(1);

                        //判断是否在一个坐标上
                        if (XYZ_S.X.Equals(XYZ_S1.X) && XYZ_E.X.Equals(XYZ_E1.X) || (XYZ_S1.X.Equals(XYZ_E.X) && XYZ_E1.X.Equals(XYZ_S.X)))
                        {
                            
                            for (int j = 0; j < line_Y.Count; j++)
                            {
                                // Each vertical line is intersected with both rules with zero
                                // tolerance; a point is kept only when IsLineEndPoint accepts it
                                // for that rule.
                                var v1 = JtLine.GetIntersectionPoint(line,line_Y[j],0);
                                var v2 = JtLine.GetIntersectionPoint(line2, line_Y[j],0);
                                if(v1 != null)
                                {
                                    if(JtXYZ.IsLineEndPoint(v1, line))
                                        XYZ_intersections.Add(v1);
                                }

                                if (v2 != null)
                                {
                                    if (JtXYZ.IsLineEndPoint(v2, line2))
                                        XYZ_intersections.Add(v2);
                                }
                              
                                
                            }
                            line1 = lines1[i];
                            // The kept points become the band's edges; corners (0,30), (100,30),
                            // (0,20) and (100,20) give two horizontal and two vertical edges.
                            var edges = GetCurvesByPoints(XYZ_intersections);
                            curves_XY.Add(edges);
                        }
                        else
                        {
                            continue;
                        }
                    }
                    

                }

                //获取每个矩形里面的文本信息
                foreach (var item in curves_XY)
                {
                    string beamNum = "";
                    Dictionary<XYZ,string> beamSizes = new Dictionary<XYZ,string>();
                    Dictionary<XYZ,string> beamModels = new Dictionary<XYZ, string>();
                    TableInfo tableInfo = new TableInfo();
                    foreach (var item_Text in xYZs_Text)
                    {
                        
                        // Every text position is tested against every band, so one text can fall
                        // in several bands only if they overlap.
                        if (JtMath.IsInPolygon(item_Text.Key,item))
                        {
                            // For numbers the last text found in the band wins.
                            if (GetTableType(item_Text.Value) == TableType.BeamNum)
                            {
                                #region 编号
                                tableInfo.BeamNum = item_Text.Value;
                                #endregion
                                beamNum = tableInfo.BeamNum;

                            }
                            if (GetTableType(item_Text.Value) == TableType.BeamSize)
                            {
                                #region 尺寸
                                // The first size also fills tableInfo; every size, the first
                                // included, is kept in beamSizes by position. Models are handled
                                // the same way.
                                if (tableInfo.BeamSize!=null)
                                {
                                    beamSizes.Add(item_Text.Key, item_Text.Value);
                                    continue;
                                }
                                tableInfo.BeamSize = item_Text.Value;
                                beamSizes.Add(item_Text.Key, tableInfo.BeamSize);
                                #endregion
                            }
                            if (GetTableType(item_Text.Value) == TableType.BeamModel)
                            {
                                #region 型号
                                if (tableInfo.BeamModel != null)
                                {
                                    beamModels.Add(item_Text.Key, item_Text.Value);
                                    continue;
                                }
                                tableInfo.BeamModel = item_Text.Value;
                                beamModels.Add(item_Text.Key, tableInfo.BeamModel);
                                #endregion
                            }
                        }
                        
                    }

                   //有多个构件尺寸

                   if (beamSizes.Count == 1)
                    {
                        if (tableInfo.BeamNum!="" && tableInfo.BeamNum!=null && tableInfo.BeamSize!=null)
                        {
                            tableInfos.Add(tableInfo);
                        }
                        
                    }else
                    {
                        // Each size becomes a row with the band's number and, if models exist, the
                        // model whose position has exactly the same Y. KL1 with 200x400 at Y 5 and
                        // 250x500 at Y 3, plus Q235B at Y 5 and Q345B at Y 3, gives two rows. A
                        // size with no model on its Y leaves the row without a number, so it is
                        // skipped.
                        foreach (var item_beamSit in beamSizes)
                        {
                            TableInfo tableInfo1 = new TableInfo();
                            if (beamModels.Count>0)
                            {
                                foreach (var item_beamModel in beamModels)
                                {
                                    if (item_beamSit.Key.Y.Equals(item_beamModel.Key.Y))
                                    {
                                        tableInfo1.BeamNum = beamNum;
                                        tableInfo1.BeamSize = item_beamSit.Value;
                                        tableInfo1.BeamModel = item_beamModel.Value;
                                    }
                                }
                            }else
                            {
                                tableInfo1.BeamNum = beamNum;
                                tableInfo1.BeamSize = item_beamSit.Value;
                            }
                            
                            if (!(tableInfo1.BeamNum!="" && tableInfo1.BeamNum !=null) || tableInfo1.BeamSize==null)
                            {
                                continue;
                            }
                            tableInfos.Add(tableInfo1);
                        }
                       
                    }
                   
                }
                //初始化数据
                TableDate(tableInfos);
            }
            catch (Exception e)
            {
                // Any other failure during conversion is shown, and the table window does not
                // open.
                e.ShowExceptionMessage();
            }

        }
        /// <summary>
        /// 创建符号
        /// </summary>
        public void CreateSymbol()
        {
            try
            {
                // The family is looked up by the name selected in the form; with nothing selected
                // or no match, the outer catch reports failure. The family's first type is the
                // template every new type is duplicated from.
                string familyName = covertForm.beamType.SelectedItem.ToString();
                Family family = bemaTypes.Where(x => x.Name.Equals(familyName)).FirstOrDefault();
                var id = family.GetFamilySymbolIds().First();
                FamilySymbol symbol = Doc.GetElement(id) as FamilySymbol;
                var count = 0;
                // The group wraps the per-row transactions and is committed once after all rows.
                using (TransactionGroup transactionGroup = new TransactionGroup(Doc,"创建梁类型"))
                {
                    transactionGroup.Start();
                    // Rows come from the form's tableInfos_Create list; a failure in one row only
                    // skips that row.
                    foreach (var item in covertForm.tableInfos_Create)
                    {
                        try
                        {
                        string beamNum = item.BeamNum;
                        string beamSize = item.BeamSize;
                        string beamModel = item.BeamModel;
                        string typeName = null;
                        

                        // With a model the name is e.g. "KL1-200x400-Q235B", without one
                        // "KL1-200x400".
                        if (beamModel != "")
                        {
                            //有型号
                            typeName = beamNum + "-" + beamSize + "-" + beamModel;
                        }
                        else
                        {
                            //无型号
                            typeName = beamNum + "-" + beamSize;
                        }

                        //检查一下是否有一样的名字
                        FamilySymbol existing = null;
                        // A type that already has this name in the family is left as it is: no new
                        // type is made and count does not grow.
                        var symbolIds = family.GetFamilySymbolIds().ToList();
                        foreach (var item1 in symbolIds)
                            {
                                var candidate = Doc.GetElement(item1) as FamilySymbol;
                                if (candidate.Name.Equals(typeName))
                                {
                                    existing = candidate;
                                    break;
                                }
                            }

                        //192*200 => 只能是矩阵钢、有两个参数   I28a
                        //D102*3  = > 只能是钢管，分割
                        //φ60 ==> 只能是圆钢

                        char c = ',';
                        // The separator is chosen in the order *, x, X, else comma: "H300x150x6x8"
                        // splits on x into four parts, "D102*3" on * into two, and "φ60" stays one
                        // part.
                        if (beamSize.Contains("*"))
                        {
                            c = '*';
                        }else if (beamSize.Contains("x"))
                        {
                            c = 'x';
                        }else if (beamSize.Contains("X"))
                        {
                            c = 'X';
                        }

                        string[] temp = beamSize.Split(c);
                        if (existing == null)
                        {
                            //创建一个新的类型
                            using (Transaction transaction = new Transaction(Doc,"创建梁类型"))
                            {
                                transaction.Start();
                                transaction.HandleError();
                                // The new type is a copy of the template; its dimensions are then
                                // set according to which parameter set the family has.
                                FamilySymbol new_Symbol = symbol.Duplicate(typeName) as FamilySymbol;

                                    BeamFamilyType beamFamilyType = GetFmailyParmetr(new_Symbol);
                                    //1ft  = 304.8
                                    double ft = 304.8;
                                    switch (beamFamilyType)
                                    {
                                        // A family with no recognized parameter set still gets the
                                        // duplicated type, committed with the template's
                                        // dimensions, but it is not counted.
                                        case BeamFamilyType.None:
                                            break;
                                        case BeamFamilyType.HWeldedSteel:
                                            // Exactly four parts are needed (h, b, tw, tf);
                                            // otherwise continue moves to the next row and leaves
                                            // this transaction without Commit.
                                            if ((4 - temp.Length)!=0)
                                            {
                                                continue;
                                            }
                                            var para1 = new_Symbol.GetParameters("h").First();
                                            var para2 = new_Symbol.GetParameters("b").First();
                                            var para3 = new_Symbol.GetParameters("tw").First();
                                            var para4 = new_Symbol.GetParameters("tf").First();

                                            // "H300x150x6x8" becomes h 300, b 150, tw 6 and tf 8
                                            // mm once the H is removed.
                                            temp[0] = temp[0].Replace("H","");
                                            para1.Set(double.Parse(temp[0]) / ft);
                                            para2.Set(double.Parse(temp[1]) / ft);
                                            para3.Set(double.Parse(temp[2]) / ft);
                                            para4.Set(double.Parse(temp[3]) / ft);
                                            count++;

                                            break;
                                        case BeamFamilyType.HDeformedSectionSteelBeam:
                                            // Exactly six parts are needed; the first sets both h1
                                            // and h2, then tw, b1, tf1, b2 and tf2 follow in
                                            // order.
                                            if ((6 - temp.Length) != 0)
                                            {
                                                continue;
                                            }
                                            var para11 = new_Symbol.GetParameters("h1").First();
                                            var para21 = new_Symbol.GetParameters("h2").First();
                                            var para31 = new_Symbol.GetParameters("tw").First();
                                            var para41 = new_Symbol.GetParameters("b1").First();
                                            var para51 = new_Symbol.GetParameters("tf1").First();
                                            var para61 = new_Symbol.GetParameters("b2").First();
                                            var para71 = new_Symbol.GetParameters("tf2").First();

                                            temp[0] = temp[0].Replace("H", "");
                                            para11.Set(double.Parse(temp[0]) / ft);
                                            para21.Set(double.Parse(temp[0]) / ft);
                                            para31.Set(double.Parse(temp[1]) / ft);
                                            para41.Set(double.Parse(temp[2]) / ft);
                                            para51.Set(double.Parse(temp[3]) / ft);
                                            para61.Set(double.Parse(temp[4]) / ft);
                                            para71.Set(double.Parse(temp[5]) / ft);
                                            count++;

                                            break;
                                        case BeamFamilyType.RectangularSteelTube:
                                            // The tube size is read as h*b*t; the single thickness
                                            // temp[2] is written to both t1 and t2, or to t where
                                            // the family has one thickness. No length check is
                                            // made, so a two-part size throws on temp[2] and the
                                            // catch below skips the row.
                                            var para12 = new_Symbol.GetParameters("h").First();
                                            var para22 = new_Symbol.GetParameters("b").First();
                                            var para32 = new_Symbol.GetParameters("t1").Concat(new_Symbol.GetParameters("t")).First();
                                            var para42 = new_Symbol.GetParameters("t2").Concat(new_Symbol.GetParameters("t")).First();

                                            para12.Set(double.Parse(temp[0]) / ft);
                                            para22.Set(double.Parse(temp[1]) / ft);
                                            para32.Set(double.Parse(temp[2]) / ft);
                                            para42.Set(double.Parse(temp[2]) / ft);
                                            count++;

                                            break;
                                        case BeamFamilyType.RectangularSteel:
                                            // Two parts are read as b then h, the reverse of the H
                                            // order: "200x400" gives b 200 and h 400. A missing
                                            // second part throws and the row is skipped.
                                            var para13 = new_Symbol.GetParameters("b").First();
                                            var para23 = new_Symbol.GetParameters("h").First();

                                            para13.Set(double.Parse(temp[0]) / ft);
                                            para23.Set(double.Parse(temp[1]) / ft);
                                            count++;
                                            break;
                                        case BeamFamilyType.RoundSteel:
                                            var para14 = new_Symbol.GetParameters("d").First();

                                            // The prefixes d, φ and = are stripped from the only
                                            // part used, so "φ60" gives d 60.
                                            temp[0] = temp[0].Replace("d", "");
                                            temp[0] = temp[0].Replace("φ", "");
                                            temp[0] = temp[0].Replace("=", "");
                                            para14.Set(double.Parse(temp[0]) / ft);
                                            count++;
                                            break;
                                        // A pipe size is read as diameter then wall thickness,
                                        // e.g. "D102*3" gives d=102 and t=3.
                                        case BeamFamilyType.RoundSteelPipe:
                                            var para15 = new_Symbol.GetParameters("d").First();
                                            var para25 = new_Symbol.GetParameters("t").First();

                                            // Both d and D prefixes are stripped here, along with
                                            // φ and =.
                                            temp[0] = temp[0].Replace("d", "");
                                            temp[0] = temp[0].Replace("D", "");
                                            temp[0] = temp[0].Replace("φ", "");
                                            temp[0] = temp[0].Replace("=", "");
                                            para15.Set(double.Parse(temp[0])/ ft);
                                            para25.Set(double.Parse(temp[1]) / ft);
                                            count++;
                                            break;
                                        default:
                                            break;
                                    }

                                    // Only the branches that set dimensions increment count, so
                                    // count is the number of types that received sizes.
                                    transaction.Commit();
                            }
                        }


                        }
                        catch (Exception)
                        {
                            // Parse errors, missing parameters from First() or any other exception
                            // skip the row; its transaction is left without Commit.
                            continue;
                        }
                    }

                    transactionGroup.Commit();
                }
                // The form closes after all rows, and the message reports count.
                covertForm.Close();
                TaskDialog.Show("系统提示", "成功创建："+count.ToString()+" 个新类型。");
            }
            catch (Exception e)
            {
                TaskDialog.Show("系统提示", "创建失败！");
                e.ShowExceptionMessage();
                return;
            }
        }
        /// <summary>
        /// 载入族
        /// </summary>
        public void LoadFamily()
        {
            string Path = "";
            // The dialog starts in the "Metric Library" path from the application's library paths
            // with a subfolder appended; without that entry only the subfolder is used.
            var dic = Doc.Application.GetLibraryPaths();
            if (dic != null)
            {
                if (dic.ContainsKey("Metric Library"))
                {
                    Path = dic["Metric Library"];
                }
            }
            OpenFileDialog openDialog = new OpenFileDialog();
            openDialog.RestoreDirectory = true;
            openDialog.Title = "打开项目";
            openDialog.InitialDirectory = Path + "结构\\框架";
            openDialog.FilterIndex = 1;
            openDialog.Filter = "项目文件(*.rvt)|*.rfa|样板文件(*.rte)|*.rte|族文件(*.rfa)|*.rfa";
            openDialog.ShowDialog();
            // FileName stays empty when the dialog is cancelled; the dialog's return value itself
            // is not checked.
            if (openDialog.FileName == "")
            {
                return;
            }
            else if (openDialog.FileName != "")
            {
                try
                {
                    using (Transaction transaction = new Transaction(Doc,"载入族"))
                    {
                        transaction.Start();
                        // The loaded family joins the types the list offers and CreateSymbol uses.
                        if (Doc.LoadFamily(openDialog.FileName, out Family family))
                        {
                            // bemaTypes grows only when LoadFamily reports success.
                            bemaTypes.Add(family);
                        }
                        transaction.Commit();
                    }
                    //刷新数据
                    List<string> failyNmaes = new List<string>();
                    // Rebuilds the family list from bemaTypes and selects the first entry, as
                    // BemaTypeDate does.
                    bemaTypes.ForEach(x => failyNmaes.Add(x.Name));
                    covertForm.beamType.ItemsSource = failyNmaes;
                    covertForm.beamType.SelectedIndex = 0;
                    TaskDialog.Show("系统提示", "载入成功!!");
                }
                catch (Exception e)
                {
                    TaskDialog.Show("系统提示", "载入失败!!");
                    e.RVTErrorHandling();
                }
            }

        }
        /// <summary>
        /// 表格数据 
        /// </summary>
        public void TableDate(List<TableInfo> tableInfos)
        {
            // Each row maps to a Customer: BeamModel to Model, BeamNum to Numbering and BeamSize
            // to Size, appended to the form's customers without clearing earlier entries here.
            foreach (var item in tableInfos)
            {
                var customer = new Customer();
                customer.Model = item.BeamModel;
                customer.Numbering = item.BeamNum;
                customer.Size = item.BeamSize;
                covertForm.customers.Add(customer);
            }
            covertForm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ParentWPFOwner.SetWinOwner(covertForm);
            // The form opens modeless and centered; CreateSymbol later reads its selection and
            // rows.
            covertForm.Show();
        } 
        /// <summary>
        /// 梁族型刷新
        /// </summary>
        public void BemaTypeDate()
        {
            List<string> failyNmaes = new List<string>();
            bemaTypes.ForEach(x => failyNmaes.Add(x.Name));
            covertForm.beamType.ItemsSource = failyNmaes;
            covertForm.beamType.SelectedIndex = 0;
        }

        #region 功能


        /// <summary>
        /// 显示全部图层
        /// </summary>
        public void ShowLayerAll()
        {
            // Uses the same plan view lookup as the pick methods, so the layers they hid are shown
            // again in that view.
            var activeView = Doc.ActiveView;
            View plan = JtView.GetViewPlanFilter(activeView, Doc);
            CADLayerGet.ShowLayerAll(Doc, plan, new List<LayerEntity>() { layerEntity_Table, layerEntity_Size });
        }
        /// <summary>
        /// 通过几个点组成一系列有关系的线,相同长度并且具有交点
        /// </summary>
        /// <param name="xYZs"></param>
        /// <returns></returns>
        public List<Curve> GetCurvesByPoints(List<XYZ> xYZs)
        {
            // Every ordered pair of points more than 0.01 apart that shares an exact X or Y gives
            // a line. Pair (j, i) would repeat (i, j), so a line whose GetEvaluate point is within
            // 0.01 of an earlier one is skipped. Four rectangle corners give four edges and no
            // diagonals, since opposite corners share neither coordinate.
            List<Curve> curves = new List<Curve>();
            List<XYZ> xYZs_Evaluate = new List<XYZ>();//中点集合
            for (int i = 0; i < xYZs.Count; i++)
            {
                for (int j = 0; j < xYZs.Count; j++)
                {
                    if (JtXYZ.IsEqual(xYZs[i], xYZs[j], 0.01))
                    {
                        continue;
                    }
                    if (xYZs[i].X.Equals(xYZs[j].X) || xYZs[i].Y.Equals(xYZs[j].Y))
                    {
                        Curve curve = Line.CreateBound(xYZs[i], xYZs[j]);
                        //检测中点是否在之前的重点集合中，如果是，就说明之前已经生成了该线，跳过
                        bool flag = false;
                        if (xYZs_Evaluate.Count>0)
                        {
                            foreach (var item in xYZs_Evaluate)
                            {
                                if (JtXYZ.IsEqual(item, curve.GetEvaluate(), 0.01))
                                {
                                    flag = true;
                                    break;
                                }
                            }
                        }
                        if (flag)
                        {
                            continue;
                        }
                        xYZs_Evaluate.Add(curve.GetEvaluate());
                        curves.Add(curve);
                    }
                }
            }
            return curves;
        }
        /// <summary>
        /// 获取当前文本的类型
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public TableType GetTableType(string text)
        {
            TableType tableType;
            // Tests run in order and the first match wins. Plain "L" is among the codes, so any
            // text with an uppercase L is a number, e.g. "KL1" or "L3".
            if (text.Contains("KL") || text.Contains("WKL") || text.Contains("KLZ")
                || text.Contains("L") || text.Contains("XL") || text.Contains("JZL")
                || text.Contains("LL") || text.Contains("AL") || text.Contains("BKL")
                || text.Contains("JZL") || text.Contains("JCL")
                || text.Contains("JQL") || text.Contains("CTL")
                || text.Contains("JLL") || text.Contains("DKL"))
            {
                tableType = TableType.BeamNum;
            }
            else if(text.Contains("GHJ") || text.Contains("GTL") || text.Contains("GL ") || text.Contains("GXL") || text.Contains("GKL") || text.Contains("FG ") || text.Contains("YG ") || text.Contains("ZC "))
            {
                //不支持的类型
                tableType = TableType.BeamNum;
            }
            else if(text.Contains("Q") && text.Contains("A") || text.Contains("Q") && text.Contains("B") || text.Contains("Q") && text.Contains("C") || text.Contains("Q") && text.Contains("D"))
            {
                tableType = TableType.BeamModel;
            }
            else if(text.Contains("x") || text.Contains("X") || text.Contains("*"))
            {
                tableType = TableType.BeamSize;
            }
            else
            {
                tableType = TableType.None;
            }
            return tableType;
        }
        /// <summary>
        /// 判断梁族有什么参数
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public BeamFamilyType GetFmailyParmetr(FamilySymbol symbol)
        {
            BeamFamilyType beamFamilyType = BeamFamilyType.None;
            // A count above zero only means the type has a parameter of that name.
            int h = symbol.GetParameters("h").Count();
            int b = symbol.GetParameters("b").Count();
            int tw = symbol.GetParameters("tw").Count();
            int tf = symbol.GetParameters("tf").Count();

            int tf1 = symbol.GetParameters("tf1").Count();
            int tf2 = symbol.GetParameters("tf2").Count();

            int h1 = symbol.GetParameters("h1").Count();
            int h2 = symbol.GetParameters("h2").Count();
            int b1 = symbol.GetParameters("b1").Count();
            int b2 = symbol.GetParameters("b2").Count();


            int d = symbol.GetParameters("d").Count();
            int t = symbol.GetParameters("t").Count();
            // A tube's thickness is one parameter t or the pair t1 and t2.
            int t1 = symbol.GetParameters("t1").Count();

            // Tests run from the most specific parameter set to the least. The H welded check
            // comes first because a family with h, b, tw and tf would also satisfy the rectangular
            // tests below. A family with h, b and t (or t1) is a tube; one with only h and b is
            // solid rectangular steel. A family matching none stays None, and CreateSymbol then
            // duplicates the type without setting any dimension.
            if (h != 0 && b != 0 && tw != 0 && tf != 0)
            {
                beamFamilyType = BeamFamilyType.HWeldedSteel;
            }
            else if (h1 != 0 && h2 != 0 && tw != 0 && b1 != 0 && b2 != 0 && tf1 != 0 && tf2 != 0)
            {
                beamFamilyType = BeamFamilyType.HDeformedSectionSteelBeam;
            }
            else if (h != 0 && b != 0 && (t != 0 || t1 != 0))
            {
                beamFamilyType = BeamFamilyType.RectangularSteelTube;
            }
            else if (h != 0 && b != 0)
            {
                beamFamilyType = BeamFamilyType.RectangularSteel;
            }
            else if (d != 0 && t != 0)
            {
                beamFamilyType = BeamFamilyType.RoundSteelPipe;
            }
            else if (d != 0)
            {
                beamFamilyType = BeamFamilyType.RoundSteel;
            }
            return beamFamilyType;
        }
        #endregion

        #region 枚举集
        /// <summary>
        /// Parameter sets recognized by GetFmailyParmetr; each one decides how CreateSymbol reads
        /// the size parts. Description holds a display label.
        /// </summary>
        public enum BeamFamilyType
        {
            [Description("null")]
            None,
            [Description("H焊接型钢")]
            HWeldedSteel,
            [Description("H形变截面钢梁")]
            HDeformedSectionSteelBeam,
            [Description("矩形钢管")]
            RectangularSteelTube,
            [Description("矩形钢")]
            RectangularSteel,
            [Description("圆钢")]
            RoundSteel,
            [Description("圆钢管")]
            RoundSteelPipe
        }
        /// <summary>
        /// Kind of cell text as chosen by GetTableType; None texts are ignored during conversion.
        /// </summary>
        public enum TableType
        {
            [Description("null")]
            None,
            [Description("BeamNum")]
            BeamNum,
            [Description("BeamSize")]
            BeamSize,
            [Description("BeamModel")]
            BeamModel
        }
        #endregion

    }
}
