/*
 * A Revit external command whose DoWork entry point returns success straight away, plus
 * plan-geometry helpers for fire-zone work: rotating vectors, testing whether a point lies inside
 * a curve loop, finding directions between lines that meet at a point, comparing two walls against
 * a line, and reading room and area outlines. The helpers use the Doc and UIDoc members inherited
 * from the base command. Curve ties several together: it picks the area holding a point through
 * Get_AreaCurve and IsInArc, then clips a circle to that area by placing a temporary room and
 * reading its outline with Get_RoomCurve. GetAllFireZoneByView can supply the area list Curve
 * takes.
 */
using System.Resources;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System;
using ObnoRex.Common.Bim.RevitTools;
using ObnoRex.Common.Bim.Revit;
using Autodesk.Revit.DB.Architecture;
using System.Linq;

namespace UniversalTools.FireHydrant.cmd
{
    /// <summary>
    /// Manual mode lets Curve open, commit and roll back its own transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class FireAuto : ObnoRex.Common.Bim.Revit.YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Returns at once; DoWork calls none of the helpers below.
            return Result.Succeeded;
        }

        /// <summary>
        /// Resolves a Reference to its element in Doc.
        /// </summary>
        private Autodesk.Revit.DB.Element cd(Reference x) => Doc.GetElement(x);
        private double coverageRadius = 82.02099737532808;
        private FireWallParameters wallParameters = new FireWallParameters();
        private List<Curve> RangeLine = new List<Curve>();


        #region 旋转
        public static XYZ RoteOration(XYZ ora, double angle, bool Clockwise = false)
        {
            if (Clockwise) {
                angle = -angle;
            }
            // Worked example: ora (1,0), angle π/2, Clockwise false gives dx = 1·0 + 0·1 = 0 and
            // dy = 0·0 − 1·1 = −1, so the vector turns to (0,−1).
            double dx = System.Math.Sin(angle) * ora.Y + System.Math.Cos(angle) * ora.X;
            double dy = System.Math.Cos(angle) * ora.Y - System.Math.Sin(angle) * ora.X;
            // Z is always set to 0, so any height in ora is dropped.
            return new XYZ(dx, dy, 0);
        }
        #endregion

        #region 射线判断
        public bool IsInArc(XYZ point, List<Curve> curves) {
            // Casts a long ray in +Y from the point. An odd count of crossings means the point is
            // inside; a curve crossed twice counts twice. A hit on a curve's end counts only when
            // the curve runs on from it to +X, so a vertex shared by two curves counts once where
            // the boundary crosses the ray and zero or two times where it only touches it.
            Line vLine = Line.CreateBound(point, point + new XYZ(0, 1, 0) * 999999);
            int num = 0;
            foreach (Curve item in curves) {
                IntersectionResultArray intersectionResults;
                vLine.Intersect(item, out intersectionResults);
                if (intersectionResults != null) {
                    foreach (IntersectionResult hit in intersectionResults) {
                        bool atStart = hit.XYZPoint.IsAlmostEqualTo(item.GetEndPoint(0));
                        // Evaluate with normalized 0.001 or 0.999 samples a point just inside the
                        // curve beside the end that was hit, and its X shows which way the curve
                        // leaves that vertex.
                        if ((!atStart && !hit.XYZPoint.IsAlmostEqualTo(item.GetEndPoint(1))) || item.Evaluate(atStart ? 0.001 : 0.999, true).X > point.X)
                            num++;
                    }
                }
            }
            // Odd parity means inside, even means outside, including zero hits when the curve list
            // is empty.
            if (num % 2 == 1)
                return true;
            return false;
        }
        #endregion

        #region 寻找共点
        /// <summary>
        /// 根据与选择线相交，寻找共点
        /// </summary>
        public List<XYZ> angleGrasp(List<Line> lines, Line line, XYZ heart)
        {
            List<XYZ> theXYZs = new List<XYZ>();

            // doubles maps each distinct angle to the first line that has it, while valueDouble
            // keeps every angle, repeats included.
            Dictionary<double, Line> doubles = new Dictionary<double, Line>();
            List<double> valueDouble = new List<double>();
            foreach (Line l in lines)
            {
                valueDouble.Add(JtLine.GetFlatAngle(line, l));

                bool lishi = true;
                foreach (double d in doubles.Keys)
                {
                    lishi = true;
                    // Angles are compared with exact equality, so two values that differ only by
                    // rounding become separate keys.
                    if (d == JtLine.GetFlatAngle(line, l))
                    {
                        lishi = false;
                        break;
                    }
                }

                if (lishi)
                {
                    doubles.Add(JtLine.GetFlatAngle(line, l), l);////这个地方如果写在if外边会因为运行有可能进入if（对字典加入重复键）。
                }
            }
            valueDouble = valueDouble.OrderBy(x => x).ToList();
            List<Line> lineList = new List<Line>();
            // A repeated angle looks up the same line more than once, and those adjacent copies
            // give a zero angle and are skipped in the loop below.
            foreach (var item in valueDouble) {
                Line arrangeLine = doubles[item];
                lineList.Add(arrangeLine);
            }

            // The last line pairs with the first, so the sorted lines form a closed fan around
            // heart and up to one point per line comes back; three distinct lines give three
            // points.
            for (int i = 0; i < lineList.Count; i++) {
                Line line1 = lineList[i];
                Line line2;
                if (i == lineList.Count - 1) {
                    line2 = lineList[0];
                }
                else {
                    line2 = lineList[i + 1];
                }
                if (JtLine.GetFlatAngle(line1, line2) != 0) {
                    // Averaging the two unit directions gives a vector lying between them. When
                    // the directions are opposite, the sum is zero and the point added is heart
                    // itself.
                    XYZ xyz1 = heart + (line1.Direction + line2.Direction) / 2;
                    theXYZs.Add(xyz1);
                }
            }
            return theXYZs;
            #endregion
        }

        #region 判别这个线是否与另一个线在另一个线的同一侧。
        /// <summary>
        /// 判别墙的方向，两面墙之间判断有无交叉
        /// </summary>
        public bool Overlapping(Line lineHeat, XYZ point, ElementId itselfWallid, ElementId adjacentWallid)
        {
            // Stays false when adjacentWallid is null or when the chord built below never meets
            // lineHeat.
            bool figure = false;
            List<XYZ> itselfDotList = new List<XYZ>();
            List<XYZ> adjacentDotList = new List<XYZ>();
            itselfDotList = (((Doc.GetElement(itselfWallid) as Wall).Location) as LocationCurve).Curve.Tessellate().ToList();
            if (adjacentWallid != null) {
                adjacentDotList = (((Doc.GetElement(adjacentWallid) as Wall).Location) as LocationCurve).Curve.Tessellate().ToList();
                XYZ itselfDot = new XYZ();
                XYZ adjacentDot = new XYZ();
                // Takes the first tessellated point of the wall that is not at point. For a
                // straight wall from point to P, this gives P.
                foreach (var itselfD in itselfDotList) {
                    if (point.IsAlmostEqualTo(itselfD)) {
                        continue;
                    }
                    else {
                        itselfDot = itselfD;
                        break;
                    }
                }
                foreach (var adjacentD in adjacentDotList) {
                    if (point.IsAlmostEqualTo(adjacentD)) {
                        continue;
                    }
                    else {
                        adjacentDot = adjacentD;
                        break;
                    }
                }
                // Chord joining a point on each wall away from the shared point.
                Line line = Line.CreateBound(itselfDot, adjacentDot);
                IntersectionResultArray intersetPoint;
                line.Intersect(lineHeat, out intersetPoint);
                if (intersetPoint != null) {
                    // Only the first hit is examined. A hit at either end of the chord means a
                    // wall point lies on lineHeat, which counts as no crossing.
                    var atItselfDot = (intersetPoint.get_Item(0)).XYZPoint.IsAlmostEqualTo(itselfDot);
                    var atAdjacentDot = (intersetPoint.get_Item(0)).XYZPoint.IsAlmostEqualTo(adjacentDot);

                    if (atItselfDot || atAdjacentDot) {
                        figure = false;
                    }
                    else {
                        figure = true;
                    }
                }
            }
            return figure;
        }
        #endregion

        #region 获取区域线集合
        /// <summary>
        /// 获取区域线集合 
        /// </summary>
        public static List<Curve> Get_RoomCurve(Autodesk.Revit.DB.Architecture.Room room)
        {
            List<Curve> curves = new List<Curve>();
            SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions();
            // Finish places the boundary at the finish faces of the bounding elements rather than
            // at wall centrelines.
            options.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
            IList<IList<BoundarySegment>> sblist = room.GetBoundarySegments(options);
            foreach (IList<BoundarySegment> sb in sblist) {
                foreach (BoundarySegment x in sb) {
                    curves.Add(x.GetCurve());
                }
                // The loop stops after the first boundary loop, so curves of any later loops are
                // never added.
                break;
            }
            return curves;
        }
        #endregion

        #region 获取区域线集合
        /// <summary>
        /// 获取区域线集合 
        /// </summary>
        public static List<Curve> Get_AreaCurve(Area area)
        {
            // Same as Get_RoomCurve but for an Area, again keeping only the first loop.
            List<Curve> curves = new List<Curve>();
            SpatialElementBoundaryOptions options = new SpatialElementBoundaryOptions();
            options.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;
            IList<IList<BoundarySegment>> sblist = area.GetBoundarySegments(options);
            foreach (IList<BoundarySegment> sb in sblist) {
                foreach (BoundarySegment x in sb) {
                    curves.Add(x.GetCurve());
                }
                break;
            }
            return curves;
        }
        #endregion

        #region 以共点为圆心的圆弧
        /// <summary>
        /// 以共点为圆心的圆弧
        /// </summary>
        /// <param name="point">共点</param>
        /// <param name="radius">圆弧半径</param>
        public List<Curve> Curve(XYZ point, double radius, List<Area> areas)
        {
            List<Curve> curves = new List<Curve>();
            foreach (var item in areas) {
                List<Curve> areaCurve = new List<Curve>();
                areaCurve = FireAuto.Get_AreaCurve(item);
                // The first area whose outline contains point is used, and the method returns
                // before any later area is tried.
                if (IsInArc(point, areaCurve)) {

                    using (TransactionGroup transactionGroup = new TransactionGroup(Doc)) {
                        transactionGroup.Start();
                        CurveArray arrayLine = new CurveArray();
                        foreach (var areaItem in areaCurve) {
                            // Null curves are skipped so Append only receives real geometry.
                            if (areaItem != null) {
                                arrayLine.Append(areaItem);
                            }
                        }
                        Arc northArc = null;
                        Arc southArc = null;
                        XYZ east = point + new XYZ(radius, 0, 0);
                        XYZ west = point + new XYZ(-radius, 0, 0);
                        XYZ north = point + new XYZ(0, radius, 0);
                        XYZ south = point + new XYZ(0, -radius, 0);
                        // Arc.Create takes two ends and a point on the arc. The halves through
                        // north and south together close a full circle of the given radius around
                        // point.
                        northArc = Arc.Create(east, west, north);
                        southArc = Arc.Create(east, west, south);
                        arrayLine.Append(northArc);
                        arrayLine.Append(southArc);
                        using (Transaction transaction = new Transaction(Doc, "获取公共区域")) {
                            transaction.Start();
                            // This needs an active view with a sketch plane and a level, since the
                            // lines go on that sketch plane and the room is placed on GenLevel at
                            // point.
                            Doc.Create.NewRoomBoundaryLines(Doc.ActiveView.SketchPlane, arrayLine, UIDoc.ActiveView);
                            UV centre = new UV(point.X, point.Y);
                            Autodesk.Revit.DB.Architecture.Room room = Doc.Create.NewRoom(Doc.ActiveView.GenLevel, centre);
                            // Commit comes before reading so the new room's boundary is worked out
                            // from both the area edges and the circle. Whichever is nearer bounds
                            // each side; with point 10 from an edge and radius 20, that side
                            // follows the edge.
                            transaction.Commit();
                            curves = FireAuto.Get_RoomCurve(room);
                        }
                        // Rolling back the group undoes the committed transaction too, so the
                        // lines and room leave the model while the outline read above is returned.
                        transactionGroup.RollBack();
                        return curves;
                    }
                }
            }
            // Empty when no area contains point.
            return curves;
        }
        #endregion

        #region 获取视图中所有防火区域
        /// <summary>
        /// 获取视图中所有防火区域
        /// </summary>
        public List<T> GetAllFireZoneByView<T>(View view) where T : Element
        {
            if (view != null) {

                // A view-scoped collector yields only elements visible in that view.
                FilteredElementCollector collector = new FilteredElementCollector(Doc, view.Id);

                AreaFilter areaFilter = new AreaFilter();

                // Area elements cannot be gathered with OfClass in the Revit API, so AreaFilter is
                // used for them; other types filter by class and then by names containing "防火".
                if (typeof(T) == typeof(Area)) {
                    var alist = collector.WherePasses(areaFilter).Where(x => x.Name.Contains("防火")).Cast<T>().ToList();
                    return alist;
                }
                else {
                    return collector.OfClass(typeof(T)).Where(x => x.Name.Contains("防火")).Cast<T>().ToList();
                }
            }

            // Returns null rather than an empty list when view is null.
            return null;
        }
        #endregion
    }
}
