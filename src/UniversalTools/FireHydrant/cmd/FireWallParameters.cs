/*
 * Plain data holders for wall and point geometry. FireWallParameters carries one of two shapes of
 * record. The first is a wall record: an id, lists of end points and inflection points, and
 * optionally two single end points. The second is a point record: a point, an intersecting-circle
 * point, the related wall ids and optionally the last intersecting-circle point. Properties a
 * constructor does not take stay null. RevitWall stores a wall id with start, end and middle
 * WallPoints and an optional curve, and WallPoint pairs a location with a PointType.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace UniversalTools.FireHydrant.cmd
{
    public class FireWallParameters
    {
        public FireWallParameters() { }
        public FireWallParameters(ElementId wallId, List<XYZ> endpoint, List<XYZ> inflectionPoint, XYZ endPoint1, XYZ endPoint2)
        {
            WallId = wallId;
            Endpoint = endpoint;
            InflectionPoint = inflectionPoint;
            EndPoint1 = endPoint1;
            EndPoint2 = endPoint2;
        }
        public FireWallParameters(ElementId wallId, List<XYZ> endpoint, List<XYZ> inflectionPoint)
        {
            WallId = wallId;
            Endpoint = endpoint;
            InflectionPoint = inflectionPoint;
        }
        public FireWallParameters(XYZ point, XYZ intersectingCircle, List<ElementId> wallIds)
        {
            IntersectingCircle = intersectingCircle;
            Point = point;
            WallIds = wallIds;
        }
        /// <summary>
        /// Same as the three-argument form, plus the last intersecting-circle point.
        /// </summary>
        public FireWallParameters(XYZ point, XYZ intersectingCircle, List<ElementId> wallIds, XYZ lastIntersectingCircle)
        {
            IntersectingCircle = intersectingCircle;
            Point = point;
            WallIds = wallIds;
            LastIntersectingCircle = lastIntersectingCircle;

        }
        public ElementId WallId { get; set; }
        public List<XYZ> Endpoint { get; set; }
        public List<XYZ> InflectionPoint { get; set; }
        public XYZ EndPoint1 { get; set; }
        public XYZ EndPoint2 { get; set; }
        public XYZ IntersectingCircle { get; set; }
        public XYZ Point { get; set; }
        public List<ElementId> WallIds { get; set; }
        public XYZ LastIntersectingCircle { get; set; }
    }
    public class RevitWall
    {
        public RevitWall()
        {

        }
        /// <summary>
        /// The curve defaults to null, so callers that only have the points can leave it out.
        /// </summary>
        public RevitWall(ElementId id,WallPoint startPoint, WallPoint endPoint,WallPoint midPoint,Curve curve=null)
        {
            Id = id;
            StartPoint = startPoint;
            EndPoint = endPoint;
            MidPoint = midPoint;
            Curve = curve;
        }

        public ElementId Id { get; set; }
        public WallPoint StartPoint { get; set; }
        public WallPoint EndPoint { get; set; }
        public WallPoint MidPoint { get; set; }
        public Curve Curve { get; set; }
    }
    public class WallPoint 
    {
        public WallPoint()
        {
        }

        /// <summary>
        /// This form leaves PointType at the enum's default value.
        /// </summary>
        public  WallPoint(XYZ point)
        {
            Point = point;
        }

        public WallPoint(XYZ point,PointType pointType)
        {
            Point = point;
            PointType = pointType;
        }

        public XYZ Point { get; set; }
        public PointType PointType { get; set; }
    }
    
}
