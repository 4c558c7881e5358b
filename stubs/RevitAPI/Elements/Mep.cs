// Stand-in for the Revit host API (not Revit): a plain in-memory model. Pipes, ducts and cable trays along their location lines, with a connector at each end.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract partial class MEPCurve : Element
    {
        protected MEPCurve(BuiltInCategory category, string name, Level level, Curve location) : base(category, name)
        {
            ReferenceLevelId = level?.Id ?? ElementId.InvalidElementId;
            LevelId = ReferenceLevelId;
            Location = new LocationCurve(location);
            ConnectorManager = new ConnectorManager(this);
        }

        private ElementId ReferenceLevelId { get; }

        public Level ReferenceLevel => Document?.GetElement(ReferenceLevelId) as Level;

        public ConnectorManager ConnectorManager { get; private set; }

        internal override void AfterCopy() => ConnectorManager = new ConnectorManager(this);

        /// <summary>The diameter of a round pipe or duct (0 for a rectangular one).</summary>
        public double Diameter { get; protected set; }
    }

    public partial class ConnectorManager
    {
        internal ConnectorManager(MEPCurve owner)
        {
            Owner = owner;
            Connectors = new ConnectorSet(new[] { new Connector(this, 0), new Connector(this, 1) });
        }

        public Element Owner { get; }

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

        public Element Owner => ConnectorManager.Owner;

        public int Id => end;

        /// <summary>The current end point of the owner's location curve.</summary>
        public XYZ Origin => ((LocationCurve)Owner.Location).Curve.GetEndPoint(end);
    }

    public partial class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> items;

        internal ConnectorSet(IEnumerable<Connector> connectors)
        {
            items = connectors.ToList();
        }

        public int Size => items.Count;

        public bool IsEmpty => items.Count == 0;

        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(items);

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class ConnectorSetIterator : IEnumerator
    {
        private readonly List<Connector> items;
        private int index = -1;

        internal ConnectorSetIterator(List<Connector> items)
        {
            this.items = items;
        }

        public object Current => items[index];

        public bool MoveNext() => ++index < items.Count;

        public void Reset() => index = -1;
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public partial class Pipe : MEPCurve
    {
        /// <summary>Model building: a pipe on the level along the line, of the diameter (feet).</summary>
        public Pipe(Level level, Line location, double diameter, string name = "Pipe") : base(BuiltInCategory.OST_PipeCurves, name, level, location)
        {
            Diameter = diameter;
        }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public partial class Duct : MEPCurve
    {
        /// <summary>Model building: a rectangular duct on the level along the line, of the width and height (feet).</summary>
        public Duct(Level level, Line location, double width, double height, string name = "Duct") : base(BuiltInCategory.OST_DuctCurves, name, level, location)
        {
            AddParameter(BuiltInParameter.RBS_CURVE_WIDTH_PARAM, StorageType.Double, width);
            AddParameter(BuiltInParameter.RBS_CURVE_HEIGHT_PARAM, StorageType.Double, height);
        }
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public partial class CableTray : MEPCurve
    {
        /// <summary>Model building: a cable tray on the level along the line, of the width and height (feet).</summary>
        public CableTray(Level level, Line location, double width, double height, string name = "Cable Tray") : base(BuiltInCategory.OST_CableTray, name, level, location)
        {
            AddParameter(BuiltInParameter.RBS_CABLETRAY_WIDTH_PARAM, StorageType.Double, width);
            AddParameter(BuiltInParameter.RBS_CABLETRAY_HEIGHT_PARAM, StorageType.Double, height);
        }
    }

    public partial class CableTrayType : ElementType
    {
    }
}
