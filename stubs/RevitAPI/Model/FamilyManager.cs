// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>The types and parameters of a family document.</summary>
    public partial class FamilyManager
    {
        private readonly Document document;
        private readonly List<FamilyType> types = new List<FamilyType>();
        private readonly List<FamilyParameter> parameters = new List<FamilyParameter>();
        private FamilyType current;

        internal FamilyManager(Document document)
        {
            this.document = document;
        }

        internal IEnumerable<FamilyType> Types => types;

        public FamilyType CurrentType => current;

        public FamilyParameterSet Parameters => new FamilyParameterSet(parameters);

        /// <summary>The parameters in their order (a new list).</summary>
        public IList<FamilyParameter> GetParameters() => parameters.ToList();

        /// <summary>Adds a type (with the current type's values) and makes it current.</summary>
        public FamilyType NewType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName) || types.Any(t => t.Name == typeName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type name \"" + typeName + "\" is already in use.");
            var type = new FamilyType(typeName, current);
            Change(() => { types.Add(type); current = type; });
            return type;
        }

        public FamilyParameter AddParameter(string parameterName, BuiltInParameterGroup parameterGroup, ParameterType parameterType, bool isInstance)
        {
            if (parameterType == ParameterType.Invalid || parameterGroup == BuiltInParameterGroup.INVALID)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter type or group is invalid.");
            if (string.IsNullOrEmpty(parameterName) || parameters.Any(p => p.Definition.Name == parameterName))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter name \"" + parameterName + "\" is already in use.");
            document.CheckModifiable();
            var definition = new InternalDefinition(new PlainDefinition(parameterName, parameterType), ElementId.InvalidElementId) { ParameterGroup = parameterGroup };
            return Add(definition, isInstance);
        }

        private FamilyParameter Add(InternalDefinition definition, bool isInstance)
        {
            ParameterElement element = document.AddElement(new ParameterElement(definition));
            definition.Id = element.Id;
            var p = new FamilyParameter(definition, isInstance);
            Change(() => parameters.Add(p));
            return p;
        }

        /// <summary>The element parameter takes the family parameter's value from now on.</summary>
        public void AssociateElementParameterToFamilyParameter(Parameter elementParameter, FamilyParameter familyParameter)
        {
            if (elementParameter.Element?.Document != document || (familyParameter != null && familyParameter.StorageType != elementParameter.StorageType))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameters cannot be associated.");
            Parameter p = elementParameter;
            FamilyParameter old = p.Associated;
            Change(() => p.Associated = familyParameter);
            document.Record(() => p.Associated = old);
            if (familyParameter != null && current != null && current.Values.TryGetValue(familyParameter, out object v))
                p.SetObject(v);
        }

        /// <summary>Puts the parameters in the given order (it must hold each parameter once).</summary>
        public void ReorderParameters(IList<FamilyParameter> parametersInNewOrder)
        {
            if (parametersInNewOrder.Count != parameters.Count || parametersInNewOrder.Distinct().Count() != parameters.Count || parametersInNewOrder.Any(p => !parameters.Contains(p)))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The list must hold every family parameter exactly once.");
            List<FamilyParameter> order = parametersInNewOrder.ToList();
            Change(() => { parameters.Clear(); parameters.AddRange(order); });
        }

        /// <summary>
        /// Only string and double setters exist in this stub, while Revit also has integer and
        /// ElementId overloads.
        /// </summary>
        public void Set(FamilyParameter familyParameter, string value) => SetValue(familyParameter, StorageType.String, value);

        public void Set(FamilyParameter familyParameter, double value) => SetValue(familyParameter, StorageType.Double, value);

        /// <summary>Writes the value into the current type.</summary>
        private void SetValue(FamilyParameter p, StorageType type, object value)
        {
            if (p == null || !parameters.Contains(p))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The family parameter is not in this family.");
            if (current == null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The family has no current type.");
            if (p.StorageType != type)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The value does not fit the parameter's storage type " + p.StorageType + ".");
            FamilyType type0 = current;
            Change(() => type0.Values[p] = value);
            foreach (Parameter a in document.Elements.SelectMany(e => e.AllParameters()).Where(x => x.Associated == p).ToList())
                a.SetObject(value);
        }

        /// <summary>Runs a change inside the document's transaction, keeping its undo step.</summary>
        private void Change(Action change)
        {
            document.CheckModifiable();
            var oldTypes = types.ToList();
            var oldParameters = parameters.ToList();
            FamilyType oldCurrent = current;
            var oldValues = types.ToDictionary(t => t, t => new Dictionary<FamilyParameter, object>(t.Values));
            document.Record(() =>
            {
                types.Clear();
                types.AddRange(oldTypes);
                parameters.Clear();
                parameters.AddRange(oldParameters);
                current = oldCurrent;
                foreach (var kv in oldValues)
                {
                    kv.Key.Values.Clear();
                    foreach (var v in kv.Value)
                        kv.Key.Values[v.Key] = v.Value;
                }
            });
            change();
        }

        /// <summary>A family made in a project: one type per symbol.</summary>
        internal void Fill(Family family, Document project)
        {
            foreach (FamilySymbol s in family.GetFamilySymbolIds().Select(project.GetElement).OfType<FamilySymbol>())
                types.Add(current = new FamilyType(s.Name, null));
        }

        /// <summary>Gives the symbol the type's values of the type parameters.</summary>
        internal void CopyValues(FamilyType type, FamilySymbol symbol)
        {
            foreach (FamilyParameter p in parameters.Where(x => !x.IsInstance))
            {
                Parameter target = symbol.LookupParameter(p.Definition.Name) ?? symbol.AddParameter(p.Definition.Name, p.StorageType);
                if (type.Values.TryGetValue(p, out object v))
                    target.SetObject(v);
            }
        }
    }

    /// <summary>A definition made inside a family (not from the shared-parameter file).</summary>
    internal class PlainDefinition : Definition
    {
        internal PlainDefinition(string name, ParameterType type)
        {
            Name = name;
            ParameterType = type;
        }
    }

    public partial class FamilyParameter
    {
        internal FamilyParameter(InternalDefinition definition, bool isInstance)
        {
            Definition = definition;
            IsInstance = isInstance;
        }

        public InternalDefinition Definition { get; }

        public bool IsInstance { get; }

        internal StorageType StorageType => Definition.StorageType;

        public ElementId Id => Definition.Id;

    }

    public partial class FamilyType
    {
        internal readonly Dictionary<FamilyParameter, object> Values = new Dictionary<FamilyParameter, object>();

        internal FamilyType(string name, FamilyType copyFrom)
        {
            Name = name;
            if (copyFrom != null)
            {
                foreach (var kv in copyFrom.Values)
                    Values[kv.Key] = kv.Value;
            }
        }

        public string Name { get; }

        public string AsString(FamilyParameter p) => Values.TryGetValue(p, out object v) ? v as string : null;

        public double? AsDouble(FamilyParameter p) => Values.TryGetValue(p, out object v) && v is double d ? d : (double?)null;

        /// <summary>
        /// The stored value is written as plain invariant-culture text with no units, unlike Revit,
        /// which formats it with the document's display units.
        /// </summary>
        public string AsValueString(FamilyParameter p) => Values.TryGetValue(p, out object v) ? Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture) : null;
    }

    public partial class FamilyParameterSet : IEnumerable<FamilyParameter>
    {
        private readonly List<FamilyParameter> items;

        internal FamilyParameterSet(IEnumerable<FamilyParameter> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<FamilyParameter> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
