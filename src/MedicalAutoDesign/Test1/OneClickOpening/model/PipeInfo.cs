/*
 * Holds one intersection record: the point, the element that meets the wall, and the wall itself.
 * The constructor sets all three, and each stays writable afterwards.
 */
using Autodesk.Revit.DB;

namespace MedicalAutoDesign.Test1.OneClickOpening.model
{
    public class PipeInfo
    {

        public PipeInfo(XYZ intersection, Element element, Wall wall)
        {
            this.intersection = intersection;
            this.element = element;
            this.wall = wall;
        }

        public XYZ intersection { get; set; } = null;
        public Element element { get; set; } = null;
        public Wall wall { get; set; } = null;
    }
}
