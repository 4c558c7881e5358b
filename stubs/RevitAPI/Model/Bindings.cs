// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class Binding
    {
    }

    public abstract partial class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories)
        {
            Categories = categories ?? new CategorySet();
        }

        public CategorySet Categories { get; }
    }

    /// <summary>Binds a parameter to the instances of its categories.</summary>
    public partial class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>Binds a parameter to the types of its categories.</summary>
    public partial class TypeBinding : ElementBinding
    {
        internal TypeBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The project's parameter element; deleting it removes the parameter from the project.</summary>
    public partial class ParameterElement : Element
    {
        internal ParameterElement(InternalDefinition definition)
        {
            Definition = definition;
            Name = definition.Name;
        }

        internal InternalDefinition Definition { get; }
    }

    /// <summary>The document's parameter bindings: definition -> binding; every bound element carries the parameter.</summary>
    public partial class BindingMap
    {
        private readonly Document document;
        private readonly List<KeyValuePair<InternalDefinition, Binding>> entries = new List<KeyValuePair<InternalDefinition, Binding>>();

        internal BindingMap(Document document)
        {
            this.document = document;
        }

        private int IndexOf(Definition key)
        {
            return entries.FindIndex(e => e.Key == key || e.Key.Source == key
                || (key is ExternalDefinition x && e.Key.Source is ExternalDefinition s && s.GUID == x.GUID));
        }

        public bool Contains(Definition key) => IndexOf(key) >= 0;

        public Binding this[Definition key]
        {
            get
            {
                int i = IndexOf(key);
                return i < 0 ? null : entries[i].Value;
            }
        }

        /// <summary>Adds the parameter to the project (false when it is already bound or its name is taken).</summary>
        public bool Insert(Definition key, Binding binding, BuiltInParameterGroup group)
        {
            document.CheckModifiable();
            if (binding == null || Contains(key) || entries.Any(e => e.Key.Name == key.Name))
                return false;
            var definition = new InternalDefinition(key, ElementId.InvalidElementId) { ParameterGroup = group };
            var owner = new ParameterElement(definition);
            document.AddElement(owner);
            definition.Id = owner.Id;
            Put(entries.Count, new KeyValuePair<InternalDefinition, Binding>(definition, binding));
            return true;
        }

        /// <summary>Replaces the binding, keeping the parameter's group (a new one goes to INVALID, the "Other" group).</summary>
        public bool ReInsert(Definition key, Binding binding)
        {
            int i = IndexOf(key);
            return ReInsert(key, binding, i < 0 ? BuiltInParameterGroup.INVALID : entries[i].Key.ParameterGroup);
        }

        /// <summary>Replaces the binding of a bound parameter (inserts it when not bound yet).</summary>
        public bool ReInsert(Definition key, Binding binding, BuiltInParameterGroup group)
        {
            int i = IndexOf(key);
            if (i < 0)
                return Insert(key, binding, group);
            document.CheckModifiable();
            InternalDefinition definition = entries[i].Key;
            BuiltInParameterGroup oldGroup = definition.ParameterGroup;
            KeyValuePair<InternalDefinition, Binding> old = entries[i];
            entries[i] = new KeyValuePair<InternalDefinition, Binding>(definition, binding);
            definition.ParameterGroup = group;
            document.Record(() => { entries[i] = old; definition.ParameterGroup = oldGroup; });
            return true;
        }

        private void Put(int index, KeyValuePair<InternalDefinition, Binding> entry)
        {
            entries.Insert(index, entry);
            document.Record(() => entries.Remove(entry));
        }

        /// <summary>Drops the binding of a deleted parameter element.</summary>
        internal void Forget(InternalDefinition definition)
        {
            int i = entries.FindIndex(e => e.Key == definition);
            if (i < 0)
                return;
            KeyValuePair<InternalDefinition, Binding> entry = entries[i];
            entries.RemoveAt(i);
            document.Record(() => entries.Insert(i, entry));
        }

        /// <summary>The parameters bound to the element's category (made on first use; values stay with the element); a family itself carries none.</summary>
        internal IEnumerable<Parameter> For(Element element)
        {
            Category category = element is Family ? null : element.Category;
            bool isType = element is ElementType;
            foreach (KeyValuePair<InternalDefinition, Binding> e in entries.ToList())
            {
                if (category == null || (e.Value is TypeBinding) != isType || !((ElementBinding)e.Value).Categories.Contains(category))
                    continue;
                if (!element.bound.TryGetValue(e.Key, out Parameter p))
                    element.bound.Add(e.Key, p = new Parameter(element, e.Key));
                yield return p;
            }
        }
    }
}
