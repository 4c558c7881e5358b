// Stand-in for the Revit host API (not Revit): a plain in-memory model. Curve elements, extrusions, dimensions, materials, styles, imports and links.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>An element drawn along a curve on a sketch plane.</summary>
    public abstract partial class CurveElement : Element
    {
        private Curve curve;

        protected CurveElement(Curve curve, SketchPlane sketchPlane)
        {
            this.curve = curve;
            SketchPlane = sketchPlane;
        }

        internal Curve GeometryCurve
        {
            get => curve;
            set
            {
                Curve old = curve;
                Document?.CheckModifiable();
                Document?.Record(() => curve = old);
                curve = value;
            }
        }

        internal SketchPlane SketchPlane { get; }

        public Curve GetCurve() => curve;

        internal override IEnumerable<GeometryObject> GeometryObjects => base.GeometryObjects.Concat(new[] { curve });
    }

    public partial class ModelCurve : CurveElement
    {
        internal ModelCurve(Curve curve, SketchPlane sketchPlane, bool roomBounding) : base(curve, sketchPlane)
        {
            IsRoomBounding = roomBounding;
        }

        /// <summary>True for room separation lines, which bound rooms.</summary>
        internal bool IsRoomBounding { get; }
    }

    public partial class DetailCurve : CurveElement
    {
        private DetailCurve() : base(null, null)
        {
        }
    }

    public partial class ModelCurveArray : IEnumerable
    {
        private readonly List<ModelCurve> items = new List<ModelCurve>();

        internal int Size => items.Count;
        internal void Append(ModelCurve item) => items.Add(item);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A solid (or void) made by pushing closed profiles along the sketch plane's normal.</summary>
    public partial class Extrusion : Element
    {
        internal Extrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double extrusionEnd)
        {
            IsSolid = isSolid;
            Profile = profile;
            SketchPlane = sketchPlane;
            EndOffset = extrusionEnd;
            Name = "Extrusion";
            AddParameter(BuiltInParameter.MATERIAL_ID_PARAM, StorageType.ElementId, ElementId.InvalidElementId);
        }

        internal bool IsSolid { get; }
        internal CurveArrArray Profile { get; private set; }
        internal SketchPlane SketchPlane { get; }
        internal double StartOffset { get; }
        internal double EndOffset { get; }

        private XYZ Normal => SketchPlane?.GetPlane().Normal ?? XYZ.BasisZ;

        /// <summary>Moves the profile by the transform.</summary>
        internal void TransformProfile(Transform transform)
        {
            CurveArrArray old = Profile;
            Document?.Record(() => Profile = old);
            var moved = new CurveArrArray();
            foreach (CurveArray loop in Profile)
            {
                var copy = new CurveArray();
                foreach (Curve c in loop)
                {
                    copy.Append(c.CreateTransformed(transform));
                }
                moved.Append(copy);
            }
            Profile = moved;
        }

        /// <summary>Bottom and top caps (each profile loop as a polygon) and one side face per profile curve.</summary>
        internal override IEnumerable<GeometryObject> GeometryObjects
        {
            get
            {
                var faces = new List<Face>();
                XYZ bottom = Normal * StartOffset, top = Normal * EndOffset;
                foreach (CurveArray loop in Profile)
                {
                    List<XYZ> polygon = SpatialElement.Polygon(loop.Cast<Curve>());
                    faces.Add(new PlanarFace(polygon.Select(p => p + bottom).ToList(), Normal.Negate()));
                    faces.Add(new PlanarFace(polygon.Select(p => p + top).ToList(), Normal));
                    foreach (Curve c in loop)
                    {
                        IList<XYZ> pts = c.Tessellate();
                        XYZ a = pts.First(), b = pts.Last();
                        XYZ side = (b - a).CrossProduct(Normal).Normalize();
                        faces.Add(new PlanarFace(new[] { a + bottom, b + bottom, b + top, a + top }, side));
                    }
                }
                var solid = new Solid(faces) { Owner = this };
                foreach (Face f in faces)
                {
                    f.Owner = this;
                }
                return base.GeometryObjects.Concat(new[] { solid });
            }
        }
    }

    /// <summary>A dimension between references; an alignment locks them together when IsLocked.</summary>
    public partial class Dimension : Element
    {
        internal Dimension(View view, Reference reference1, Reference reference2)
        {
            View = view;
            References = new List<Reference> { reference1, reference2 };
        }

        internal View View { get; }

        internal IList<Reference> References { get; }

        public bool IsLocked { get; set; }
    }

    /// <summary>A colour; nothing reads its parts back.</summary>
    public partial class Color
    {
        public Color(byte red, byte green, byte blue)
        {
        }
    }

    public partial class Material : Element
    {
        private Color color = new Color(127, 127, 127);

        private Material(string name) : base(BuiltInCategory.OST_Materials, name)
        {
        }

        public Color Color
        {
            get => color;
            set
            {
                Color old = color;
                Document?.CheckModifiable();
                Document?.Record(() => color = old);
                color = value;
            }
        }

        /// <summary>Makes a material of the name; the name must be new in the document.</summary>
        public static ElementId Create(Document document, string name)
        {
            document.CheckModifiable();
            if (document.Elements.OfType<Material>().Any(m => m.Name == name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name " + name + " is already in use.");
            }
            return document.AddElement(new Material(name)).Id;
        }
    }

    /// <summary>A line style; for an import, one per layer, whose category is named after the layer.</summary>
    public partial class GraphicsStyle : Element
    {
        private GraphicsStyle()
        {
        }

        public Category GraphicsStyleCategory { get; }
    }

    public partial class TextNoteType : ElementType
    {
        private TextNoteType()
        {
        }
    }

    /// <summary>A placed drawing (DWG); its lines and texts sit in one GeometryInstance placed by the import's transform.</summary>
    public partial class ImportInstance : Element
    {
        private ImportInstance()
        {
        }
    }

    /// <summary>A placed link to another model.</summary>
    public partial class RevitLinkInstance : Element
    {
        private readonly Document linkDocument;
        private readonly Transform transform;

        private RevitLinkInstance()
        {
        }

        public Document GetLinkDocument() => linkDocument;

        public Transform GetTransform() => transform;
    }
}

namespace Autodesk.Revit.DB
{
    public partial class FamilyInstance
    {
        /// <summary>The element this instance is placed in (null when free-standing).</summary>
        internal Element Host { get; set; }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}
