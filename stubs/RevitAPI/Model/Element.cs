// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        private List<Parameter> own = new List<Parameter>();
        internal Dictionary<Definition, Parameter> bound = new Dictionary<Definition, Parameter>();
        private BuiltInCategory? builtInCategory;
        private Category category;
        internal string name = "";

        protected Element() { }

        /// <summary>An element of the given category and name (add it with Document.AddElement).</summary>
        internal Element(BuiltInCategory category, string name)
        {
            builtInCategory = category;
            this.name = name ?? "";
        }

        public ElementId Id { get; internal set; } = ElementId.InvalidElementId;

        public Document Document { get; internal set; }

        public virtual string Name
        {
            get => name;
            set
            {
                Document?.CheckModifiable();
                string old = name;
                Document?.Record(() => name = old);
                name = value ?? "";
            }
        }

        public Category Category
        {
            get
            {
                if (category == null && builtInCategory.HasValue)
                    category = Categories.Standard.get_Item(builtInCategory.Value);
                return category;
            }
            internal set
            {
                category = value;
                builtInCategory = value == null ? (BuiltInCategory?)null : (BuiltInCategory)value.Id.IntegerValue;
            }
        }

        /// <summary>The type's id (ElementId.InvalidElementId when the element has no type).</summary>
        internal ElementId TypeId { get; set; } = ElementId.InvalidElementId;

        /// <summary>The element's level (settable for model building).</summary>
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;

        public ElementId GetTypeId() => TypeId;

        internal virtual ElementId ChangeTypeId(ElementId typeId)
        {
            Document?.CheckModifiable();
            ElementId old = TypeId;
            Document?.Record(() => TypeId = old);
            TypeId = typeId;
            return typeId;
        }

        /// <summary>Adds a plain (non-shared) parameter to this element and returns it.</summary>
        internal Parameter AddParameter(string name, StorageType storageType, object value = null)
        {
            return AddParameter(new InternalDefinition(name, storageType), value);
        }

        /// <summary>Adds a built-in parameter to this element and returns it.</summary>
        internal Parameter AddParameter(BuiltInParameter parameter, StorageType storageType, object value = null)
        {
            return AddParameter(new InternalDefinition(parameter.ToString(), storageType) { BuiltInParameter = parameter }, value);
        }

        internal Parameter AddParameter(Definition definition, object value)
        {
            var p = new Parameter(this, definition);
            if (value != null)
                p.SetObject(value);
            own.Add(p);
            return p;
        }

        internal IEnumerable<Parameter> AllParameters()
        {
            return Document == null ? own : own.Concat(Document.ParameterBindings.For(this));
        }

        public ParameterSet Parameters
        {
            get
            {
                var set = new ParameterSet();
                foreach (Parameter p in AllParameters())
                    set.Insert(p);
                return set;
            }
        }

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);

        public IList<Parameter> GetParameters(string name) => AllParameters().Where(p => p.Definition.Name == name).ToList();

        public Parameter get_Parameter(BuiltInParameter parameter)
        {
            return AllParameters().FirstOrDefault(p => (p.Definition as InternalDefinition)?.BuiltInParameter == parameter);
        }

        /// <summary>A copy of this element (its parameter values included) added to the target document; a type missing there is copied too.</summary>
        internal Element CopyInto(Document target)
        {
            target.CheckModifiable();
            var copy = (Element)MemberwiseClone();
            copy.Id = ElementId.InvalidElementId;
            copy.Document = null;
            copy.own = own.Select(p => p.CopyFor(copy)).ToList();
            copy.bound = bound.ToDictionary(kv => kv.Key, kv => kv.Value.CopyFor(copy));
            if (target != Document && Document?.GetElement(TypeId) is Element type)
            {
                Element same = target.Elements.FirstOrDefault(e => e.GetType() == type.GetType() && e.Name == type.Name);
                copy.TypeId = (same ?? type.CopyInto(target)).Id;
            }
            CopyGeometry(copy);
            return target.AddElement(copy);
        }

        /// <summary>Gives the copy its own location and geometry (written with them).</summary>
        partial void CopyGeometry(Element copy);

    }

    public partial class ElementType : Element
    {
        protected ElementType() { }

        protected ElementType(BuiltInCategory category, string name) : base(category, name) { }

        /// <summary>A copy of this type (same class, category and parameter values) under a new name.</summary>
        public virtual ElementType Duplicate(string name)
        {
            if (Document == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The type is not in a document.");
            if (string.IsNullOrEmpty(name) || Document.Elements.Any(e => e.Name == name && SharesNamesWith(e)))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The name \"" + name + "\" is already in use.");
            var copy = (ElementType)CopyInto(Document);
            copy.name = name;
            return copy;
        }

        /// <summary>True when the other element's name would clash with this type's: same class and category.</summary>
        internal virtual bool SharesNamesWith(Element other) => other.GetType() == GetType() && other.Category?.Id == Category?.Id;
    }
}
