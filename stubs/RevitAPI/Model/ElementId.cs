// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;

namespace Autodesk.Revit.DB
{
    public partial class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1);

        public ElementId(int id) { IntegerValue = id; }

        public ElementId(BuiltInCategory category) { IntegerValue = (int)category; }

        public int IntegerValue { get; }

        public bool Equals(ElementId other) => !(other is null) && other.IntegerValue == IntegerValue;

        public override bool Equals(object obj) => Equals(obj as ElementId);

        public override int GetHashCode() => IntegerValue;

        public int CompareTo(ElementId other) => IntegerValue.CompareTo(other.IntegerValue);

        public override string ToString() => IntegerValue.ToString();

        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }
}
