// Stand-in for the Revit host API (not Revit): a plain in-memory model. References to elements and their geometry, and a ray cast over the faces a model gives.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum FindReferenceTarget { Element }

    /// <summary>A reference to an element or to one geometry object of it.</summary>
    public partial class Reference
    {
        public Reference(Element element) : this(element, null)
        {
        }

        internal Reference(Element element, GeometryObject geometryObject)
        {
            ElementId = element.Id;
            GeometryObject = geometryObject;
        }

        public ElementId ElementId { get; }

        internal GeometryObject GeometryObject { get; }

        /// <summary>The point picked or hit, when there was one.</summary>
        internal XYZ GlobalPoint { get; set; }
    }

    public partial class ReferenceWithContext
    {
        private readonly Reference reference;

        internal ReferenceWithContext(Reference reference, double proximity)
        {
            this.reference = reference;
            Proximity = proximity;
        }

        /// <summary>Distance from the ray's origin to the hit.</summary>
        public double Proximity { get; }

        public Reference GetReference() => reference;
    }

    /// <summary>Casts rays against the planar faces of the elements (seen in the 3D view) that pass the filter.</summary>
    public partial class ReferenceIntersector
    {
        private readonly ElementFilter filter;
        private readonly View3D view;

        public ReferenceIntersector(ElementFilter filter, FindReferenceTarget targetType, View3D view3d)
        {
            this.filter = filter;
            view = view3d;
        }


        /// <summary>Every face hit by the ray from origin along direction, as a reference to its element, nearest first.</summary>
        public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
        {
            var hits = new List<ReferenceWithContext>();
            Line ray = Line.CreateUnbound(origin, direction);
            foreach (Element element in new FilteredElementCollector(view.Document, view.Id).ToElements())
            {
                if (filter != null && !filter.PassesFilter(element))
                {
                    continue;
                }
                foreach (PlanarFace face in element.GeometryObjects.OfType<Solid>().SelectMany(s => s.Faces.Cast<Face>()).OfType<PlanarFace>())
                {
                    if (face.Intersect(ray, out IntersectionResultArray results) == SetComparisonResult.Overlap && results[0].Parameter >= 0)
                    {
                        var reference = new Reference(element, null) { GlobalPoint = results[0].XYZPoint };
                        hits.Add(new ReferenceWithContext(reference, results[0].Parameter));
                    }
                }
            }
            return hits.OrderBy(h => h.Proximity).ToList();
        }
    }
}
