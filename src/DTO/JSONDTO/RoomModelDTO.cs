/*
 * Turns a room model into its JSON form: a room id and number plus one WindowSystemDTO for each
 * window system, in the same order.
 */
using TELTAFEN.Model;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.DTO.JSONDTO
{
    internal class RoomModelDTO
    {
        public RoomDTO Room;

        public List<WindowSystemDTO> WindowSystems;

        public RoomModelDTO(RoomModel roomModel)
        {
            this.Room = new RoomDTO(roomModel.Room);
            WindowSystems = new List<WindowSystemDTO>();
            foreach(var windowSystem in roomModel.WindowSystems)
            {
                WindowSystems.Add(new WindowSystemDTO(windowSystem));
            }
        }
        public override string ToString()
        {
            // Gives the room id followed by the comma-joined system types, for example "12345,
            // A,B".
            return $"{Room.ID}, {string.Join(",", WindowSystems.Select(s => s.Type.ToString()))}";
        }
    }
}
