// Stand-in for the Revit host API (not Revit): a plain in-memory model. Levels, walls, floors, openings and groups.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Level : Element
    {
        /// <summary>Model building: a level at the elevation (feet).</summary>
        public Level(string name, double elevation) : base(BuiltInCategory.OST_Levels, name)
        {
            Elevation = elevation;
        }

        public double Elevation { get; }
    }

    /// <summary>A straight or curved wall standing on its location curve; a straight one has a box of six planar faces.</summary>
    public partial class Wall : Element
    {
        /// <summary>Model building: an interior wall (FUNCTION_PARAM 0) along the curve (bottom at the curve's height), of the width and height in feet.</summary>
        public Wall(Curve location, double width, double height, string name = "Wall") : base(BuiltInCategory.OST_Walls, name)
        {
            Location = new LocationCurve(location);
            Width = width;
            Height = height;
            AddParameter(BuiltInParameter.FUNCTION_PARAM, StorageType.Integer, 0);
        }

        public double Width { get; }

        internal double Height { get; }

        /// <summary>The horizontal normal of the wall's exterior face: up × the curve's direction.</summary>
        public XYZ Orientation
        {
            get
            {
                Curve curve = ((LocationCurve)Location).Curve;
                XYZ along = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize();
                return XYZ.BasisZ.CrossProduct(along).Normalize();
            }
        }

        internal override IEnumerable<GeometryObject> GeometryObjects
        {
            get
            {
                var objects = new List<GeometryObject>();
                if ((Location as LocationCurve)?.Curve is Line line && Height > 0 && Width > 0)
                {
                    var box = BoxSolid(line);
                    box.Owner = this;
                    foreach (Face face in box.Faces)
                    {
                        face.Owner = this;
                    }
                    objects.Add(box);
                }
                objects.AddRange(base.GeometryObjects);
                return objects;
            }
        }

        /// <summary>The box round a straight wall: exterior, interior, two end, top and bottom faces.</summary>
        private Solid BoxSolid(Line line)
        {
            XYZ n = Orientation * (Width / 2);
            XYZ up = XYZ.BasisZ * Height;
            XYZ a = line.GetEndPoint(0), b = line.GetEndPoint(1);
            XYZ ea = a + n, eb = b + n, ia = a - n, ib = b - n;
            XYZ along = line.Direction;
            return new Solid(new Face[]
            {
                new PlanarFace(new[] { ea, eb, eb + up, ea + up }, Orientation),
                new PlanarFace(new[] { ib, ia, ia + up, ib + up }, Orientation.Negate()),
                new PlanarFace(new[] { ia, ea, ea + up, ia + up }, along.Negate()),
                new PlanarFace(new[] { eb, ib, ib + up, eb + up }, along),
                new PlanarFace(new[] { ea + up, eb + up, ib + up, ia + up }, XYZ.BasisZ),
                new PlanarFace(new[] { ea, ia, ib, eb }, XYZ.BasisZ.Negate()),
            });
        }
    }

    public partial class Floor : Element
    {
        private Floor()
        {
        }
    }

    /// <summary>A rectangular hole cut in its host between two opposite corners.</summary>
    public partial class Opening : Element
    {
        internal Opening(Element host, XYZ corner1, XYZ corner2)
        {
            Name = "Rectangular Straight Wall Opening";
            Host = host;
            BoundaryRect = new List<XYZ> { corner1, corner2 };
        }

        internal Element Host { get; }

        /// <summary>The two opposite corners of the hole.</summary>
        internal IList<XYZ> BoundaryRect { get; }

        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || Host.Id == id;

        internal override IEnumerable<XYZ> ExtentPoints() => BoundaryRect;
    }

    /// <summary>A group of elements.</summary>
    public partial class Group : Element
    {
        private readonly List<ElementId> members;

        internal Group(IEnumerable<ElementId> memberIds, string name)
        {
            Name = name;
            members = memberIds.ToList();
        }

        public IList<ElementId> GetMemberIds() => members.ToList();

        internal override IEnumerable<XYZ> ExtentPoints() =>
            members.Select(id => Document?.GetElement(id)).Where(e => e != null).SelectMany(e => e.ExtentPoints());
    }
}
