/*
 * Groups the windows and radiators of one Revit room into window systems, keyed by the wall they
 * sit on. A window is matched to a system by its host wall id. A radiator is matched either by a
 * given wall or by a window that is already in a system. When nothing matches, a new system with
 * this room as its parent is created and appended. In JSON the room is written as its element id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Model
{
    internal class RoomModel
    {
        #region Private Variables

        private Room _room;
        private List<WindowSystem> _windowSystems;

        #endregion

        #region Public Properties

        [JsonIgnore]
        public Room Room => _room;

        /// <summary>
        /// Serializes the room as its integer element id, or as -1 when no room is set.
        /// </summary>
        [JsonProperty("Room")]
        public int RoomId => _room == null ? -1 : _room.Id.IntegerValue;

        public List<WindowSystem> WindowSystems => _windowSystems;

        #endregion

        #region Constructors

        public RoomModel(Room room)
        {
            _room = room;
            _windowSystems = new List<WindowSystem>();
        }

        /// <summary>
        /// Runs the single-argument constructor first, then replaces its empty list with the
        /// caller's list, which this model then adds to and removes from directly.
        /// </summary>
        public RoomModel(Room room, List<WindowSystem> windowSystems) : this(room)
        {
            _windowSystems = windowSystems;
        }

        #endregion

        #region Instance Methods

        public void AddWindowSystem(WindowSystem system) => _windowSystems.Add(system);

        /// <summary>
        /// Windows are grouped by host wall id. A window joins the system whose base wall matches
        /// its host, or else starts a new system parented to this room. A window whose host is not
        /// a wall matches a system without a base wall.
        /// </summary>
        public void AddWindow(FamilyInstance window)
        {
            WindowSystem system = _windowSystems
                .FirstOrDefault(s => s.BaseWall?.Id.IntegerValue == (window.Host as Wall)?.Id.IntegerValue);
            if (system == null)
            {
                system = new WindowSystem(window, _room);
                AddWindowSystem(system);
            }
            else
            {
                system.AddWindow(window);
            }
        }
        
        /// <summary>
        /// A null baseWall matches a system that also has no base wall; a newly created system
        /// holds only this radiator.
        /// </summary>
        public void AddRadiator(Wall baseWall, FamilyInstance radiator)
        {
            WindowSystem system = _windowSystems.FirstOrDefault(s =>
	            s.BaseWall?.Id.IntegerValue == baseWall?.Id.IntegerValue);
            if (system == null)
            {
                system = new WindowSystem(baseWall, radiator, _room);
                AddWindowSystem(system);
            }
            else
            {
                system.AddRadiator(radiator);
            }
        }

        /// <summary>
        /// Finds the system whose windows include baseWindow by id; if no system does, the radiator
        /// starts a new system with no base wall.
        /// </summary>
        public void AddRadiator(FamilyInstance baseWindow, FamilyInstance radiator)
        {
            WindowSystem system = _windowSystems.FirstOrDefault(s => s.Windows.Select(w => w.Id.IntegerValue)
                .Contains(baseWindow.Id.IntegerValue));
            if (system==null)
            {
                system = new WindowSystem(radiator, true, _room);
                AddWindowSystem(system);
            }
            else
            {
                system.AddRadiator(radiator);
            }
        }
        
        /// <summary>
        /// List.Remove uses WindowSystem equality, which compares base wall ids, so each entry
        /// removes the first stored system on the same wall, which is not necessarily the same
        /// instance.
        /// </summary>
        public void ReplaceWindowSystem(WindowSystem[] currentSystem, WindowSystem newSystem)
        {
            foreach (var system in currentSystem) _windowSystems.Remove(system);
            _windowSystems.Add(newSystem);
        }

        public void RemoveWindowSystem(WindowSystem system)
        {
            _windowSystems.Remove(system);
        }

        #endregion

        #region Object's Methods

        public override string ToString()
        {
            // Requires a room; prints the room id followed by each system's type, for example
            // 1234, NonTypicalSystem,NonTypicalSystem.
            return this._room.Id.IntegerValue + ", " + string.Join(",", this.WindowSystems.Select(s => s.Type.ToString()));
        }

        #endregion


    }
}
