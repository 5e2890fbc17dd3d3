/*
 * Models one window system: a base wall, the windows and radiators tied to it, an optional parent
 * element and a system type. Every constructor sets the type to NonTypicalSystem, and SetType can
 * change it later. Equality compares only base wall ids, and RoomModel relies on this when it
 * searches for and removes systems. In JSON the Revit objects are left out and replaced by integer
 * ids, with -1 for a missing parent or base wall, and the type is written by its enum name.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using System;
using Newtonsoft.Json;
using TELTAFEN.Enums;

namespace TELTAFEN.Model
{
    internal class WindowSystem
    {

        #region Private Variables

        /// <summary>
        /// RoomModel passes its room here as the parent.
        /// </summary>
        private Element _parent;
        private Wall _baseWall;
        private List<FamilyInstance> _windows;
        private List<FamilyInstance> _radiators;
        private WindowSystemType _type;

        #endregion

        #region Public properties

        [JsonIgnore]
        public Element Parent => _parent;

        [JsonProperty("Parent")]
        private int ParentId => _parent == null ? -1 : _parent.Id.IntegerValue;

        [JsonIgnore]
        public Wall BaseWall => _baseWall;

        [JsonProperty("BaseWall")]
        private int BaseWallId => _baseWall == null ? -1 : _baseWall.Id.IntegerValue;

        [JsonIgnore]
        public List<FamilyInstance> Windows => _windows;

        /// <summary>
        /// Builds a new list of ids on each read, so adding to that list does not change the
        /// system.
        /// </summary>
        [JsonProperty("Windows")]
        public List<int> WindowsIds => _windows.Select(x => x.Id.IntegerValue).ToList();

        [JsonIgnore]
        public List<FamilyInstance> Radiators => _radiators;

        [JsonProperty("Radiators")]
        public List<int> RadiatorsIds => _radiators.Select(x=>x.Id.IntegerValue).ToList();

        [JsonIgnore]
        public WindowSystemType Type => _type;

        [JsonProperty("Type")]
        private string TypeString => _type.ToString();

        #endregion

        #region Constructors

        public WindowSystem(Wall wall)
        {
            _baseWall = wall;
            _windows = new List<FamilyInstance>();
            _radiators = new List<FamilyInstance>();
            _type = WindowSystemType.NonTypicalSystem;
        }

        /// <summary>
        /// The base wall is the window's host when that host is a Wall, and null otherwise.
        /// </summary>
        public WindowSystem(FamilyInstance window, Element parent = null)
        {
            _parent = parent;
            _baseWall = window.Host as Wall;
            _windows = new List<FamilyInstance> {window};
            _radiators = new List<FamilyInstance>();
            _type = WindowSystemType.NonTypicalSystem;
        }

        public WindowSystem(Wall baseWall, FamilyInstance radiator, Element parent = null)
        {
            _parent = parent;
            _baseWall = baseWall;
            _windows = new List<FamilyInstance>();
            _radiators = new List<FamilyInstance>() {radiator};
            _type = WindowSystemType.NonTypicalSystem;
        }

        /// <summary>
        /// Starts a radiator-only system with no base wall, as RoomModel does when a radiator's
        /// window belongs to no system.
        /// </summary>
        public WindowSystem(FamilyInstance radiator, bool isRadiator, Element parent = null)
        {
            _parent = parent;
            _baseWall = null;
            _windows = new List<FamilyInstance>();
            _radiators = new List<FamilyInstance> { radiator };
            _type = WindowSystemType.NonTypicalSystem;
        }

        /// <summary>
        /// Copies both sequences into new lists; the parent stays null.
        /// </summary>
        public WindowSystem(Wall wall, IEnumerable<FamilyInstance> windows, IEnumerable<FamilyInstance> radiators)
        {
            _baseWall = wall;
            _windows = new List<FamilyInstance>(windows);
            _radiators = new List<FamilyInstance>(radiators);
            _type = WindowSystemType.NonTypicalSystem;
        }

        #endregion

        #region Instance Methods

        public Wall GetBaseWall()
        {
            return _baseWall;
        }

        public void AddWindow(FamilyInstance window) => _windows.Add(window);

        public void AddRadiator(FamilyInstance radiator) => _radiators.Add(radiator);

        public void SetType(WindowSystemType type) => _type = type;

        #endregion Instance Methods

        #region Object's Methods

        public override bool Equals(object obj)
        {
            return obj is WindowSystem system ? this == system : false;
        }

        public static bool operator ==(WindowSystem left, WindowSystem right)
        {
            // Two systems without a base wall compare equal, and a null system equals one whose
            // base wall is null, because both sides become a null id.
            return left?.BaseWall?.Id.IntegerValue == right?.BaseWall?.Id.IntegerValue;
        }
        
        public static bool operator !=(WindowSystem left, WindowSystem right)
        {
            return !(left == right);
        }

        #endregion Operator Methods
    }
}
