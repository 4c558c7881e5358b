namespace ObnoRex.Common.Bim.RevitTools
{
    using System;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;

    public static class JtXYZ
    {
        /// <summary>True when the points lie within the tolerance (feet) of each other.</summary>
        public static bool IsEqual(this XYZ point1, XYZ point2, double tolerance) => point1.DistanceTo(point2) <= tolerance;

        /// <summary>True when the point is one of the line's end points (within 0.01 ft).</summary>
        public static bool IsLineEndPoint(XYZ point, Line line) =>
            IsEqual(point, line.GetEndPoint(0), 0.01) || IsEqual(point, line.GetEndPoint(1), 0.01);

        /// <summary>The point raised by the height (feet).</summary>
        public static XYZ UniteZ(XYZ point, double height) => new XYZ(point.X, point.Y, point.Z + height);

        /// <summary>The vector that moves the point onto the target.</summary>
        public static XYZ GetMoveVector(this XYZ point, XYZ target) => target - point;

        /// <summary>The middle of the box in plan, at the elevation z.</summary>
        public static XYZ GetCenterPoint(this BoundingBoxXYZ box, double z) =>
            new XYZ((box.Min.X + box.Max.X) / 2, (box.Min.Y + box.Max.Y) / 2, z);
    }

    public static class JtCurve
    {
        /// <summary>The curve's middle point.</summary>
        public static XYZ GetEvaluate(this Curve curve) => curve.Evaluate(0.5, true);

        /// <summary>True when the curves have the same end points (either way round) and middle point.</summary>
        public static bool IsEqual(Curve curve1, Curve curve2, double tolerance)
        {
            XYZ a0 = curve1.GetEndPoint(0), a1 = curve1.GetEndPoint(1);
            XYZ b0 = curve2.GetEndPoint(0), b1 = curve2.GetEndPoint(1);
            bool ends = (a0.IsEqual(b0, tolerance) && a1.IsEqual(b1, tolerance)) || (a0.IsEqual(b1, tolerance) && a1.IsEqual(b0, tolerance));
            return ends && curve1.GetEvaluate().IsEqual(curve2.GetEvaluate(), tolerance);
        }

        /// <summary>The curve as a line (a curve that is no line gives its chord).</summary>
        public static Line GetLine(Curve curve) => curve as Line ?? Line.CreateBound(curve.GetEndPoint(0), curve.GetEndPoint(1));

        public static Arc GetArc(Curve curve) => (Arc)curve;

        /// <summary>
        /// Orders the curves end to end from the first one: each next curve is the one with an end
        /// nearest the chain's end, turned round when needed, so a drawn outline becomes a loop.
        /// </summary>
        public static void LineGroupSorting(this List<Curve> curves)
        {
            if (curves.Count < 2)
                return;
            var rest = new List<Curve>(curves);
            var sorted = new List<Curve> { rest[0] };
            rest.RemoveAt(0);
            while (rest.Count > 0)
            {
                XYZ end = sorted[sorted.Count - 1].GetEndPoint(1);
                int best = 0;
                bool reverse = false;
                double nearest = double.MaxValue;
                for (int i = 0; i < rest.Count; i++)
                {
                    double d0 = rest[i].GetEndPoint(0).DistanceTo(end), d1 = rest[i].GetEndPoint(1).DistanceTo(end);
                    if (Math.Min(d0, d1) < nearest)
                    {
                        nearest = Math.Min(d0, d1);
                        best = i;
                        reverse = d1 < d0;
                    }
                }
                Curve next = rest[best];
                rest.RemoveAt(best);
                sorted.Add(reverse ? Reverse(next) : next);
            }
            curves.Clear();
            curves.AddRange(sorted);
        }

        private static Curve Reverse(Curve curve)
        {
            if (curve is Arc)
                return Arc.Create(curve.GetEndPoint(1), curve.GetEndPoint(0), curve.GetEvaluate());
            return Line.CreateBound(curve.GetEndPoint(1), curve.GetEndPoint(0));
        }
    }

    public static class JtLine
    {
        /// <summary>The index-th point where the two curves meet, or null when they do not meet.</summary>
        public static XYZ GetIntersectionPoint(Curve curve1, Curve curve2, int index)
        {
            if (curve1.Intersect(curve2, out IntersectionResultArray results) != SetComparisonResult.Overlap
                || results == null || index >= results.Size)
                return null;
            return results.get_Item(index).XYZPoint;
        }

        /// <summary>The angle in plan, in degrees from 0 to 360 counterclockwise, from the first line's direction to the second's.</summary>
        public static double GetFlatAngle(Line line1, Line line2)
        {
            XYZ d1 = line1.Direction, d2 = line2.Direction;
            double angle = (Math.Atan2(d2.Y, d2.X) - Math.Atan2(d1.Y, d1.X)) * 180 / Math.PI;
            angle = Math.Round(angle, 6);
            return angle < 0 ? angle + 360 : angle >= 360 ? angle - 360 : angle;
        }
    }

    public static class JtMath
    {
        /// <summary>True when the point lies inside the outline in plan (the curves' end points as edges, in any order).</summary>
        public static bool IsInPolygon(XYZ point, List<Curve> polygon)
        {
            bool inside = false;
            foreach (Curve edge in polygon)
            {
                XYZ a = edge.GetEndPoint(0), b = edge.GetEndPoint(1);
                if ((a.Y > point.Y) != (b.Y > point.Y) && point.X < a.X + (point.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y))
                    inside = !inside;
            }
            return inside;
        }
    }

    public static class JtUnitConversion
    {
        public static double AngleToRadian(double angle) => angle * Math.PI / 180;

        /// <summary>Millimetres to feet, Revit's internal length unit.</summary>
        public static double MM2FOOT(this double millimetre) => millimetre / 304.8;
    }

    /// <summary>Helpers for pipes and other MEP curves.</summary>
    public static class MepUtil
    {
        public static Element GetElement(Reference reference, Document document) => document.GetElement(reference);

        public static Element GetElement(ElementId id, Document document) => document.GetElement(id);

        /// <summary>The foot of the point on the line taken as endless.</summary>
        public static XYZ ProjectToXLine(XYZ point, Line line)
        {
            XYZ start = line.GetEndPoint(0);
            XYZ direction = line.Direction;
            return start + direction * (point - start).DotProduct(direction);
        }

        public static XYZ StartPoint(Curve curve) => curve.GetEndPoint(0);

        public static XYZ EndPoint(Curve curve) => curve.GetEndPoint(1);
    }
}
