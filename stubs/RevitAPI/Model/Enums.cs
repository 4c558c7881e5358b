// Stand-in for the Revit host API (not Revit): a plain in-memory model.
namespace Autodesk.Revit.DB
{
    /// <summary>Built-in categories (the members the add-ins name); values are this stand-in's own.</summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_CableTray = -100001,
        OST_Doors = -100002,
        OST_DuctCurves = -100003,
        OST_Floors = -100004,
        OST_GenericModel = -100005,
        OST_Levels = -100006,
        OST_Materials = -100007,
        OST_PipeCurves = -100008,
        OST_SectionBox = -100009,
        OST_SpecialityEquipment = -100010,
        OST_StructuralColumns = -100011,
        OST_StructuralFraming = -100012,
        OST_Views = -100013,
        OST_Walls = -100014,
        OST_Windows = -100015,
    }

    /// <summary>Built-in parameters (the members the add-ins name); values are this stand-in's own.</summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        FLOOR_PARAM_IS_STRUCTURAL = -200002,
        FUNCTION_PARAM = -200003,
        INSTANCE_ELEVATION_PARAM = -200004,
        MATERIAL_ID_PARAM = -200005,
        RBS_CABLETRAY_HEIGHT_PARAM = -200006,
        RBS_CABLETRAY_WIDTH_PARAM = -200007,
        RBS_CURVE_HEIGHT_PARAM = -200008,
        RBS_CURVE_WIDTH_PARAM = -200009,
        STAIRS_BASE_LEVEL_PARAM = -200010,
        STAIRS_BASE_OFFSET = -200011,
        STAIRS_TOP_LEVEL_PARAM = -200012,
        STAIRS_TOP_OFFSET = -200013,
        VIEWER_ANNOTATION_CROP_ACTIVE = -200014,
        VIEWER_MODE = -200015,
        VIEW_DISCIPLINE = -200017,
        WALL_BASE_CONSTRAINT = -200019,
        WALL_BASE_OFFSET = -200020,
        WALL_HEIGHT_TYPE = -200021,
        WALL_TOP_OFFSET = -200022,
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = 1, PG_IDENTITY_DATA, PG_MATERIALS, PG_TEXT }

    public enum ParameterType { Invalid, Text, Length, URL, Material }
}
