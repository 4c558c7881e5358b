namespace UniversalTools.FireHydrant.cmd
{
    /// <summary>
    /// Which point of a wall a WallPoint stands for.
    /// </summary>
    public enum PointType
    {
        StartPoint,
        EndPoint,
        MidPoint
    }
}
