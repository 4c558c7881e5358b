/*
 * Revit external command whose DoWork opens a Word document from the user's desktop through COM
 * interop and shows its first paragraph in a task dialog. The class also holds geometry helpers.
 * SplitLine cuts a line at given points by sorting them with SortByOrderByThenBy and skipping
 * near-duplicates found by IsEqual. IsInLine tests whether a point lies on a line or arc, using
 * GetProject, GetEvaluate and both IsEqual overloads. A nested selection filter admits only detail
 * curves.
 */
namespace UniversalTools
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using ObnoRex.Common.Bim.Revit;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    [Transaction(TransactionMode.Manual)]
    public class SplitFloor : YjBaseCommand
    {
        
        /// <summary>
        /// Opens the document of a fixed name on the current user's desktop in Word and shows the
        /// trimmed text of its first paragraph in a task dialog. Word paragraph indices start at 1.
        /// </summary>
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Word is started through COM interop, and setting Visible shows its window while the
            // document is opened.
            Microsoft.Office.Interop.Word.Application app = new Microsoft.Office.Interop.Word.Application();

            // Type.Missing is passed for each optional by-ref argument of Documents.Open so Word
            // applies its defaults; the interop signature requires ref object, which is why the
            // path is also typed as object.
            object missing = Type.Missing;

            app.Visible = true;


            Microsoft.Office.Interop.Word.Documents docs = app.Documents;
            // The file is looked up by a fixed name in the current user's desktop folder.
            object filepath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "00 《方案设计规范应用管理办法（景观篇）》-加域版.docx");

            Microsoft.Office.Interop.Word.Document doc = docs.Open(ref filepath, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing
                , ref missing, ref missing, ref missing, ref missing, ref missing, ref missing, ref missing);

            StringBuilder sb = new StringBuilder();

            // Range.Text of a Word paragraph includes its trailing paragraph mark, which Trim
            // removes before a newline is appended.
            sb.Append(doc.Paragraphs[1].Range.Text.Trim() + "\n");

            TaskDialog.Show("大风提示", sb.ToString());

            return Result.Succeeded;
        }

        ///  <summary>
        ///  将一条暂无墙线分割成多条墙线
        ///  </summary>
        ///  <param name="line">原线</param>
        ///  <param name="insters">被分割点</param>
        ///  <returns>分割后的多条线</returns>
        public static List<Line> SplitLine(Autodesk.Revit.DB.Line line, List<XYZ> insters)
        {
            var p1 = line.GetEndPoint(0);//墙线的起始点
            var p2 = line.GetEndPoint(1);//墙线的结束点

            // The end points are appended to the caller's own list, so the list passed in grows by
            // two. The sort then places them at the ends of the sequence.
            insters.Add(p1);//将原线起点添加到插入点集合
            //将原线终点添加到插入点集合
            insters.Add(p2);

            // Sorting by the coordinate along which the points spread most orders collinear points
            // along the line, so on a vertical line Y decides whatever rounding noise X carries.
            // Example: for line (0,0)-(10,0) with split point (4,0), the sorted points are 0, 4, 10
            // and the result is 0-4 and 4-10.
            insters = SortByOrderByThenBy(insters);//对绘制可分割线的关键点进行排序

            List<Line> Alllines = new List<Line>();
            for (int i = 0; i < insters.Count; i++)
            {
                // The last sorted point has no successor, so the loop stops one short and n points
                // yield at most n-1 segments.
                if (i.Equals(insters.Count - 1))
                {
                    //可在线之外
                    break;
                }
                //片线
                var pp1 = insters[i];
                var pp2 = insters[i + 1];

                // Pairs within 0.001 are skipped so that no zero-length segment reaches
                // CreateBound. Such pairs come from a split point on an end point or a repeated
                // split point.
                if (IsEqual(pp1, pp2))
                {
                    continue;
                }

                Autodesk.Revit.DB.Line line_ = Autodesk.Revit.DB.Line.CreateBound(pp1, pp2);
                Alllines.Add(line_);
            }
            return Alllines;//返回新墙线
        }

        /// <summary>
        /// 根据x,y进行排序
        /// </summary>
        public static List<XYZ> SortByOrderByThenBy(List<XYZ> points)
        {
            // The axis with the larger spread decides the order, and a tie picks X. Example: for
            // points (0,0), (0.0001,5) and (0,10), the X spread is 0.0001 and the Y spread is 10,
            // so they are sorted by Y. Max and Min throw on an empty list, but SplitLine always
            // adds two points first.
            bool byX = points.Max(p => p.X) - points.Min(p => p.X) >= points.Max(p => p.Y) - points.Min(p => p.Y);
            // ThenBy orders points that share the main coordinate by the other axis.
            List<XYZ> pnts = byX ? points.OrderBy(x => x.X).ThenBy(y => y.Y).ToList() : points.OrderBy(y => y.Y).ThenBy(x => x.X).ToList();
            return pnts;
        }

        /// <summary>
        /// 二次过滤是否处于线条内：排除有交点在线之外的情况
        /// </summary>
        public bool IsInLine(XYZ point, Curve curve, bool IsEndPoint = false)
        {
            // A curve that is neither a Line nor an Arc leaves flag false.
            var flag = false;
            //处理直线
            if (curve is Line)
            {
                Line line = curve as Line;
                // With IsEndPoint set, a point on either end counts as on the line. Without it,
                // such a point is rejected before any projection.
                if (IsEndPoint)
                {
                    //在端点
                    if (IsEqual(point, line.GetEndPoint(0)) || IsEqual(point, line.GetEndPoint(1)))
                    {
                        return true;
                    }
                }
                else
                {
                    //端点不能被点击
                    if (IsEqual(point, line.GetEndPoint(0)) || IsEqual(point, line.GetEndPoint(1)))
                    {
                        return false;
                    }
                }
                // GetProject works in plan and keeps the line's start Z. A point at another
                // elevation therefore differs from its foot in the IsEqual check and is rejected.
                var p1 = GetProject(point, line);//垂足点
                //把垂足点与原始相比
                if (IsEqual(p1, point))
                {
                    // The foot lies within the segment when it is no farther from the midpoint
                    // than half the length, both rounded to 5 places. Example: for line
                    // (0,0)-(10,0), point (4,0) gives 1 ≤ 5 and passes, while (12,0) gives 7 > 5
                    // and fails.
                    var dis1 = Math.Round(p1.DistanceTo(GetEvaluate(line)), 5);
                    var dis2 = Math.Round(line.Length / 2, 5);
                    if (dis1 > dis2)//垂足点不在直线范围内
                    {
                        flag = false;
                    }
                    else
                    {
                        flag = true;
                    }
                }
                else
                {
                    flag = false;
                }
            }
            if (curve is Arc)
            {
                Arc arc = curve as Arc;
                var center = arc.Center;
                // The radius and the centre distance are both rounded to 5 places and must then
                // match exactly.
                var r = Math.Round(arc.Radius, 5);
                if (arc.IsBound)
                {
                    var p_start = arc.GetEndPoint(0);
                    var p_end = arc.GetEndPoint(1);
                    if (Math.Round(point.DistanceTo(center), 5).Equals(r))
                    {
                        // The arc's own end points are accepted whatever IsEndPoint says.
                        if (IsEqual(point, p_start) || IsEqual(point, p_end))
                        {
                            flag = true;
                        }
                        else
                        {
                            // An arc through both ends and the point matches the original only if
                            // the point lies on the original span. A point on the rest of the
                            // circle yields an arc on the other side, which has no shared interior
                            // point.
                            Arc by3 = Arc.Create(p_start, p_end, point);
                            if (IsEqual(arc, by3, 0.01))
                            {
                                flag = true;
                            }
                            else
                            {
                                flag = false;
                            }
                        }
                    }
                    else
                    {
                        flag = false;
                    }
                }
                else
                {
                    // An unbound arc is a full circle, and here both values are rounded to whole
                    // units. Example: a radius of 5.4 and a distance of 4.6 both round to 5 and
                    // return true.
                    if (Math.Round(point.DistanceTo(center)).Equals(Math.Round(r)))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return flag;
        }

        /// <summary>
        /// Projects p onto the infinite line through the segment's end points in the XY plane, and
        /// the result takes the start point's Z. Example: line (0,0)-(10,0) and p (3,4) give a=10
        /// and b=0, so x=(100·3)/100=3 and y=0, and the result is (3,0).
        /// </summary>
        public static XYZ GetProject(XYZ p, Line line)
        {
            var p1 = line.GetEndPoint(0);//起始点
            var p2 = line.GetEndPoint(1);//终止点
            var a = p2.X - p1.X;
            var b = p2.Y - p1.Y;
            var c = p1.Y;
            var d = p1.X;
            var e = p2.Y;
            var f = p2.X;
            var py = p.Y;
            var px = p.X;

            var a2 = Math.Pow(a, 2);
            var b2 = Math.Pow(b, 2);
            var a2_b2 = a2 + b2;
            // The sum is zero only when both end points share X and Y, that is a vertical line or
            // a single point in plan. In that case p is returned unchanged.
            if (a2_b2 == 0)
            {
                return p;
            }

            var df = d * e;
            var cf = c * f;
            var ab = a * b;

            // These are the foot-of-perpendicular coordinates expanded from the end-point terms c,
            // d, e and f, with everything divided by the squared plan length.
            var y1_ = (b2 * py + ab * px - a * df + a * cf) / a2_b2;
            var x1_ = (a2 * px + ab * py - b * cf + b * df) / a2_b2;
            XYZ point = new XYZ(x1_, y1_, p1.Z);
            return point;
        }

        /// <summary>
        /// 分割线取中点
        /// </summary>
        public static XYZ GetEvaluate(Curve curve)
        {
            // With normalized parameter 0.5 on a Line, Evaluate gives the geometric midpoint that
            // IsInLine measures from.
            var p = curve.Evaluate(0.5, true);//获得分割线的中点
            return p;
        }

        /// <summary>
        /// 比较点是否相等
        /// </summary>
        public static bool IsEqual(XYZ point1, XYZ point2, double precision = 0.001)
        {
            bool flag;
            // The distance is 3D and the bound is inclusive. Revit's internal length unit is feet,
            // so the default is 0.001 ft.
            if (point1.DistanceTo(point2) <= precision)
            {
                flag = true;
            }
            else
            {
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// 两线是否相等
        /// </summary>
        public static bool IsEqual(Curve curve1, Curve curve2, double tolerance = 0.01)
        {
            var flag = false;
            //处理直线
            if (curve1 is Line line1 && curve2 is Line line2)
            {
                var p1 = line1.GetEndPoint(0);
                var p2 = line1.GetEndPoint(1);
                var p3 = line2.GetEndPoint(0);
                var p4 = line2.GetEndPoint(1);

                //同向或反向的线
                if ((IsEqual(p1, p3, tolerance) && IsEqual(p2, p4, tolerance)) || (IsEqual(p1, p4, tolerance) && IsEqual(p3, p2, tolerance)))
                {
                    flag = true;
                }
            }

            //处理圆弧
            if (curve1 is Arc arc1 && curve2 is Arc arc2)
            {
                var center1 = arc1.Center;//弧圆心
                var center2 = arc2.Center;
                // For arcs the tolerance argument is not used: centres must lie within a fixed
                // 0.001, and radii must agree to 5 places.
                if (!IsEqual(center1, center2, 0.001))//圆心不一样
                {
                    flag = false;
                    return flag;
                }
                var r1 = Math.Round(arc1.Radius, 5);//弧半径
                var r2 = Math.Round(arc2.Radius, 5);
                if (!r1.Equals(r2))//半径不一样
                {
                    flag = false;
                    return flag;
                }
                var p = arc1.Tessellate().ToList();
                var p_ = arc2.Tessellate().ToList();
                // End points are dropped from both tessellations so that arcs touching only at an
                // end do not match. A single shared interior point is then enough, and First
                // requires arc1 to tessellate into at least three points.
                p.RemoveAt(0);
                p.RemoveAt(p.Count - 1);
                p_.RemoveAt(0);
                p_.RemoveAt(p_.Count - 1);
                var point = p.First();
                for (int i = 0; i < p_.Count; i++)
                {
                    if (IsEqual(p_[i], point))
                    {
                        flag = true;
                        return flag;
                    }
                }
            }
            return flag;
        }
        private Element GetElement(Reference reference)
        {
            // Resolves the picked reference against Doc, the document provided by the base
            // command.
            return Doc.GetElement(reference);
        }

        /// <summary>
        /// Only DetailCurve elements pass AllowElement. Because AllowReference returns false, every
        /// reference-level pick such as an edge or face is refused.
        /// </summary>
        public class DetailCurveSelectionFilter : ISelectionFilter
        {
            public bool AllowElement(Element elem)
            {
                if (elem is DetailCurve)
                    return true;
                else
                    return false;
            }

            public bool AllowReference(Reference reference, XYZ position)
            {
                return false;
            }
        }
    }
}
