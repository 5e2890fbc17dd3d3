using Autodesk.Revit.DB.Architecture;

namespace TELTAFEN.DTO.JSONDTO
{
    internal class RoomDTO
    {
        public int ID;
        public string Number;

        /// <summary>
        /// Number is read from the ADSK_Номер помещения квартиры instance parameter, null without it.
        /// </summary>
        public RoomDTO(Room room)
        {
            ID = room.Id.IntegerValue;
            Number = room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString();
        }
    }
}
