// Stand-in for the Revit host API (not Revit): a plain in-memory model. Element creation (Document.Create, Document.FamilyCreate) and moving, turning and copying elements.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private Autodesk.Revit.Creation.Document create;
        private Autodesk.Revit.Creation.FamilyItemFactory familyCreate;

        /// <summary>Makes elements in this project document.</summary>
        public Autodesk.Revit.Creation.Document Create => create ?? (create = new Autodesk.Revit.Creation.Document(this));

        /// <summary>Makes family elements in this family document (null in a project).</summary>
        public Autodesk.Revit.Creation.FamilyItemFactory FamilyCreate =>
            !IsFamilyDocument ? null : familyCreate ?? (familyCreate = new Autodesk.Revit.Creation.FamilyItemFactory(this));
    }

    public static partial class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) =>
            TransformElement(document, elementId, Transform.CreateTranslation(translation));

        /// <summary>Turns the element about the (bound) axis by the angle in radians.</summary>
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle)
        {
            document.CheckModifiable();
            Element element = Find(document, elementId);
            if (element.Location != null)
            {
                element.Location.Rotate(axis, angle);
            }
            else
            {
                TransformElement(document, elementId, Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
            }
        }

        /// <summary>Copies the element, moved by the vector; returns the copy's id.</summary>
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation)
        {
            document.CheckModifiable();
            Element copy = Find(document, elementId).CopyInto(document);
            TransformElement(document, copy.Id, Transform.CreateTranslation(translation));
            return new List<ElementId> { copy.Id };
        }

        /// <summary>Copies the elements of one view into another (possibly another document's), placed by the transform.</summary>
        public static ICollection<ElementId> CopyElements(View sourceView, ICollection<ElementId> elementsToCopy, View destinationView, Transform additionalTransform, CopyPasteOptions options)
        {
            // The options argument is never read in this stub, whereas Revit uses CopyPasteOptions
            // to decide how duplicate type names are handled while copying.
            Document target = destinationView.Document;
            target.CheckModifiable();
            var ids = new List<ElementId>();
            foreach (ElementId id in elementsToCopy)
            {
                Element copy = Find(sourceView.Document, id).CopyInto(target);
                if (additionalTransform != null)
                {
                    TransformElement(target, copy.Id, additionalTransform);
                }
                ids.Add(copy.Id);
            }
            return ids;
        }

        private static Element Find(Document document, ElementId id) =>
            document.GetElement(id) ?? throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " is not in the document.");

        private static void TransformElement(Document document, ElementId elementId, Transform transform)
        {
            document.CheckModifiable();
            Element element = Find(document, elementId);
            switch (element)
            {
                case Extrusion extrusion:
                    extrusion.TransformProfile(transform);
                    break;
                case CurveElement curveElement:
                    curveElement.GeometryCurve = curveElement.GeometryCurve.CreateTransformed(transform);
                    break;
                default:
                    if (element.Location is LocationPoint lp)
                    {
                        lp.Point = transform.OfPoint(lp.Point);
                    }
                    else if (element.Location is LocationCurve lc)
                    {
                        lc.Curve = lc.Curve.CreateTransformed(transform);
                    }
                    else
                    {
                        throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + elementId + " cannot be moved.");
                    }
                    break;
            }
        }
    }

    public partial class CopyPasteOptions
    {
        /// <summary>
        /// The constructor is private in this stub, so no CopyPasteOptions can be made, unlike
        /// Revit, where CopyPasteOptions has a public constructor.
        /// </summary>
        private CopyPasteOptions() { }
    }
}

namespace Autodesk.Revit.Creation
{
    /// <summary>Makes elements in a project document; every call needs an open transaction.</summary>
    public partial class Document
    {
        private readonly Autodesk.Revit.DB.Document document;

        internal Document(Autodesk.Revit.DB.Document document)
        {
            this.document = document;
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) =>
            NewFamilyInstance(location, symbol, null, null, structuralType);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType) =>
            NewFamilyInstance(location, symbol, null, level, structuralType);

        /// <summary>Places an instance of the (active) symbol at the point, hosted by the host when one is given.</summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, StructuralType structuralType)
        {
            document.CheckModifiable();
            if (!symbol.IsActive)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The symbol is not active.");
            }
            var instance = new FamilyInstance(symbol) { Location = new LocationPoint(location), Host = host };
            if (level != null)
            {
                instance.LevelId = level.Id;
            }
            return document.AddElement(instance);
        }

        /// <summary>Draws room separation lines (on the view's level) along the curves.</summary>
        public ModelCurveArray NewRoomBoundaryLines(SketchPlane sketchPlane, CurveArray curves, View view)
        {
            document.CheckModifiable();
            if (sketchPlane == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A sketch plane is needed.");
            }
            var lines = new ModelCurveArray();
            foreach (Curve curve in curves)
            {
                var line = new ModelCurve(curve, sketchPlane, true) { LevelId = view.GenLevel?.Id ?? ElementId.InvalidElementId };
                lines.Append(document.AddElement(line));
            }
            return lines;
        }

        /// <summary>
        /// Places a room on the level at the point. It is bounded by the smallest closed loop of the
        /// level's room separation lines (joined end to end) around the point; without one it is
        /// unbounded, with area 0.
        /// </summary>
        public Room NewRoom(Level level, UV point)
        {
            document.CheckModifiable();
            XYZ at = new XYZ(point.U, point.V, level.Elevation);
            // In this stub only room separation lines on the level bound the new room, while Revit
            // also bounds rooms by walls and other room-bounding elements.
            List<ModelCurve> lines = document.Elements.OfType<ModelCurve>().Where(c => c.IsRoomBounding && c.LevelId == level.Id).ToList();
            List<ModelCurve> best = null;
            double bestArea = double.MaxValue;
            foreach (List<ModelCurve> loop in ClosedLoops(lines))
            {
                List<Curve> curves = loop.Select(c => c.GeometryCurve).ToList();
                double area = SpatialElement.LoopArea(curves);
                if (area < bestArea && SpatialElement.Inside(SpatialElement.Polygon(curves), at))
                {
                    best = loop;
                    bestArea = area;
                }
            }
            var boundary = new List<IEnumerable<BoundarySegment>>();
            if (best != null)
            {
                boundary.Add(best.Select(c => new BoundarySegment(c.GeometryCurve, c.Id)));
            }
            int number = document.Elements.OfType<Room>().Count() + 1;
            var room = new Room("Room " + number, boundary) { LevelId = level.Id, Location = new LocationPoint(at) };
            return document.AddElement(room);
        }

        /// <summary>Chains the curves end to end into the closed loops they form.</summary>
        private static IEnumerable<List<ModelCurve>> ClosedLoops(List<ModelCurve> curves)
        {
            const double tolerance = 1e-4;
            var unused = curves.Where(c => c.GeometryCurve.IsBound).ToList();
            while (unused.Count > 0)
            {
                ModelCurve first = unused[0];
                unused.RemoveAt(0);
                var loop = new List<ModelCurve> { first };
                XYZ start = first.GeometryCurve.GetEndPoint(0), current = first.GeometryCurve.GetEndPoint(1);
                while (current.DistanceTo(start) > tolerance)
                {
                    ModelCurve next = unused.FirstOrDefault(c => c.GeometryCurve.GetEndPoint(0).DistanceTo(current) <= tolerance
                        || c.GeometryCurve.GetEndPoint(1).DistanceTo(current) <= tolerance);
                    if (next == null)
                    {
                        break;
                    }
                    unused.Remove(next);
                    loop.Add(next);
                    Curve c2 = next.GeometryCurve;
                    current = c2.GetEndPoint(0).DistanceTo(current) <= tolerance ? c2.GetEndPoint(1) : c2.GetEndPoint(0);
                }
                if (current.DistanceTo(start) <= tolerance)
                {
                    yield return loop;
                }
            }
        }

        /// <summary>Groups the elements.</summary>
        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            document.CheckModifiable();
            int number = document.Elements.OfType<Group>().Count() + 1;
            return document.AddElement(new Group(elementIds, "Group " + number));
        }

        /// <summary>Cuts a rectangular opening in the wall between two opposite corners.</summary>
        public Opening NewOpening(Wall wall, XYZ pntStart, XYZ pntEnd)
        {
            document.CheckModifiable();
            return document.AddElement(new Opening(wall, pntStart, pntEnd));
        }
    }

    /// <summary>Makes elements in a family document; every call needs an open transaction.</summary>
    public partial class FamilyItemFactory
    {
        private readonly Autodesk.Revit.DB.Document document;

        internal FamilyItemFactory(Autodesk.Revit.DB.Document document)
        {
            this.document = document;
        }

        /// <summary>Extrudes the closed profiles on the sketch plane from 0 to extrusionEnd.</summary>
        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double extrusionEnd)
        {
            document.CheckModifiable();
            if (profile.IsEmpty || profile.Cast<CurveArray>().Any(a => a.IsEmpty))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is empty.");
            }
            return document.AddElement(new Extrusion(isSolid, profile, sketchPlane, extrusionEnd));
        }

        /// <summary>Locks the two references together with an alignment in the view.</summary>
        public Dimension NewAlignment(View view, Reference reference1, Reference reference2)
        {
            document.CheckModifiable();
            // This stub refuses only null references, while Revit also throws when the two
            // references cannot be aligned, such as faces that are not parallel.
            if (reference1 == null || reference2 == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("Two references are needed.");
            }
            return document.AddElement(new Dimension(view, reference1, reference2));
        }
    }

    public partial class Application
    {
        public Options NewGeometryOptions() => new Options();
    }
}
