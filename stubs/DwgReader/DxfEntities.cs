// Stand-in for the drawing (DWG) reading engine, not a DWG reader: the entities it gives, read from the drawing's DXF text form.
using System.Collections.Generic;

namespace DwgReader
{
    /// <summary>
    /// A point in drawing coordinates (drawing units).
    /// </summary>
    public struct DxfPoint
    {
        internal DxfPoint(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }
    }

    /// <summary>
    /// An entity of the drawing's model space and the layer it lies on.
    /// </summary>
    public abstract class DxfEntity
    {
        public string Layer { get; set; }
    }

    public class DxfLine : DxfEntity
    {
        public DxfPoint Start { get; set; }
        public DxfPoint End { get; set; }
    }

    /// <summary>
    /// Arc running counter-clockwise from StartAngle to EndAngle (degrees).
    /// </summary>
    public class DxfArc : DxfEntity
    {
        public DxfPoint Center { get; set; }
        public double Radius { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
    }

    /// <summary>
    /// LWPOLYLINE or POLYLINE: Bulges[i] bends the segment from vertex i to the next one
    /// (0 = straight, tan of a quarter of the arc angle, positive = counter-clockwise).
    /// </summary>
    public class DxfPolyline : DxfEntity
    {
        public List<DxfPoint> Vertices { get; } = new List<DxfPoint>();
        public List<double> Bulges { get; } = new List<double>();
        public bool Closed { get; set; }
    }

    /// <summary>
    /// TEXT or MTEXT: the text without formatting codes, at its insertion (or alignment) point.
    /// </summary>
    public class DxfText : DxfEntity
    {
        public string Text { get; set; }
        public DxfPoint Position { get; set; }
    }

    /// <summary>
    /// A block reference: insertion point, scale factors and rotation (degrees).
    /// </summary>
    public class DxfInsert : DxfEntity
    {
        public DxfPoint Position { get; set; }
        public double ScaleX { get; set; } = 1;
        public double ScaleY { get; set; } = 1;
        public double ScaleZ { get; set; } = 1;
        public double Rotation { get; set; }
    }
}
