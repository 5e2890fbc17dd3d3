// Stand-in for the Revit API's built-in categories and parameters (Autodesk.Revit.DB): the ones that
// the add-in and the stand-in name, numbered by the stand-in (negative, as element ids are not).
// Revit is a CAD host that is not rebuilt here.
namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Walls = -100,
        OST_Floors,
        OST_Doors,
        OST_Windows,
        OST_Rooms,
        OST_Levels,
        OST_Views,
        OST_Viewers,
        OST_RvtLinks,
        OST_GenericModel,
        OST_MechanicalEquipment,
        OST_PipeAccessory,
        OST_StructuralColumns,
        OST_StructuralFoundation,
        OST_Ramps,
    }

    public enum BuiltInParameter
    {
        ALL_MODEL_FAMILY_NAME = -1000,
        ALL_MODEL_TYPE_NAME,
        ALL_MODEL_TYPE_MARK,
        SYMBOL_NAME_PARAM,
        SYMBOL_FAMILY_NAME_PARAM,
        SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM,
        ELEM_FAMILY_AND_TYPE_PARAM,
        FAMILY_BASE_LEVEL_OFFSET_PARAM,
        FAMILY_CONTENT_PART_TYPE,
        FLOOR_ATTR_THICKNESS_PARAM,
        HOST_VOLUME_COMPUTED,
        INSTANCE_ELEVATION_PARAM,
        INSTANCE_HEAD_HEIGHT_PARAM,
        INSTANCE_SILL_HEIGHT_PARAM,
        ROOM_NAME,
        ROOM_NUMBER,
        WALL_USER_HEIGHT_PARAM,
    }
}
