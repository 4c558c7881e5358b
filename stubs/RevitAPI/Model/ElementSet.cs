// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class ElementSet : IEnumerable<Element>
    {
        private readonly List<Element> items = new List<Element>();

        public IEnumerator<Element> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
