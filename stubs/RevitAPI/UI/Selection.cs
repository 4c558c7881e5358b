// Stand-in for the Revit host UI API (not Revit): picks come from a queue the host (or a test) fills, playing the user.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Element, Face }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);

        bool AllowReference(Reference reference, XYZ position);
    }

    public partial class Selection
    {
        private readonly Document document;
        private List<ElementId> selected = new List<ElementId>();

        /// <summary>Host/test side: what the user picks next, in order: a Reference (PickObject) or a list of References (PickObjects). Empty: the user cancels.</summary>
        public static Queue<object> Picks { get; } = new Queue<object>();

        internal Selection(Document document)
        {
            this.document = document;
        }

        public void SetElementIds(ICollection<ElementId> elementIds) => selected = elementIds.ToList();

        private T Next<T>() where T : class
        {
            if (Picks.Count == 0 || !(Picks.Peek() is T))
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return (T)Picks.Dequeue();
        }

        private bool Allowed(Reference r, ObjectType type, ISelectionFilter filter)
        {
            Element e = document.GetElement(r.ElementId);
            if (e == null || (type == ObjectType.Face && !(r.GeometryObject is Face)))
                return false;
            return filter == null || (filter.AllowElement(e) && (type == ObjectType.Element || filter.AllowReference(r, r.GlobalPoint)));
        }

        public Reference PickObject(ObjectType objectType) => PickObject(objectType, "");

        /// <summary>The next queued reference; one the object type refuses cannot be picked.</summary>
        public Reference PickObject(ObjectType objectType, string statusPrompt)
        {
            Reference r = Next<Reference>();
            if (!Allowed(r, objectType, null))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The queued pick cannot be selected here.");
            return r;
        }

        public IList<Reference> PickObjects(ObjectType objectType) => PickObjects(objectType, null);

        /// <summary>The next queued list of references, keeping those the filter (and object type) allow.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter)
        {
            return Next<IEnumerable<Reference>>().Where(r => Allowed(r, objectType, selectionFilter)).ToList();
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class OperationCanceledException : ApplicationException
    {
        internal OperationCanceledException(string message) : base(message) { }
    }
}
