// Stand-in for the Revit API's built-in categories and parameters (Autodesk.Revit.DB): the ones that
// the add-in and the stand-in name. Revit is a CAD host that is not rebuilt here.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Floors = -2000032,
        OST_Doors = -2000023,
        OST_Windows = -2000014,
        OST_Rooms = -2000160,
        OST_Levels = -2000240,
        OST_Views = -2000279,
        OST_Viewers = -2000280,
        OST_RvtLinks = -2001352,
        OST_GenericModel = -2000151,
        OST_MechanicalEquipment = -2001140,
        OST_PipeAccessory = -2008055,
        OST_StructuralColumns = -2001330,
        OST_StructuralFoundation = -2001300,
        OST_Ramps = -2000180,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_FAMILY_NAME = -1002002,
        ALL_MODEL_TYPE_NAME = -1002001,
        ALL_MODEL_TYPE_MARK = -1001100,
        SYMBOL_NAME_PARAM = -1002052,
        SYMBOL_FAMILY_NAME_PARAM = -1002051,
        SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM = -1002050,
        ELEM_FAMILY_AND_TYPE_PARAM = -1140362,
        FAMILY_BASE_LEVEL_OFFSET_PARAM = -1001363,
        FAMILY_CONTENT_PART_TYPE = -1002117,
        FLOOR_ATTR_THICKNESS_PARAM = -1001201,
        HOST_VOLUME_COMPUTED = -1012806,
        INSTANCE_ELEVATION_PARAM = -1001360,
        INSTANCE_HEAD_HEIGHT_PARAM = -1001364,
        INSTANCE_SILL_HEIGHT_PARAM = -1001365,
        ROOM_NAME = -1006901,
        ROOM_NUMBER = -1006900,
        WALL_USER_HEIGHT_PARAM = -1001306,
    }
}
