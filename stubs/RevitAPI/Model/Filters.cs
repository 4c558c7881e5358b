// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class ElementFilter
    {
        internal abstract bool PassesFilter(Element element);

    }

    public abstract partial class ElementSlowFilter : ElementFilter
    {
    }

    /// <summary>Elements of the class or a subclass of it.</summary>
    public partial class ElementClassFilter : ElementFilter
    {
        private readonly Type type;
        private readonly bool inverted;

        public ElementClassFilter(Type type) : this(type, false) { }

        internal ElementClassFilter(Type type, bool inverted)
        {
            if (type == null || !typeof(Element).IsAssignableFrom(type))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type must be an element class.");
            this.type = type;
            this.inverted = inverted;
        }

        /// <summary>
        /// Any Element subclass is accepted here; Revit's ElementClassFilter throws for some API
        /// subclasses that are not native element classes, such as Room, so those types pass in
        /// this stub but not in Revit.
        /// </summary>
        internal override bool PassesFilter(Element element) => type.IsInstanceOfType(element) != inverted;
    }

    public partial class ElementCategoryFilter : ElementFilter
    {
        private readonly ElementId categoryId;
        private readonly bool inverted;

        internal ElementCategoryFilter(BuiltInCategory category) : this(new ElementId(category), false) { }

        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }

        internal ElementCategoryFilter(ElementId categoryId, bool inverted)
        {
            this.categoryId = categoryId;
            this.inverted = inverted;
        }

        internal override bool PassesFilter(Element element) => (element.Category?.Id == categoryId) != inverted;
    }

    public partial class LogicalOrFilter : ElementFilter
    {
        private readonly List<ElementFilter> filters;

        public LogicalOrFilter(IList<ElementFilter> filters)
        {
            if (filters == null || filters.Count == 0)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The filter list is empty.");
            this.filters = filters.ToList();
        }

        internal override bool PassesFilter(Element element) => filters.Any(f => f.PassesFilter(element));
    }

    /// <summary>Collects the document's elements (or those seen in a view) that pass every filter applied.</summary>
    public partial class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly List<Func<Element, bool>> filters = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document)
        {
            this.document = document;
        }

        /// <summary>The elements seen in the view: not types, not hidden there, on the view's level when it has one.</summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            View view = document.GetElement(viewId) as View;
            if (view == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The id " + viewId + " is not a view.");
            filters.Add(e => view.Shows(e));
        }

        private FilteredElementCollector Add(Func<Element, bool> filter)
        {
            filters.Add(filter);
            return this;
        }

        public FilteredElementCollector OfClass(Type type) => WherePasses(new ElementClassFilter(type));

        public FilteredElementCollector OfCategory(BuiltInCategory category) => WherePasses(new ElementCategoryFilter(category));

        public FilteredElementCollector WherePasses(ElementFilter filter) => Add(filter.PassesFilter);

        public FilteredElementCollector WhereElementIsNotElementType() => Add(e => !(e is ElementType));

        private IEnumerable<Element> Passing() => document.Elements.Where(e => filters.All(f => f(e)));

        internal IList<Element> ToElements() => Passing().ToList();

        public IEnumerator<Element> GetEnumerator() => Passing().GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class View
    {
        /// <summary>Whether the element is drawn in this view: an instance (not a type, view or project-wide element), on this view's level when it has one.</summary>
        internal virtual bool Shows(Element e)
        {
            if (e is ElementType || e is View || e is ParameterElement || e is Family || e is ProjectInfo || e is Level || e == this)
                return false;
            // Visibility here depends only on the element's kind and level id; Revit's view
            // collector returns what the view actually displays, going by view range, crop region
            // and hidden or filtered state.
            return GenLevel == null || e.LevelId == ElementId.InvalidElementId || e.LevelId == GenLevel.Id;
        }
    }
}
