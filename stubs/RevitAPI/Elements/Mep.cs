// Stand-in for the Revit host API (not Revit): a plain in-memory model. Pipes, ducts and cable trays along their location lines, with a connector at each end.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class MEPCurve : Element
    {
        public Level ReferenceLevel => Document?.GetElement(LevelId) as Level;

        /// <summary>The connectors at the ends of the current location curve.</summary>
        public ConnectorManager ConnectorManager => new ConnectorManager(this);

        /// <summary>The diameter of a round pipe or duct (0 for a rectangular one).</summary>
        public double Diameter { get; }
    }

    public partial class ConnectorManager
    {
        internal ConnectorManager(MEPCurve owner)
        {
            Owner = owner;
            Connectors = new ConnectorSet(new[] { new Connector(this, 0), new Connector(this, 1) });
        }

        internal Element Owner { get; }

        public ConnectorSet Connectors { get; }
    }

    /// <summary>A connector at one end of an MEP curve.</summary>
    public partial class Connector
    {
        private readonly int end;

        internal Connector(ConnectorManager manager, int end)
        {
            ConnectorManager = manager;
            this.end = end;
        }

        public ConnectorManager ConnectorManager { get; }

        internal Element Owner => ConnectorManager.Owner;

        /// <summary>The current end point of the owner's location curve.</summary>
        public XYZ Origin => ((LocationCurve)Owner.Location).Curve.GetEndPoint(end);
    }

    public partial class ConnectorSet
    {
        private readonly List<Connector> items;

        internal ConnectorSet(IEnumerable<Connector> connectors)
        {
            items = connectors.ToList();
        }

        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(items);
    }

    public partial class ConnectorSetIterator
    {
        private readonly List<Connector> items;
        private int index = -1;

        internal ConnectorSetIterator(List<Connector> items)
        {
            this.items = items;
        }

        public object Current => items[index];

        public bool MoveNext() => ++index < items.Count;
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public partial class Pipe : MEPCurve
    {
        private Pipe()
        {
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Duct : MEPCurve
    {
        private Duct()
        {
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public partial class CableTray : MEPCurve
    {
        private CableTray()
        {
        }
    }

    public partial class CableTrayType : ElementType
    {
        private CableTrayType()
        {
        }
    }
}
