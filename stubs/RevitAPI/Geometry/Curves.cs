// Stand-in for the Revit host API (not Revit): a plain in-memory model. Lines and arcs with real maths.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Subset = 8, Superset = 16, Equal = 64 }

    /// <summary>A bounded or unbounded curve, parameterised from GetEndParameter(0) to GetEndParameter(1).</summary>
    public abstract partial class Curve : GeometryObject
    {
        protected const double Eps = 1e-9;
        protected double start;
        protected double end;

        public bool IsBound { get; protected set; } = true;

        /// <summary>
        /// Internal in this stub; in Revit, Curve.GetEndParameter is public.
        /// </summary>
        internal double GetEndParameter(int index) => index == 0 ? start : end;

        public XYZ GetEndPoint(int index)
        {
            if (!IsBound)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("An unbound curve has no end points.");
            }
            return Evaluate(GetEndParameter(index), false);
        }

        /// <summary>The point at the parameter; normalized 0..1 runs from start to end.</summary>
        public XYZ Evaluate(double parameter, bool normalized) =>
            EvaluateRaw(normalized ? start + parameter * (end - start) : parameter);

        public double Length => IsBound ? (end - start) * LengthPerParameter : double.PositiveInfinity;

        public void MakeUnbound() => SetUnbound();

        /// <summary>Points along the curve, ends included.</summary>
        public IList<XYZ> Tessellate()
        {
            if (!IsBound)
            {
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("An unbound curve cannot be tessellated.");
            }
            int segments = SegmentCount;
            return Enumerable.Range(0, segments + 1).Select(i => Evaluate((double)i / segments, true)).ToList();
        }

        /// <summary>The nearest point of the curve to the point.</summary>
        public IntersectionResult Project(XYZ point)
        {
            double t = ClosestParameter(point);
            if (IsBound)
            {
                t = Math.Max(start, Math.Min(end, t));
            }
            XYZ p = EvaluateRaw(t);
            return new IntersectionResult(p, t);
        }

        /// <summary>Intersects two curves; the array is null when they do not meet.</summary>
        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            Line line = this as Line ?? curve as Line;
            Curve other = ReferenceEquals(line, this) ? curve : this;
            if (other is Line otherLine)
            {
                return IntersectLines(line, otherLine, out resultArray, ReferenceEquals(line, this));
            }
            // Only lines and arcs are handled here; in Revit, Curve.Intersect also takes other
            // curve kinds such as ellipses and NURBS curves.
            List<XYZ> points = line != null ? ((Arc)other).IntersectLine(line) : ((Arc)this).IntersectArc((Arc)curve);
            if (points.Count == 0)
            {
                return SetComparisonResult.Disjoint;
            }
            resultArray = new IntersectionResultArray();
            foreach (XYZ p in points)
            {
                resultArray.Append(new IntersectionResult(p, ClosestParameter(p)));
            }
            return SetComparisonResult.Overlap;
        }

        /// <summary>A copy of the curve moved by the (rigid) transform.</summary>
        internal abstract Curve CreateTransformed(Transform transform);

        internal bool ContainsParameter(double t) => !IsBound || (t >= start - Eps * LengthPerParameterInverse && t <= end + Eps * LengthPerParameterInverse);

        private double LengthPerParameterInverse => 1 / LengthPerParameter;

        protected abstract XYZ EvaluateRaw(double t);
        protected abstract double LengthPerParameter { get; }
        protected abstract int SegmentCount { get; }
        protected abstract void SetUnbound();
        internal abstract double ClosestParameter(XYZ point);

        private static SetComparisonResult IntersectLines(Line a, Line b, out IntersectionResultArray resultArray, bool aIsThis)
        {
            resultArray = null;
            XYZ d1 = a.Direction, d2 = b.Direction, r = b.Origin - a.Origin;
            XYZ n = d1.CrossProduct(d2);
            if (n.GetLength() < Eps)
            {
                // Parallel: they share points only when collinear.
                if (r.CrossProduct(d1).GetLength() > 1e-6)
                {
                    return SetComparisonResult.Disjoint;
                }
                return CompareCollinear(a, b, aIsThis, out resultArray);
            }
            // Closest points of the two infinite lines.
            double nn = n.DotProduct(n);
            double t1 = r.CrossProduct(d2).DotProduct(n) / nn;
            double t2 = r.CrossProduct(d1).DotProduct(n) / nn;
            XYZ p1 = a.Origin + d1 * t1;
            XYZ p2 = b.Origin + d2 * t2;
            if (p1.DistanceTo(p2) > 1e-6 || !a.ContainsParameter(t1) || !b.ContainsParameter(t2))
            {
                return SetComparisonResult.Disjoint;
            }
            resultArray = new IntersectionResultArray();
            resultArray.Append(new IntersectionResult(p1, aIsThis ? t1 : t2));
            return SetComparisonResult.Overlap;
        }

        private static SetComparisonResult CompareCollinear(Line a, Line b, bool aIsThis, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            Line self = aIsThis ? a : b, other = aIsThis ? b : a;
            if (!self.IsBound || !other.IsBound)
            {
                return !self.IsBound && !other.IsBound ? SetComparisonResult.Equal : self.IsBound ? SetComparisonResult.Subset : SetComparisonResult.Superset;
            }
            // Parameters of the other line's ends along this line.
            double o0 = self.ClosestParameter(other.GetEndPoint(0)), o1 = self.ClosestParameter(other.GetEndPoint(1));
            double lo = Math.Max(self.start, Math.Min(o0, o1)), hi = Math.Min(self.end, Math.Max(o0, o1));
            if (hi < lo - 1e-6)
            {
                return SetComparisonResult.Disjoint;
            }
            resultArray = new IntersectionResultArray();
            resultArray.Append(new IntersectionResult(self.Evaluate(lo, false), lo));
            if (hi - lo > 1e-6)
            {
                resultArray.Append(new IntersectionResult(self.Evaluate(hi, false), hi));
            }
            bool selfInside = self.start >= Math.Min(o0, o1) - 1e-6 && self.end <= Math.Max(o0, o1) + 1e-6;
            bool otherInside = Math.Min(o0, o1) >= self.start - 1e-6 && Math.Max(o0, o1) <= self.end + 1e-6;
            return selfInside && otherInside ? SetComparisonResult.Equal
                : selfInside ? SetComparisonResult.Subset
                : otherInside ? SetComparisonResult.Superset
                : SetComparisonResult.Overlap;
        }
    }

    /// <summary>A straight line: Origin + t * Direction, t from 0 to Length when bound.</summary>
    public partial class Line : Curve
    {
        private Line(XYZ origin, XYZ direction, double length, bool bound)
        {
            Origin = origin;
            Direction = direction;
            start = 0;
            end = length;
            IsBound = bound;
        }

        /// <summary>
        /// Internal in this stub, while Line.Origin is public in Revit.
        /// </summary>
        internal XYZ Origin { get; }

        /// <summary>The unit direction.</summary>
        public XYZ Direction { get; }

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double length = endpoint1.DistanceTo(endpoint2);
            if (length < 1e-6)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Curve length is too small for Revit's tolerance.");
            }
            return new Line(endpoint1, (endpoint2 - endpoint1) / length, length, true);
        }

        /// <summary>
        /// Internal in this stub; Revit's Line.CreateUnbound is public.
        /// </summary>
        internal static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, direction.Normalize(), 0, false);

        internal override Curve CreateTransformed(Transform transform) => IsBound
            ? CreateBound(transform.OfPoint(GetEndPoint(0)), transform.OfPoint(GetEndPoint(1)))
            : CreateUnbound(transform.OfPoint(Origin), transform.OfVector(Direction));

        protected override XYZ EvaluateRaw(double t) => Origin + Direction * t;
        protected override double LengthPerParameter => 1;
        protected override int SegmentCount => 1;

        protected override void SetUnbound()
        {
            IsBound = false;
        }

        internal override double ClosestParameter(XYZ point) => (point - Origin).DotProduct(Direction);
    }

    /// <summary>A circular arc: Center + Radius (cos t XDirection + sin t YDirection), counter-clockwise about Normal.</summary>
    public partial class Arc : Curve
    {
        private Arc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            Center = center;
            Radius = radius;
            XDirection = xAxis.Normalize();
            YDirection = yAxis.Normalize();
            start = startAngle;
            end = endAngle;
        }

        public XYZ Center { get; }
        public double Radius { get; }
        /// <summary>
        /// XDirection, YDirection and Normal are internal in this stub, while Revit's Arc exposes
        /// them publicly.
        /// </summary>
        internal XYZ XDirection { get; }
        internal XYZ YDirection { get; private set; }
        internal XYZ Normal => XDirection.CrossProduct(YDirection);

        /// <summary>The arc from end0 to end1 that passes through pointOnArc.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = end1 - end0, b = pointOnArc - end0;
            XYZ n = a.CrossProduct(b);
            double nn = n.DotProduct(n);
            if (nn < 1e-12)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The three points lie on one line.");
            }
            // Circumcentre of the triangle end0, end1, pointOnArc.
            XYZ center = end0 + (b.CrossProduct(n) * a.DotProduct(a) + n.CrossProduct(a) * b.DotProduct(b)) / (2 * nn);
            // The normal is chosen so that the arc runs counter-clockwise from end0 through pointOnArc to end1.
            XYZ normal = (end0 - center).CrossProduct(pointOnArc - center);
            if (normal.GetLength() < 1e-9)
            {
                normal = (pointOnArc - center).CrossProduct(end1 - center);
            }
            normal = normal.Normalize();
            XYZ x = (end0 - center).Normalize();
            XYZ y = normal.CrossProduct(x);
            var arc = new Arc(center, end0.DistanceTo(center), 0, 0, x, y);
            double through = arc.AngleOf(pointOnArc);
            double span = arc.AngleOf(end1);
            if (span < through)
            {
                // The normal guess ran the other way round; flip it.
                arc.YDirection = arc.YDirection.Negate();
                span = arc.AngleOf(end1);
            }
            arc.end = span;
            return arc;
        }

        internal override Curve CreateTransformed(Transform transform) =>
            new Arc(transform.OfPoint(Center), Radius, start, end, transform.OfVector(XDirection), transform.OfVector(YDirection)) { IsBound = IsBound };

        protected override XYZ EvaluateRaw(double t) => Center + (XDirection * Math.Cos(t) + YDirection * Math.Sin(t)) * Radius;
        protected override double LengthPerParameter => Radius;
        protected override int SegmentCount => Math.Max(2, (int)Math.Ceiling((end - start) / (Math.PI / 36)));

        protected override void SetUnbound()
        {
            start = 0;
            end = 2 * Math.PI;
            IsBound = false;
        }

        /// <summary>Angle of the point's projection about the centre, 0 to 2π from XDirection.</summary>
        internal double AngleOf(XYZ point)
        {
            XYZ v = point - Center;
            double angle = Math.Atan2(v.DotProduct(YDirection), v.DotProduct(XDirection));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        internal override double ClosestParameter(XYZ point)
        {
            double angle = AngleOf(point);
            if (!IsBound)
            {
                return angle;
            }
            while (angle < start)
            {
                angle += 2 * Math.PI;
            }
            if (angle <= end)
            {
                return angle;
            }
            // Outside the span: the nearer end.
            return EvaluateRaw(start).DistanceTo(point) <= EvaluateRaw(end).DistanceTo(point) ? start : end;
        }

        /// <summary>Points where the line meets this arc.</summary>
        internal List<XYZ> IntersectLine(Line line) => CircleLine(line).Where(OnArc).ToList();

        /// <summary>Points where the line meets this arc's full circle.</summary>
        private List<XYZ> CircleLine(Line line)
        {
            var candidates = new List<XYZ>();
            XYZ n = Normal;
            double dn = line.Direction.DotProduct(n);
            double offset = (line.Origin - Center).DotProduct(n);
            if (Math.Abs(dn) > 1e-9)
            {
                // The line crosses the arc's plane once.
                double t = -offset / dn;
                XYZ p = line.Origin + line.Direction * t;
                if (Math.Abs(p.DistanceTo(Center) - Radius) < 1e-6 && line.ContainsParameter(t))
                {
                    candidates.Add(p);
                }
            }
            else if (Math.Abs(offset) < 1e-6)
            {
                // The line lies in the plane: solve |o + t d - c| = r.
                XYZ f = line.Origin - Center;
                double b = f.DotProduct(line.Direction);
                double c = f.DotProduct(f) - Radius * Radius;
                double disc = b * b - c;
                if (disc >= -1e-9)
                {
                    double root = Math.Sqrt(Math.Max(0, disc));
                    foreach (double t in root < 1e-9 ? new[] { -b } : new[] { -b - root, -b + root })
                    {
                        if (line.ContainsParameter(t))
                        {
                            candidates.Add(line.Origin + line.Direction * t);
                        }
                    }
                }
            }
            return candidates;
        }
    }

    public partial class Arc
    {
        /// <summary>Points where the two arcs meet (arcs on one circle count as meeting at their shared ends).</summary>
        internal List<XYZ> IntersectArc(Arc other)
        {
            XYZ n = Normal;
            var candidates = new List<XYZ>();
            if (n.CrossProduct(other.Normal).GetLength() > 1e-9)
            {
                // Different planes: the planes meet in a line, which meets both arcs.
                XYZ dir = n.CrossProduct(other.Normal).Normalize();
                XYZ inPlane = n.CrossProduct(dir);
                double t = (other.Center - Center).DotProduct(other.Normal) / inPlane.DotProduct(other.Normal);
                candidates = CircleLine(Line.CreateUnbound(Center + inPlane * t, dir));
            }
            else if (Math.Abs((other.Center - Center).DotProduct(n)) < 1e-6)
            {
                XYZ between = other.Center - Center;
                double d = between.GetLength();
                if (d < 1e-9)
                {
                    // Same circle: the shared points are the ends that lie on both.
                    candidates = new[] { other.Evaluate(0, true), other.Evaluate(1, true), Evaluate(0, true), Evaluate(1, true) }.ToList();
                }
                else
                {
                    double a = (d * d + Radius * Radius - other.Radius * other.Radius) / (2 * d);
                    double h2 = Radius * Radius - a * a;
                    if (h2 >= -1e-9)
                    {
                        XYZ u = between / d;
                        XYZ mid = Center + u * a;
                        XYZ w = n.CrossProduct(u) * Math.Sqrt(Math.Max(0, h2));
                        candidates = h2 < 1e-12 ? new List<XYZ> { mid } : new List<XYZ> { mid + w, mid - w };
                    }
                }
            }
            List<XYZ> found = new List<XYZ>();
            foreach (XYZ p in candidates.Where(p => OnArc(p) && other.OnArc(p)))
            {
                if (!found.Any(f => f.IsAlmostEqualTo(p, 1e-6)))
                {
                    found.Add(p);
                }
            }
            return found;
        }

        private bool OnArc(XYZ p) => EvaluateRaw(ClosestParameter(p)).DistanceTo(p) < 1e-6;
    }

    /// <summary>A point found by an intersection or a projection.</summary>
    public partial class IntersectionResult
    {
        internal IntersectionResult(XYZ point, double parameter)
        {
            XYZPoint = point;
            Parameter = parameter;
        }

        public XYZ XYZPoint { get; }
        /// <summary>
        /// Internal in this stub, and no distance is kept; Revit's IntersectionResult has public
        /// Parameter and Distance as well as XYZPoint.
        /// </summary>
        internal double Parameter { get; }
    }

    public partial class IntersectionResultArray : IEnumerable
    {
        private readonly List<IntersectionResult> items = new List<IntersectionResult>();

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public IntersectionResult get_Item(int index) => items[index];
        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public IntersectionResult this[int index] => items[index];
        internal void Append(IntersectionResult item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class CurveArray : IEnumerable
    {
        private readonly List<Curve> items = new List<Curve>();

        /// <summary>
        /// Internal in this stub, with no Size or indexer; Revit's CurveArray has public Size,
        /// IsEmpty and get_Item.
        /// </summary>
        internal bool IsEmpty => items.Count == 0;
        public void Append(Curve item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class CurveArrArray : IEnumerable
    {
        private readonly List<CurveArray> items = new List<CurveArray>();

        internal bool IsEmpty => items.Count == 0;
        public void Append(CurveArray item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }
}
