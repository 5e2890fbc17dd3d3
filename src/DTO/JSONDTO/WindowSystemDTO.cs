/*
 * Copies a window system into its JSON form: the base wall id, one DTO per window and one per
 * radiator, and the system type as a string.
 */
using TELTAFEN.Model;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace TELTAFEN.DTO.JSONDTO
{
    internal class WindowSystemDTO
    {
        public WallDTO BaseWall;
        public List<WindowDTO> Windows;
        public List<RadiatorDTO> Radiators;
        
        public string Type;

        public WindowSystemDTO(WindowSystem windowSystem)
        {
            // A system without a base wall still gets a WallDTO, whose ID is null.
            BaseWall = new WallDTO(windowSystem.BaseWall);
            Windows = new List<WindowDTO>();
            Radiators = new List<RadiatorDTO>();
            Type = windowSystem.Type.ToString();
            // The loop variables are typed as FamilyInstance, so each item is cast as it is read.
            foreach (FamilyInstance window in windowSystem.Windows)
                Windows.Add(new WindowDTO(window));
            foreach (FamilyInstance radiator in windowSystem.Radiators)
                Radiators.Add(new RadiatorDTO(radiator));
        }
    }
}
