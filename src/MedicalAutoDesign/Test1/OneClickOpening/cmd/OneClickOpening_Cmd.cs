/*
 * Places wall sleeves and rectangular openings in host-model walls where pipes, ducts and cable
 * trays from a picked linked model cross them. DoWork fills the sleeve-size table and requires a
 * link pick. CarriedOut then matches the plan view's level to a link level, collects straight
 * interior walls in the view and the link's MEP curves on that level, and records each crossing as
 * a PipeInfo on the wall's location line. Pipe crossings get a round sleeve instance sized from
 * casingStandard or from a dialog value, while duct and cable-tray crossings get a wall opening
 * with clearance. Helpers that load families or create types open their own transactions, so they
 * are called before any placement transaction starts.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.Structure;

using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

using ObnoRex.Common.Bim.Revit;

using Autodesk.Revit.DB.Electrical;
using MedicalAutoDesign.Test1.OneClickOpening.form;
using ObnoRex.Common.Bim.Form;
using MedicalAutoDesign.Test1.OneClickOpening.model;
using UniversalTools.BuildPath;

namespace MedicalAutoDesign.Test1.OneClickOpening.cmd
{
    /// <summary>
    /// Manual mode lets CarriedOut commit each loaded family, new type, sleeve and opening in a
    /// separate transaction instead of one wrapped around the whole command.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class OneClickOpening_Cmd : YjBaseCommand
    {

        public Dictionary<string, bool> typeAndValue = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a pipe's nominal diameter in millimetres to a sleeve diameter in millimetres. It is
        /// rebuilt on every DoWork run and looked up with an integer-truncated key.
        /// </summary>
        public Dictionary<double, double> casingStandard;
        public bool IsBuildingOrStructure = false;
        public bool IsUpdateOrOpen = false;

        /// <summary>
        /// Sleeve diameter in millimetres read back after the AddCasingStandard_WPF dialog closes;
        /// the dialog receives this command instance. CarriedOut resets it to 0 before each dialog,
        /// so a dialog that leaves it unset yields 0 and that pipe is skipped.
        /// </summary>
        public double wpfD_info = 0;

        /// <summary>
        /// Host document: walls, sleeves, openings and family types all live here, while MEP
        /// elements are read from the link document.
        /// </summary>
        private Document Doc;
        private Autodesk.Revit.UI.Selection.Selection sel;
        private UIApplication uiapp;
        private UIDocument uidoc;
        private Autodesk.Revit.ApplicationServices.Application app;

        /// <summary>
        /// Stores the Revit context in fields that the helpers use, builds the sleeve table and
        /// asks for one picked element. It returns Failed only for a non-link pick; CarriedOut's
        /// own early exits still end as Succeeded.
        /// </summary>
        public override Autodesk.Revit.UI.Result DoWork(Autodesk.Revit.UI.ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            Doc = commandData.Application.ActiveUIDocument.Document;
            sel = commandData.Application.ActiveUIDocument.Selection;

            uiapp = commandData.Application;
            uidoc = uiapp.ActiveUIDocument;
            app = uiapp.Application;

            // Each entry pairs a pipe size with its sleeve size, e.g. 100 → 125 gives a 100 mm
            // pipe a 125 mm sleeve. Keys must stay unique because Dictionary.Add throws on a
            // duplicate key.
            casingStandard = new Dictionary<double, double>();
            casingStandard.Add(15, 20);
            casingStandard.Add(20, 25);
            casingStandard.Add(25, 32);
            casingStandard.Add(32, 40);
            casingStandard.Add(40, 50);
            casingStandard.Add(50, 67.5);
            casingStandard.Add(65, 80);
            casingStandard.Add(70, 80);
            casingStandard.Add(80, 100);
            casingStandard.Add(100, 125);
            casingStandard.Add(125, 150);
            casingStandard.Add(150, 200);
            casingStandard.Add(200, 250);
            casingStandard.Add(250, 300);
            casingStandard.Add(300, 350);
            casingStandard.Add(350, 400);
            casingStandard.Add(400, 450);
            casingStandard.Add(450, 500);
            casingStandard.Add(500, 600);
            casingStandard.Add(600, 700);
            casingStandard.Add(700, 800);
            casingStandard.Add(800, 900);
            casingStandard.Add(900, 1000);

            //PickObject
            Reference reference = sel.PickObject(ObjectType.Element);
            // A wall or pipe picked in the host model casts to null here, which ends the command.
            RevitLinkInstance linkInstance = Doc.GetElement(reference) as RevitLinkInstance;
            if (linkInstance == null)
            {
                TaskDialog.Show("提示", "请选择链接模型！");
                return Autodesk.Revit.UI.Result.Failed;
            }

            //Test
            CarriedOut(linkInstance, casingStandard);

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        public void CreateDemension(List<FamilyInstance> fis)
        {
        }

        /// <summary>
        /// Runs three phases in order: the crossing search, sleeves for pipe crossings, then
        /// openings for duct and cable-tray crossings, reusing one progress window. It returns only
        /// the sleeve instances it created. The list is empty after a message when the view has no
        /// level or no link level has the same elevation.
        /// </summary>
        public List<FamilyInstance> CarriedOut(RevitLinkInstance rli, Dictionary<double, double> casingStandard)
        {
            //定义变量
            List<FamilyInstance> fis = new List<FamilyInstance>();
            Dictionary<Wall, List<Element>> wallDic = new Dictionary<Wall, List<Element>>();

            Document linkDoc = rli.GetLinkDocument();
            // Maps link coordinates to host coordinates; getIntersection applies it to every MEP
            // line before testing it against host wall faces.
            Transform localToWorld = rli.GetTransform();

            //Find Level
            var levels = new FilteredElementCollector(linkDoc).OfClass(typeof(Level)).Cast<Level>().ToList();
            // 3D and section views have no level to match the link's levels against.
            if (Doc.ActiveView.GenLevel == null)
            {
                TaskDialog.Show("提示", "请在平面视图中运行！");
                return fis;
            }
            // Elevations are compared in feet after rounding to five decimals, without applying
            // localToWorld. If several link levels match, the last one in collector order wins.
            double height = Doc.ActiveView.GenLevel.Elevation;
            Level level = null;

            levels.ForEach(x =>
            {
                if (Math.Round(x.Elevation, 5) == Math.Round(height, 5))
                {
                    level = x;
                }
            });
            if (level == null)
            {
                TaskDialog.Show("提示", "链接模型中没有与当前视图标高相同的标高！");
                return fis;
            }

            //Revit元素 (straight interior walls: an arc wall has no location line)
            List<Wall> walls = new FilteredElementCollector(Doc, Doc.ActiveView.Id)
                .OfCategory(BuiltInCategory.OST_Walls)
                .OfClass(typeof(Wall)).Cast<Wall>().
                Where(x => x.get_Parameter(BuiltInParameter.FUNCTION_PARAM).AsInteger() == 0 && getLineForElement(x) != null).ToList();

            //CIM元素
            List<Pipe> lstPipe = new FilteredElementCollector(linkDoc).OfCategory(BuiltInCategory.OST_PipeCurves).OfClass(typeof(Pipe)).Cast<Pipe>()
                .Where(x => x.ReferenceLevel.Id == level.Id).ToList();
            // Only ducts whose ReferenceLevel is the matched link level are collected; the pipe
            // and cable-tray lists use the same rule, so elements hosted on other levels are
            // ignored.
            List<Duct> lstDuct = new FilteredElementCollector(linkDoc).OfCategory(BuiltInCategory.OST_DuctCurves).OfClass(typeof(Duct)).Cast<Duct>()
                .Where(x => x.ReferenceLevel.Id == level.Id).ToList();
            List<CableTray> lstCableTray = new FilteredElementCollector(linkDoc).OfCategory(BuiltInCategory.OST_CableTray).OfClass(typeof(CableTray)).Cast<CableTray>()
                .Where(x => x.ReferenceLevel.Id == level.Id).ToList();

            //点集
            List<PipeInfo> pipes = new List<PipeInfo>();
            // Each PipeInfo keeps the crossing point, the MEP element and the host wall, with at
            // most one record per element per wall.
            List<PipeInfo> ducts = new List<PipeInfo>();
            List<PipeInfo> cableTrays = new List<PipeInfo>();

            //进度条
            ProgressBar pb = new ProgressBar();
            // Node1 names the current phase, Index_Sum holds its total and Index_Now its count;
            // Maximum is reset at the start of each phase.
            ParentWPFOwner.SetWinOwner(pb);
            pb.Show();
            pb.updateProgressBaDelegate = new ProgressBar.UpdateProgressBarDelegate(pb.progressBar.SetValue);
            pb.Node2.Content = "/";
            int index = 0;

            #region 区间右端点

            #region 1 管线皆收集完成,需要查询出所有与管线相关墙体 收集

            index = 0;
            pb.Node1.Content = "查找墙和构件碰撞关系";
            pb.Index_Sum.Content = walls.Count().ToString();

            pb.progressBar.Maximum = walls.Count();

            // Walls form the outer loop, so each wall's faces are computed once and tested against
            // every MEP element; the work grows with walls × elements × faces.
            foreach (Wall wall in walls)
            {
                //1.拿到区间段顶点
                var line = getLineForElement(wall);
                var start = line.GetEndPoint(0);
                var end = line.GetEndPoint(1);

                // getWallFaces returns faces on both sides of the wall. A crossing element hits
                // either one, so the first hit breaks the face loop to avoid a second record.
                List<Face> faces = getWallFaces(wall);

                //pipe
                foreach (var pipe in lstPipe)
                {
                    var pipeLine = getLineForElement(pipe);

                    // Vertical pipes run parallel to the wall faces, so they are skipped before
                    // any face test.
                    if (pipeLine.Direction.IsAlmostEqualTo(new XYZ(0, 0, 1)) || pipeLine.Direction.IsAlmostEqualTo(new XYZ(0, 0, -1)))
                    {
                        //垂直管道跳出
                        continue;
                    }

                    //拿到面与管线的交点
                    foreach (var face in faces)
                    {
                        // Null when the pipe's segment, moved into host coordinates, does not
                        // reach this face.
                        var intersection = getIntersection(pipe, face, localToWorld);
                        if (intersection != null)
                        {
                            //将交点 添加到区间直线Z值
                            var startFixed = new XYZ(start.X, start.Y, intersection.Z);
                            var endFixed = new XYZ(end.X, end.Y, intersection.Z);
                            // The wall's location line is lifted to the hit's height; projecting
                            // the face hit onto it moves the point from the wall surface to the
                            // location line at the same height and position along the wall.
                            var newLine = Line.CreateBound(startFixed, endFixed);

                            //交点投影 新区间
                            intersection = newLine.Project(intersection).XYZPoint;

                            //添加到管道CiM模型集合
                            PipeInfo info = new PipeInfo(intersection, pipe, wall);
                            pipes.Add(info);
                            break;
                        }
                    }
                }

                //duct
                foreach (var duct in lstDuct)
                {
                    var ductLine = getLineForElement(duct);

                    if (ductLine.Direction.IsAlmostEqualTo(new XYZ(0, 0, 1)) || ductLine.Direction.IsAlmostEqualTo(new XYZ(0, 0, -1)))
                    {
                        //垂直管道跳出
                        continue;
                    }

                    //拿到面与管线的交点
                    foreach (var face in faces)
                    {
                        var intersection = getIntersection(duct, face, localToWorld);
                        if (intersection != null)
                        {
                            //将交点 添加到区间直线Z值
                            var startFixed = new XYZ(start.X, start.Y, intersection.Z);
                            var endFixed = new XYZ(end.X, end.Y, intersection.Z);
                            var newLine = Line.CreateBound(startFixed, endFixed);

                            // Same projection as for pipes, so duct points also sit on the wall's
                            // location line.
                            intersection = newLine.Project(intersection).XYZPoint;

                            //添加到管道CiM模型集合
                            PipeInfo info = new PipeInfo(intersection, duct, wall);
                            ducts.Add(info);
                            break;
                        }
                    }
                }

                //cableTray
                foreach (var cableTray in lstCableTray)
                {
                    var cableTrayLine = getLineForElement(cableTray);
                    if (cableTrayLine.Direction.IsAlmostEqualTo(new XYZ(0, 0, 1)) || cableTrayLine.Direction.IsAlmostEqualTo(new XYZ(0, 0, -1)))
                    {
                        //垂直管道跳出
                        continue;
                    }
                    //拿到面与管线的交点
                    foreach (var face in faces)
                    {
                        // Cable trays follow the same face test, projection and break as pipes and
                        // ducts.
                        var intersection = getIntersection(cableTray, face, localToWorld);
                        if (intersection != null)
                        {
                            //将交点 添加到区间直线Z值
                            var startFixed = new XYZ(start.X, start.Y, intersection.Z);
                            var endFixed = new XYZ(end.X, end.Y, intersection.Z);
                            var newLine = Line.CreateBound(startFixed, endFixed);

                            intersection = newLine.Project(intersection).XYZPoint;

                            //添加到管道CiM模型集合
                            PipeInfo info = new PipeInfo(intersection, cableTray, wall);
                            cableTrays.Add(info);
                            break;
                        }
                    }
                }


                // In this phase the progress bar counts walls processed, not crossings found.
                index++; pb.Index_Now.Content = index.ToString(); pb.update(index);
            }

            #endregion

            #region 放置套管

            index = 0;

            pb.Node1.Content = "放置套管";
            pb.Index_Sum.Content = pipes.Count().ToString();
            pb.progressBar.Maximum = pipes.Count();

            foreach (var item in pipes)
            {
                var point = item.intersection;

                var pipe = item.element as Pipe;

                var casingFamilyName = "套管圆形";
                // The wall width becomes the sleeve's L parameter below, so the sleeve spans the
                // wall thickness.
                double l = item.wall.Width;

                // Revit stores lengths in feet, and 304.8 converts them to millimetres (rounded to
                // 0.001 mm, so 24.99999 mm still truncates to 25). For
                // example, 0.082021 ft × 304.8 = 25.0 mm, which becomes key 25 and sleeve size 32
                // mm, stored back as 32 / 304.8 ft.
                double diameter = Math.Round(pipe.Diameter * 304.8, 3);
                // This fallback is always overwritten by one of the two branches below.
                double d = pipe.Diameter;

                //匹配标准
                if (casingStandard.ContainsKey((int)diameter))
                {
                    // Example: a 50.8 mm pipe truncates to key 50, so it gets a 67.5 mm sleeve,
                    // stored as 67.5 / 304.8 ft.
                    d = casingStandard[(int)diameter] / 304.8;
                }
                else
                {
                    //提示框
                    AddCasingStandard_WPF dialog = new AddCasingStandard_WPF(this);

                    dialog.Node.Text = "您需要指定 管径为" + diameter + ",类型名称的管道指定 [套管] 直径,请您在下方输入:";
                    // The integer key is passed in Num.Tag. d becomes whatever wpfD_info holds
                    // once ShowDialog returns.
                    dialog.Num.Tag = (int)diameter;

                    wpfD_info = 0;
                    ParentWPFOwner.SetWinOwner(dialog);
                    dialog.ShowDialog();
                    d = wpfD_info / 304.8;
                }

                // Zero means no sleeve size was supplied, so the pipe gets neither a sleeve nor a
                // progress tick.
                if (d == 0)
                {
                    continue;
                }

                //族符号
                FamilySymbol fs_OpenCasing = null;
                // matchFamilySymbol may load the family and create a type in its own transactions,
                // so it must run before the placement transaction below is started.
                var isMatch = matchFamilySymbol(casingFamilyName, d, l, 0, 0, 0, out fs_OpenCasing);

                if (isMatch)
                {
                    //创建模型
                    using (Transaction transaction = new Transaction(Doc, "事务"))
                    {
                        transaction.Start();
                        //获取偏移值 放置
                        var t = fs_OpenCasing.GetParameters("管壁厚度").First().AsDouble();

                        // t is read from the matched symbol. The insertion point drops from the
                        // pipe centre by the sleeve radius plus t; for example, d = 125 mm and t =
                        // 5 mm lower it by 67.5 mm.
                        point = point - (new XYZ(0, 0, d / 2 + t));
                        // The instance is hosted on the wall and the view's level as
                        // non-structural.
                        var newFamilyInstance = Doc.Create.NewFamilyInstance(point, fs_OpenCasing, item.wall, Doc.ActiveView.GenLevel, StructuralType.NonStructural);

                        //传入长度
                        newFamilyInstance.GetParameters("L").First().Set(l);

                        fis.Add(newFamilyInstance);

                        // Only placed sleeves are counted, so Index_Now can finish below
                        // Index_Sum.
                        index++; pb.Index_Now.Content = index.ToString(); pb.update(index);
                        transaction.Commit();
                    }
                }
            }

            #endregion

            #endregion

            #region KD

            // Ducts and cable trays share the opening pass, so they are merged into one list here.
            ducts.AddRange(cableTrays);
            index = 0;
            //2.套管开洞 1.通知界面开始 2. 判断 方形/圆形 3. 拿点传参

            pb.Node1.Content = "开洞";
            pb.Index_Sum.Content = ducts.Count().ToString();
            pb.progressBar.Maximum = ducts.Count();

            foreach (var item in ducts)
            {
                double l = item.wall.Width;

                double width = -1;
                double highet = -1;

                // A duct lacking the named diameter parameter is read as rectangular from its
                // width and height parameters; otherwise its diameter fills both. All sizes are in
                // feet.
                if (item.element is Duct)
                {
                    var duct = item.element as Duct;
                    bool isYJ = false;
                    if (duct.GetParameters("直径").Count == 0)
                    {
                        isYJ = true;
                    }

                    if (isYJ)
                    {
                        width = duct.get_Parameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM).AsDouble();
                        highet = duct.get_Parameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM).AsDouble();
                    }
                    else
                    {
                        width = duct.Diameter;
                        highet = duct.Diameter;
                    }
                }
                else if (item.element is CableTray)
                {
                    var cableTray = item.element as CableTray;

                    width = cableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM).AsDouble();
                    highet = cableTray.get_Parameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM).AsDouble();
                }

                //定位墙路径, 拿到 单位方向向量
                var line = (item.wall.Location as LocationCurve).Curve as Line;
                var normalize = line.Direction;

                var intersection = item.intersection;

                var offset_up = 100;
                var offset_down = 100;

                var offset_left = 100;
                var offset_right = 100;

                // top and bottom are opposite corners of a rectangle in the wall plane with 100 mm
                // clearance on every side. For example, a 400×200 mm duct gives half-extents of
                // 300 mm along the wall and 200 mm vertically, so the opening is 600×400 mm.
                var top = intersection + (new XYZ(0, 0, 1)) * (highet / 2 + offset_up / 304.8) - (normalize.Normalize() * (width / 2 + offset_left / 304.8));
                var bottom = intersection + (new XYZ(0, 0, -1)) * (highet / 2 + offset_down / 304.8) + normalize.Normalize() * (width / 2 + offset_right / 304.8);

                using (Transaction transaction = new Transaction(Doc, "事务"))
                {
                    transaction.Start();

                    // Each record gets one rectangular opening built from the two corners, in its
                    // own transaction.
                    Doc.Create.NewOpening(item.wall, top, bottom);

                    index++; pb.Index_Now.Content = index.ToString(); pb.update(index);
                    transaction.Commit();
                }
            }

            #endregion

            // The returned list holds sleeves only; openings are not included.
            pb.Close();
            return fis;
        }

        //找共平面面与线的交点
        public XYZ FindFaceCurve(Face face, Curve curve)
        {
            // Returns the first intersection point, or null when the face and curve are Disjoint
            // or the result array is empty.
            IntersectionResultArray resultArray = new IntersectionResultArray();
            SetComparisonResult result = face.Intersect(curve, out resultArray);

            XYZ point = null;
            if (result != SetComparisonResult.Disjoint) { if (!resultArray.IsEmpty) { point = resultArray[0].XYZPoint; } }
            return point;
        }
        //找风管线
        public Curve FindDuctCurve(Duct duct)
        {
            // Builds a line through the first two connector origins in iterator order and makes it
            // unbound, so hits beyond the duct's ends count too. The duct needs at least two
            // connectors.
            IList<XYZ> xYZs = new List<XYZ>();
            ConnectorSetIterator iterator = duct.ConnectorManager.Connectors.ForwardIterator();
            while (iterator.MoveNext())
            {
                Connector connector = iterator.Current as Connector;
                xYZs.Add(connector.Origin);
            }
            Curve curve = Line.CreateBound(xYZs.ElementAt(0), xYZs.ElementAt(1));
            curve.MakeUnbound();
            return curve;
        }
        //找墙面
        public Face FindWallFace(Wall wall)
        {
            // Keeps the last planar face whose normal is within 0.01 rad of Orientation, so only
            // the face on the Orientation side. The geometry is read at Fine detail, and the
            // result is null if no face qualifies.
            Face face = null;
            Options options = new Options();
            options.ComputeReferences = true;
            options.DetailLevel = ViewDetailLevel.Fine;
            GeometryElement geomElement = wall.get_Geometry(options);
            foreach (GeometryObject geomObj in geomElement)
            {
                Solid geomSolid = geomObj as Solid;
                if (geomSolid != null && geomSolid.Faces.Size > 0)
                {
                    foreach (Face f in geomSolid.Faces)
                    {
                        PlanarFace pf = f as PlanarFace;
                        if (pf != null)
                        {
                            if (pf.FaceNormal.AngleTo(wall.Orientation) < 0.01)
                            {
                                face = f;
                            }
                        }
                    }
                }
            }
            return face;
        }
        //匹配族类型
        public bool matchFamilySymbol(string name, double d, double l, double w, double h, double t, out FamilySymbol fs)
        {
            // Only names containing the checked literal take the type path; any other name returns
            // false with fs null. Types are matched by name alone, and the D value read into wd
            // does not affect the match.
            var families = getFamilies(name);

            if (name.Contains("圆形"))
            {
                //匹配指定直径族类型
                foreach (var item in families)
                {
                    var wd = item.GetParameters("D").First().AsDouble();
                    // The type name is the family name plus " - " plus d in millimetres, e.g. name
                    // + " - 125mm" when d * 304.8 prints as 125.
                    if (item.Name == name + " - " + (d * 304.8).ToString() + "mm")
                    {
                        fs = item;
                        return true;
                    }
                }

                //修改类型
                using (Transaction transaction = new Transaction(Doc, "事务"))
                {
                    transaction.Start();

                    // When no name matches, the first symbol is duplicated under the new name and
                    // its D is set to d in feet. The symbol is activated because Revit will not
                    // place an instance of an inactive symbol.
                    var type = families.First().Duplicate(name + " - " + (d * 304.8).ToString() + "mm") as FamilySymbol;
                    type.GetParameters("D").First().Set(d);

                    fs = type;

                    //激活类型
                    if (!fs.IsActive)
                    {
                        fs.Activate();
                    }
                    transaction.Commit();
                }

                return true;
            }
            else
            {
                fs = null;
                return false;
            }
        }

        //找到文档对应族
        public List<FamilySymbol> getFamilies(string name)
        {
            //1.拿到族
            var families = new FilteredElementCollector(Doc).OfClass(typeof(Family)).Cast<Family>().Where(x => x.Name.Contains(name)).ToList();
            Family f;
            // Any family whose name contains name is accepted and the first one wins. With no
            // match, the .rfa under the program path is loaded in its own transaction.
            if (families == null || families.Count == 0)
            {
                //加载族
                using (Transaction transaction = new Transaction(Doc, "加载族"))
                {
                    transaction.Start();
                    Doc.LoadFamily(BPath.ProgramPath + @"\Test1\OneClickOpening\Familys\DF_套管圆形.rfa", out f);
                    transaction.Commit();
                }
            }
            else
            {
                f = families.First();
            }

            //2.拿到族类型列表
            var symbols = f.GetFamilySymbolIds().Select(x => Doc.GetElement(x) as FamilySymbol).ToList();
            // Every type of the chosen family, resolved from its ids in the host document.
            return symbols;
        }

        //拿到交点
        public XYZ getIntersection(Element ele, Face wallFace, Transform transform)
        {
            // A bound segment is used, so only elements that actually cross the face produce a
            // point; only the first result is returned.
            var line = getLineForElement(ele);

            var startPoint = line.GetEndPoint(0);
            var endpoint = line.GetEndPoint(1);

            // Both ends are moved into host coordinates because wallFace is host geometry.
            startPoint = transform.OfPoint(startPoint);
            endpoint = transform.OfPoint(endpoint);

            line = Line.CreateBound(startPoint, endpoint);

            IntersectionResultArray resultArray;
            wallFace.Intersect(line, out resultArray);

            if (resultArray != null && resultArray.Size > 0)
            {
                return resultArray[0].XYZPoint;
            }
            return null;
        }

        public bool openRectangle(Wall wall, XYZ pt1, XYZ pt2)
        {
            return false;
        }

        //find wall/ele line
        public Line getLineForElement(Element ele)
        {
            // Null when the location is not a curve or the curve is not a straight Line;
            // CarriedOut relies on this to drop arc walls.
            var line = (ele.Location as Autodesk.Revit.DB.LocationCurve).Curve as Line;
            return line;
        }

        //给线设置Z值
        public Line lineZSame(Line line, double z)
        {
            // Keeps each end's X and Y and sets both to z, the same flattening CarriedOut performs
            // inline.
            var start = line.GetEndPoint(0);
            var end = line.GetEndPoint(1);

            start = new XYZ(start.X, start.Y, z);
            end = new XYZ(end.X, end.Y, z);

            var horizontalLine = Line.CreateBound(start, end);
            return horizontalLine;
        }

        //拿到Faces
        public List<Face> getWallFaces(Wall wall)
        {
            // Reads the wall's geometry at Medium detail and keeps planar faces whose normal
            // matches Orientation under IsVectorsEqual's default mode. That mode treats opposite
            // vectors as equal, so both side faces are kept, while end, top and bottom faces are
            // not. The list is empty when no Solid is found.
            Options geomOptions = app.Create.NewGeometryOptions();
            geomOptions.DetailLevel = ViewDetailLevel.Medium;
            geomOptions.ComputeReferences = true;

            GeometryElement geomElement = wall.get_Geometry(geomOptions);
            var direction = wall.Orientation;
            List<Face> faces = new List<Face>();

            //面 面法线 得到前后两个面集合
            foreach (GeometryObject geomObj in geomElement)
            {
                Solid geomSolid = geomObj as Solid;
                if (null != geomSolid)
                {
                    foreach (Face face in geomSolid.Faces)
                    {
                        var plan_face = face as PlanarFace;
                        if (null != plan_face && direction != null)
                        {
                            //近似相等
                            if (IsVectorsEqual(plan_face.FaceNormal, direction))
                            {
                                faces.Add(face);
                            }
                        }
                    }
                }
            }
            return faces;
        }

        //2向量数乘夹角 近似相等
        public bool IsVectorsEqual(XYZ dir1, XYZ dir2, bool onlyDirection = false)
        {
            // Vectors match within a distance of 0.01. With onlyDirection true, sense matters. In
            // the default mode, sign is ignored: (1,0,0) matches (-1,0,0), and (0.6,0.8,0) matches
            // (-0.6,-0.8,0) because both lie in same-sign quadrants and their absolute components
            // agree. Vectors that are neither near ±X or ±Y nor strictly inside an XY quadrant,
            // such as +Z, return false.
            bool result = false;
            if (onlyDirection)
            {
                //如果X,Y方向 判断X,Y方向是否相等

                if (dir1.DistanceTo(XYZ.BasisX) < 0.01)
                {
                    if (dir2.DistanceTo(XYZ.BasisX) < 0.01)
                    {
                        result = true;
                        return result;
                    }
                }
                else if (dir1.DistanceTo(XYZ.BasisX.Negate()) < 0.01)
                {
                    if (dir2.DistanceTo(XYZ.BasisX.Negate()) < 0.01)
                    {
                        result = true;
                        return result;
                    }
                }
                else if (dir1.DistanceTo(XYZ.BasisY) < 0.01)
                {
                    if (dir2.DistanceTo(XYZ.BasisY) < 0.01)
                    {
                        result = true;
                        return result;
                    }
                }
                else if (dir1.DistanceTo(XYZ.BasisY.Negate()) < 0.01)
                {
                    if (dir2.DistanceTo(XYZ.BasisY.Negate()) < 0.01)
                    {
                        result = true;
                        return result;
                    }
                }
                else
                {
                    if ((dir1.X > 0 && dir1.Y > 0) || (dir1.X < 0 && dir1.Y < 0))
                    {
                        //如果是两方向 判断两方向是否相等
                        if ((dir2.X > 0 && dir2.Y > 0) || (dir2.X < 0 && dir2.Y < 0))
                        {
                            if (dir1.DistanceTo(dir2) < 0.01)
                            {
                                result = true;
                                return result;
                            }
                        }
                    }
                    else if ((dir1.X > 0 && dir1.Y < 0) || (dir1.X < 0 && dir1.Y > 0))
                    {
                        //如果是两方向 判断两方向是否相等
                        if ((dir2.X > 0 && dir2.Y < 0) || (dir2.X < 0 && dir2.Y > 0))
                        {
                            if (dir1.DistanceTo(dir2) < 0.01)
                            {
                                result = true;
                                return result;
                            }
                        }
                    }
                }
            }
            else
            {
                // X,Y方向
                if (dir1.DistanceTo(XYZ.BasisX) < 0.01 || dir1.DistanceTo(XYZ.BasisX.Negate()) < 0.01)
                {
                    if (dir2.DistanceTo(XYZ.BasisX) < 0.01 || dir2.DistanceTo(XYZ.BasisX.Negate()) < 0.01)
                    {
                        result = true;
                        return result;
                    }
                }
                else if (dir1.DistanceTo(XYZ.BasisY) < 0.01 || dir1.DistanceTo(XYZ.BasisY.Negate()) < 0.01)
                {
                    if (dir2.DistanceTo(XYZ.BasisY) < 0.01 || dir2.DistanceTo(XYZ.BasisY.Negate()) < 0.01)
                    {
                        result = true;
                        return result;
                    }
                }
                else
                {
                    // 两方向
                    if ((dir1.X > 0 && dir1.Y > 0) || (dir1.X < 0 && dir1.Y < 0))
                    {
                        if ((dir2.X > 0 && dir2.Y > 0) || (dir2.X < 0 && dir2.Y < 0))
                        {
                            XYZ dir11 = new XYZ(Math.Abs(dir1.X), Math.Abs(dir1.Y), Math.Abs(dir1.Z));
                            XYZ dir22 = new XYZ(Math.Abs(dir2.X), Math.Abs(dir2.Y), Math.Abs(dir2.Z));
                            if (dir11.DistanceTo(dir22) < 0.01)
                            {
                                result = true;
                                return result;
                            }
                        }
                    }
                    else if ((dir1.X > 0 && dir1.Y < 0) || (dir1.X < 0 && dir1.Y > 0))
                    {
                        if ((dir2.X > 0 && dir2.Y < 0) || (dir2.X < 0 && dir2.Y > 0))
                        {
                            XYZ dir11 = new XYZ(Math.Abs(dir1.X), Math.Abs(dir1.Y), Math.Abs(dir1.Z));
                            XYZ dir22 = new XYZ(Math.Abs(dir2.X), Math.Abs(dir2.Y), Math.Abs(dir2.Z));
                            if (dir11.DistanceTo(dir22) < 0.01)
                            {
                                result = true;
                                return result;
                            }
                        }
                    }
                }
            }
            return result;
        }
    }
}
