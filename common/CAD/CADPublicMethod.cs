using System.Collections.Generic;
using Autodesk.Revit.DB;
using ObnoRex.Common.Entity.CAD;

namespace ObnoRex.CADMonomer
{
    /// <summary>
    /// Turns drawing geometry (millimetres) into model geometry (feet) placed by the import's transform.
    /// </summary>
    public static class CADPublicMethod
    {
        private const double MillimetresPerFoot = 304.8;

        /// <summary>
        /// Shortest curve the model accepts (feet).
        /// </summary>
        private const double ShortCurveTolerance = 1.0 / 256;

        /// <summary>
        /// A drawing point in the model: millimetres to feet, then through the import's transform
        /// (none = identity). Without keepZ the point is laid on the plane Z = 0.
        /// </summary>
        public static XYZ CADLocationCovert(XYZ point, Transform transform, bool keepZ = true)
        {
            XYZ result = new XYZ(point.X / MillimetresPerFoot, point.Y / MillimetresPerFoot, point.Z / MillimetresPerFoot);
            if (transform != null)
            {
                result = transform.OfPoint(result);
            }
            return keepZ ? result : new XYZ(result.X, result.Y, 0);
        }

        /// <summary>
        /// Model lines and arcs of the drawing curves; curves too short for the model are left out.
        /// </summary>
        public static List<Curve> ToRvtCurve(List<CADModel> models, Transform transform, bool keepZ = true)
        {
            List<Curve> curves = new List<Curve>();
            foreach (CADModel model in models)
            {
                XYZ start = Covert(model.StartPoint, transform, keepZ);
                XYZ end = Covert(model.EndPoint, transform, keepZ);
                if (start.DistanceTo(end) < ShortCurveTolerance)
                {
                    continue;
                }
                if (model.MidPoint == null)
                {
                    curves.Add(Line.CreateBound(start, end));
                }
                else
                {
                    curves.Add(Arc.Create(start, end, Covert(model.MidPoint, transform, keepZ)));
                }
            }
            return curves;
        }

        private static XYZ Covert(CADPoint point, Transform transform, bool keepZ)
        {
            return CADLocationCovert(new XYZ(point.X, point.Y, point.Z), transform, keepZ);
        }
    }
}
