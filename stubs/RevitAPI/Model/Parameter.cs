// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Autodesk.Revit.DB
{
    public enum StorageType { None, Integer, Double, String, ElementId }

    public partial class Parameter
    {
        private object value;

        internal Parameter(Element element, Definition definition)
        {
            Element = element;
            Definition = definition;
        }

        internal Element Element { get; }

        /// <summary>The family parameter that drives this parameter (family documents).</summary>
        internal FamilyParameter Associated { get; set; }

        internal Parameter CopyFor(Element element) => new Parameter(element, Definition) { value = value };

        public Definition Definition { get; }

        public StorageType StorageType => Definition.StorageType;

        /// <summary>Whether the value is fixed (no parameter here is).</summary>
        public bool IsReadOnly { get; }

        /// <summary>The parameter's element in the document (shared/project parameters), else InvalidElementId.</summary>
        public ElementId Id => (Definition as InternalDefinition)?.Id ?? ElementId.InvalidElementId;

        public string AsString() => StorageType == StorageType.String ? (string)value : null;

        public int AsInteger() => value is int i ? i : 0;

        public double AsDouble() => value is double d ? d : 0;

        public ElementId AsElementId() => value as ElementId ?? ElementId.InvalidElementId;

        /// <summary>The value as the host shows it: a double (here always a length, kept in feet) in whole millimetres, an element by its name.</summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                // Every double is shown here as a length in whole millimetres, so 1 foot gives 305
                // (304.8 rounded); Revit formats the value by the parameter's kind and the
                // document's unit settings.
                case StorageType.Double: return Math.Round(AsDouble() * 304.8).ToString(CultureInfo.InvariantCulture);
                case StorageType.Integer: return AsInteger().ToString(CultureInfo.InvariantCulture);
                case StorageType.ElementId:
                    Element e = Element?.Document?.GetElement(AsElementId());
                    return e != null ? e.Name : AsElementId().ToString();
                default: return AsString();
            }
        }

        public bool Set(string v) => Store(StorageType.String, v);

        public bool Set(int v) => StorageType == StorageType.Double ? Store(StorageType.Double, (double)v) : Store(StorageType.Integer, v);

        public bool Set(double v) => Store(StorageType.Double, v);

        public bool Set(ElementId v) => Store(StorageType.ElementId, v);

        internal void SetObject(object v)
        {
            object old = value;
            Element?.Document?.Record(() => value = old);
            value = v is int i && StorageType == StorageType.Double ? (double)i : v;
        }

        private bool Store(StorageType type, object v)
        {
            if (type != StorageType)
                return false;
            Document doc = Element?.Document;
            doc?.CheckModifiable();
            object old = value;
            doc?.Record(() => value = old);
            value = v;
            return true;
        }
    }

    public partial class ParameterSet : IEnumerable<Parameter>
    {
        private readonly List<Parameter> items = new List<Parameter>();

        internal void Insert(Parameter p) => items.Add(p);

        public IEnumerator<Parameter> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public abstract partial class Definition
    {
        public string Name { get; protected set; }

        public ParameterType ParameterType { get; protected set; }

        public BuiltInParameterGroup ParameterGroup { get; internal set; } = BuiltInParameterGroup.INVALID;

        internal StorageType StorageType
        {
            get
            {
                switch (ParameterType)
                {
                    case ParameterType.Text:
                    case ParameterType.URL: return StorageType.String;
                    case ParameterType.Material: return StorageType.ElementId;
                    case ParameterType.Invalid: return storageType;
                    // Every type not named above stores a double here, whereas Revit stores Yes/No
                    // and integer parameters as Integer and family-type parameters as ElementId.
                    default: return StorageType.Double;
                }
            }
        }

        internal StorageType storageType = StorageType.None;
    }

    public partial class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, StorageType storageType)
        {
            Name = name;
            ParameterType = ParameterType.Invalid;
            this.storageType = storageType;
        }

        internal InternalDefinition(Definition source, ElementId id)
        {
            Name = source.Name;
            ParameterType = source.ParameterType;
            ParameterGroup = source.ParameterGroup;
            storageType = source.storageType;
            Source = source;
            Id = id;
        }

        internal BuiltInParameter BuiltInParameter { get; set; } = BuiltInParameter.INVALID;

        /// <summary>The definition this project parameter was made from (an ExternalDefinition for shared ones).</summary>
        internal Definition Source { get; }

        internal ElementId Id { get; set; } = ElementId.InvalidElementId;
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException
    {
        internal ApplicationException(string message) : base(message) { }
    }

    public partial class InvalidOperationException : ApplicationException
    {
        internal InvalidOperationException(string message) : base(message) { }
    }

    public partial class ArgumentException : ApplicationException
    {
        internal ArgumentException(string message) : base(message) { }
    }
}
