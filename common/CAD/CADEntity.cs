using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace ObnoRex.Common.Entity.CAD
{
    /// <summary>
    /// A layer of an imported drawing as the user picked it: the import, the layer's category and
    /// graphics style, the import's geometry and the transform that places drawing geometry in the model.
    /// </summary>
    public class LayerEntity
    {
        public ElementId cadId { get; set; }
        public Category CADCategory { get; set; }
        public string LayerName { get; set; }
        public ElementId GStyleId { get; set; }
        public GeometryElement Geometry { get; set; }
        public View view { get; set; }
        public Transform Transform { get; set; }
    }

    /// <summary>
    /// A point in drawing coordinates (millimetres).
    /// </summary>
    public class CADPoint
    {
        public CADPoint(double x, double y, double z)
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
    /// What one layer of a drawing holds: its texts, curves and block references.
    /// </summary>
    public class Model
    {
        public string LayerName { get; set; }
        public List<CADTextTag> CADTextTags { get; } = new List<CADTextTag>();
        public List<CADModel> CADModels { get; } = new List<CADModel>();
        public List<Block_Base> Block_Bases { get; } = new List<Block_Base>();
    }

    /// <summary>
    /// One curve of a layer: a straight segment, or an arc through MidPoint when that is set.
    /// </summary>
    public class CADModel
    {
        public CADPoint StartPoint { get; set; }
        public CADPoint EndPoint { get; set; }
        public CADPoint MidPoint { get; set; }
    }

    /// <summary>
    /// A text of a layer at its insertion point.
    /// </summary>
    public class CADTextTag
    {
        public string Text { get; set; }
        public CADPoint Location { get; set; }
    }

    /// <summary>
    /// A block reference: insertion point, scale factors along the block's X, Y and Z, and rotation in radians.
    /// </summary>
    public class Block_Base
    {
        public CADPoint location { get; set; }
        public double Proportion_X { get; set; }
        public double Proportion_Y { get; set; }
        public double Proportion_Z { get; set; }
        public double Rotation { get; set; }
    }
}
