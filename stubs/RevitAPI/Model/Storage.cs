// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>A named data layout that elements can carry entities of; none is registered here.</summary>
    public partial class Schema
    {
        private Schema() { }

        public Guid GUID { get; }

        public string SchemaName { get; }

        public static IList<Schema> ListSchemas() => new List<Schema>();
    }

    /// <summary>The data of one schema on one element (Schema is null for an empty entity).</summary>
    public partial class Entity
    {
        internal Entity() { }

        public Schema Schema { get; }
    }
}

namespace Autodesk.Revit.DB
{
    using Autodesk.Revit.DB.ExtensibleStorage;

    public partial class Element
    {
        /// <summary>The element's entity of the schema: an empty entity, as no element carries any here.</summary>
        public Entity GetEntity(Schema schema) => new Entity();
    }
}

namespace Autodesk.Revit.DB.Events
{
    /// <summary>What a committed transaction added.</summary>
    public partial class DocumentChangedEventArgs : EventArgs
    {
        private readonly List<ElementId> added;

        internal DocumentChangedEventArgs(IEnumerable<ElementId> added)
        {
            this.added = added.ToList();
        }

        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
    }
}

namespace Autodesk.Revit.DB.ExternalService
{
    /// <summary>The host's registry of external services (no service is registered in this stand-in).</summary>
    public static partial class ExternalServiceRegistry
    {
    }
}
