/*
 * Stores a wall's element id for JSON output; a null wall gives a null id.
 */
using Autodesk.Revit.DB;

namespace TELTAFEN.DTO.JSONDTO
{
    internal class WallDTO
    {
        public int? ID;

        public WallDTO(Wall wall) => ID = wall?.Id.IntegerValue;
    }
}
