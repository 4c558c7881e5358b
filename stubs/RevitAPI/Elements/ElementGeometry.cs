// Stand-in for the Revit host API (not Revit): a plain in-memory model. An element's location, geometry and bounding box.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private List<GeometryObject> geometry = new List<GeometryObject>();
        private Location location;

        /// <summary>Where the element stands: a LocationPoint or a LocationCurve (null when it has neither); settable for model building.</summary>
        public Location Location
        {
            get => location;
            set
            {
                location = value;
                if (value != null)
                {
                    value.Owner = this;
                }
            }
        }

        /// <summary>Model building: gives the element a piece of geometry (a Solid of faces, a curve, a GeometryInstance); its faces then carry references to this element.</summary>
        public void AddGeometry(GeometryObject geometryObject)
        {
            Adopt(geometryObject);
            geometry.Add(geometryObject);
        }

        private void Adopt(GeometryObject geometryObject)
        {
            geometryObject.Owner = this;
            if (geometryObject is Solid solid)
            {
                foreach (Face face in solid.Faces)
                {
                    face.Owner = this;
                }
            }
            else if (geometryObject is GeometryInstance instance)
            {
                foreach (GeometryObject symbolObject in instance.GetSymbolGeometry())
                {
                    Adopt(symbolObject);
                }
            }
        }

        internal virtual IEnumerable<GeometryObject> GeometryObjects => geometry;

        /// <summary>Gives a copy of this element its own location and geometry.</summary>
        partial void CopyGeometry(Element copy)
        {
            copy.geometry = geometry.Select(g => g.CopyFor(copy)).ToList();
            copy.location = null;
            copy.Location = location?.Copy();
        }

        /// <summary>The element's geometry, or null when it has none.</summary>
        public GeometryElement get_Geometry(Options options)
        {
            List<GeometryObject> objects = GeometryObjects.ToList();
            return objects.Count == 0 ? null : new GeometryElement(objects);
        }

        /// <summary>The face, curve or other object of this element that the reference points to (null for a reference to the whole element).</summary>
        public GeometryObject GetGeometryObjectFromReference(Reference reference)
        {
            if (reference.ElementId != Id)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The reference does not belong to this element.");
            }
            return reference.GeometryObject;
        }

        /// <summary>The box round the element's location and geometry, or null when it has neither.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            List<XYZ> points = ExtentPoints().ToList();
            if (points.Count == 0)
            {
                return null;
            }
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), points.Min(p => p.Z)),
                Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), points.Max(p => p.Z)),
            };
        }

        /// <summary>Points that span the element.</summary>
        internal virtual IEnumerable<XYZ> ExtentPoints()
        {
            var points = new List<XYZ>();
            if (Location is LocationPoint lp)
            {
                points.Add(lp.Point);
            }
            else if (Location is LocationCurve lc)
            {
                points.AddRange(lc.Curve.Tessellate());
            }
            foreach (GeometryObject o in GeometryObjects)
            {
                points.AddRange(Points(o, Transform.Identity));
            }
            return points;
        }

        private static IEnumerable<XYZ> Points(GeometryObject o, Transform transform)
        {
            switch (o)
            {
                case Curve c:
                    return c.IsBound ? c.Tessellate().Select(transform.OfPoint) : Enumerable.Empty<XYZ>();
                case Solid s:
                    return s.Faces.OfType<PlanarFace>().SelectMany(f => f.Outline ?? new[] { f.Origin }).Select(transform.OfPoint);
                case GeometryInstance g:
                    return g.GetSymbolGeometry().SelectMany(x => Points(x, transform.Multiply(g.Transform)));
                default:
                    return Enumerable.Empty<XYZ>();
            }
        }
    }

    public abstract partial class Location
    {
        /// <summary>The element this location belongs to.</summary>
        internal Element Owner { get; set; }

        internal Location Copy()
        {
            var copy = (Location)MemberwiseClone();
            copy.Owner = null;
            return copy;
        }

        /// <summary>Turns the element about the axis by the angle (radians).</summary>
        internal abstract bool Rotate(Line axis, double angle);

        /// <summary>Keeps the undo step of a change while a transaction is open.</summary>
        protected void Changing(Action undo)
        {
            Owner?.Document?.CheckModifiable();
            Owner?.Document?.Record(undo);
        }
    }

    public partial class LocationPoint : Location
    {
        private XYZ point;
        private double rotation;

        /// <summary>Model building: a point location turned by the rotation (radians about Z).</summary>
        public LocationPoint(XYZ point, double rotation = 0)
        {
            this.point = point;
            this.rotation = rotation;
        }

        public XYZ Point
        {
            get => point;
            set
            {
                XYZ old = point;
                Changing(() => point = old);
                point = value;
            }
        }

        /// <summary>The rotation about Z in radians.</summary>
        public double Rotation => rotation;

        internal override bool Rotate(Line axis, double angle)
        {
            XYZ oldPoint = point;
            double oldRotation = rotation;
            Changing(() => { point = oldPoint; rotation = oldRotation; });
            point = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin).OfPoint(point);
            // Only a turn about a vertical axis changes the rotation in plan.
            rotation = Math.IEEERemainder(rotation + angle * Math.Sign(axis.Direction.Z), 2 * Math.PI);
            if (rotation < 0)
            {
                rotation += 2 * Math.PI;
            }
            return true;
        }
    }

    public partial class LocationCurve : Location
    {
        private Curve curve;

        internal LocationCurve(Curve curve)
        {
            this.curve = curve;
        }

        public Curve Curve
        {
            get => curve;
            set
            {
                Curve old = curve;
                Changing(() => curve = old);
                curve = value;
            }
        }

        internal override bool Rotate(Line axis, double angle)
        {
            Curve = curve.CreateTransformed(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            return true;
        }
    }
}
