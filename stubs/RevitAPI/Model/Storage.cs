// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    /// <summary>A named data layout that elements can carry entities of.</summary>
    public partial class Schema
    {
        private static readonly List<Schema> schemas = new List<Schema>();

        /// <summary>Model building: registers a schema (its GUID must be new).</summary>
        public Schema(Guid guid, string schemaName)
        {
            if (schemas.Any(s => s.GUID == guid))
                throw new Autodesk.Revit.Exceptions.ArgumentException("A schema with GUID " + guid + " already exists.");
            GUID = guid;
            SchemaName = schemaName;
            schemas.Add(this);
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        public static IList<Schema> ListSchemas() => schemas.ToList();
    }

    /// <summary>The data of one schema on one element (Schema is null for an empty entity).</summary>
    public partial class Entity
    {
        public Entity() { }

        public Entity(Schema schema)
        {
            Schema = schema;
        }

        public Schema Schema { get; }
    }
}

namespace Autodesk.Revit.DB
{
    using Autodesk.Revit.DB.ExtensibleStorage;

    public partial class Element
    {
        private readonly Dictionary<Schema, Entity> entities = new Dictionary<Schema, Entity>();

        /// <summary>The element's entity of the schema, or an empty entity when it has none.</summary>
        public Entity GetEntity(Schema schema) => entities.TryGetValue(schema, out Entity e) ? e : new Entity();

        public void SetEntity(Entity entity)
        {
            if (entity?.Schema == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The entity has no schema.");
            Document?.CheckModifiable();
            entities[entity.Schema] = entity;
        }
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
