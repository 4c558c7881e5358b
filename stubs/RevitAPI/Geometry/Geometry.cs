// Stand-in for the Revit host API (not Revit): a plain in-memory model. Geometry holds the values a model gives; no modelling kernel.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewDetailLevel { Coarse, Medium, Fine }

    public partial class GeometryObject
    {
        /// <summary>The graphics style (for imports: the layer) of this object.</summary>
        public ElementId GraphicsStyleId { get; } = ElementId.InvalidElementId;

        /// <summary>The element whose geometry this object is.</summary>
        internal Element Owner { get; set; }

        /// <summary>A copy of this object belonging to the owner.</summary>
        internal virtual GeometryObject CopyFor(Element owner)
        {
            var copy = (GeometryObject)MemberwiseClone();
            copy.Owner = owner;
            return copy;
        }
    }

    /// <summary>What geometry to compute; the stand-in returns the element's geometry whatever the options.</summary>
    public partial class Options
    {
        public bool ComputeReferences { get; set; }
        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Medium;
    }

    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A placed copy of symbol geometry (for imports: the drawing) with its transform.</summary>
    public partial class GeometryInstance : GeometryObject
    {
        private List<GeometryObject> symbol;

        private GeometryInstance()
        {
        }

        public Transform Transform { get; }

        internal override GeometryObject CopyFor(Element owner)
        {
            var copy = (GeometryInstance)base.CopyFor(owner);
            copy.symbol = symbol.Select(o => o.CopyFor(owner)).ToList();
            return copy;
        }

        internal GeometryElement GetSymbolGeometry() => new GeometryElement(symbol);
    }

    public partial class Solid : GeometryObject
    {
        /// <summary>Model building: a solid bounded by the given faces.</summary>
        public Solid(IEnumerable<Face> faces)
        {
            Faces = new FaceArray();
            foreach (Face face in faces)
            {
                Faces.Append(face);
            }
        }

        public FaceArray Faces { get; private set; }

        internal override GeometryObject CopyFor(Element owner)
        {
            var copy = (Solid)base.CopyFor(owner);
            copy.Faces = new FaceArray();
            foreach (Face face in Faces)
            {
                copy.Faces.Append((Face)face.CopyFor(owner));
            }
            return copy;
        }
    }

    public partial class FaceArray : IEnumerable
    {
        private readonly List<Face> items = new List<Face>();

        public int Size => items.Count;
        internal void Append(Face item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract partial class Face : GeometryObject
    {
        protected Face(double area)
        {
            Area = area;
        }

        /// <summary>The area in square feet, as the model gives it.</summary>
        public double Area { get; }

        /// <summary>A reference to this face of its element (null until the face belongs to an element).</summary>
        public Reference Reference => Owner == null ? null : new Reference(Owner, this);

        public abstract XYZ ComputeNormal(UV point);

        public abstract SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results);
    }

    /// <summary>A flat face: the plane through Origin with FaceNormal, optionally bounded by a polygon.</summary>
    public partial class PlanarFace : Face
    {
        private readonly IList<XYZ> outline;

        /// <summary>Model building: a flat face through the origin with the normal and the given area (no outline, so it meets curves anywhere on its plane).</summary>
        public PlanarFace(XYZ origin, XYZ normal, double area) : base(area)
        {
            Origin = origin;
            FaceNormal = normal.Normalize();
            XYZ helper = Math.Abs(FaceNormal.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX;
            XVector = helper.CrossProduct(FaceNormal).Normalize();
            YVector = FaceNormal.CrossProduct(XVector);
        }

        /// <summary>A flat face bounded by the closed polygon (counter-clockwise about the normal).</summary>
        internal PlanarFace(IList<XYZ> polygon, XYZ normal) : this(polygon[0], normal, PolygonArea(polygon, normal))
        {
            outline = polygon;
        }

        internal XYZ Origin { get; }
        public XYZ FaceNormal { get; }
        internal IList<XYZ> Outline => outline;
        internal XYZ XVector { get; }
        internal XYZ YVector { get; }

        public override XYZ ComputeNormal(UV point) => FaceNormal;

        /// <summary>Meets a line where it crosses the face's plane inside the outline.</summary>
        public override SetComparisonResult Intersect(Curve curve, out IntersectionResultArray results)
        {
            results = null;
            if (!(curve is Line line))
            {
                // Sample the curve as a polyline.
                IList<XYZ> points = curve.Tessellate();
                for (int i = 0; i + 1 < points.Count; i++)
                {
                    if (points[i].DistanceTo(points[i + 1]) > 1e-6 && Intersect(Line.CreateBound(points[i], points[i + 1]), out results) == SetComparisonResult.Overlap)
                    {
                        return SetComparisonResult.Overlap;
                    }
                }
                return SetComparisonResult.Disjoint;
            }
            double dn = line.Direction.DotProduct(FaceNormal);
            if (Math.Abs(dn) < 1e-9)
            {
                return SetComparisonResult.Disjoint;
            }
            double t = (Origin - line.Origin).DotProduct(FaceNormal) / dn;
            XYZ p = line.Origin + line.Direction * t;
            if (!line.ContainsParameter(t) || !Contains(p))
            {
                return SetComparisonResult.Disjoint;
            }
            results = new IntersectionResultArray();
            results.Append(new IntersectionResult(p, t));
            return SetComparisonResult.Overlap;
        }

        /// <summary>True when the point of the plane lies inside the outline (always, when there is none).</summary>
        internal bool Contains(XYZ p)
        {
            if (outline == null)
            {
                return true;
            }
            bool inside = false;
            for (int i = 0, j = outline.Count - 1; i < outline.Count; j = i++)
            {
                double xi = (outline[i] - Origin).DotProduct(XVector), yi = (outline[i] - Origin).DotProduct(YVector);
                double xj = (outline[j] - Origin).DotProduct(XVector), yj = (outline[j] - Origin).DotProduct(YVector);
                double px = (p - Origin).DotProduct(XVector), py = (p - Origin).DotProduct(YVector);
                if ((yi > py) != (yj > py) && px < (xj - xi) * (py - yi) / (yj - yi) + xi)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        internal static double PolygonArea(IList<XYZ> polygon, XYZ normal)
        {
            XYZ sum = XYZ.Zero;
            for (int i = 0; i < polygon.Count; i++)
            {
                sum += polygon[i].CrossProduct(polygon[(i + 1) % polygon.Count]);
            }
            return Math.Abs(sum.DotProduct(normal.Normalize())) / 2;
        }
    }

    /// <summary>An axis-aligned box.</summary>
    public partial class BoundingBoxXYZ
    {
        public XYZ Min { get; set; } = XYZ.Zero;
        public XYZ Max { get; set; } = XYZ.Zero;
    }

    /// <summary>A plane: origin, normal and two in-plane axes.</summary>
    internal class Plane
    {
        private Plane(XYZ origin, XYZ xVec, XYZ yVec)
        {
            Origin = origin;
            XVec = xVec.Normalize();
            YVec = yVec.Normalize();
        }

        internal XYZ Origin { get; }
        internal XYZ XVec { get; }
        internal XYZ YVec { get; }
        internal XYZ Normal => XVec.CrossProduct(YVec);

        internal static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            XYZ x = (Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(n).Normalize();
            return new Plane(origin, x, n.CrossProduct(x));
        }
    }
}
