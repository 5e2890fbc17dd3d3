/*
 * Holds one basket's sizes, flags and related Revit elements, and serializes them to JSON through
 * Newtonsoft. Each Revit element or element list has a public getter marked JsonIgnore. A private
 * JsonProperty twin writes it under the public name as integer element ids instead. Both
 * constructors leave the window and curtain lists non-null, so those serialize as id lists,
 * possibly empty. FlatModel has no attributes and is written as a nested object.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using TELTAFEN.Enums;
using System;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace TELTAFEN.Model
{
    [Serializable]
    internal class BasketModel
    {
        public int BasketLength => _basketLength;
        public int BasketHeight => _basketHeight;
        public int BasketDepth => _basketDepth;
        public int WindowWidth => _windowWidth;
        public int WindowHeight => _windowHeight;

        public bool IsStandart => _isStandart;

        /// <summary>
        /// Kept out of JSON; its twin below writes the enum member's name, such as "None", rather
        /// than its number.
        /// </summary>
        [JsonIgnore]
        public BasketLocationType LocationType => _locationType;
        [JsonProperty("LocationType")]
        private string LocationTypeString => _locationType.ToString();

        public FlatBasketModel FlatModel => _flatModel;

        [JsonIgnore]
        public Room Room => _room;
        /// <summary>
        /// Written as the room's integer element id, or -1 when no room is set, as after the
        /// parameterless constructor.
        /// </summary>
        [JsonProperty("Room")]
        private int RoomId => _room == null ? -1 : _room.Id.IntegerValue;

        [JsonIgnore]
        public FamilyInstance Instance => _instance;
        [JsonProperty("Instance")]
        private int InstanceId => _instance == null ? -1 : _instance.Id.IntegerValue;

        [JsonIgnore]
        public List<FamilyInstance> Windows => _windows;
        /// <summary>
        /// Written as a list of window element ids; the null-conditional yields null only if the
        /// list field itself is null.
        /// </summary>
        [JsonProperty("Windows")]
        private List<int> WindowsIds => _windows?.Select(w=>w.Id.IntegerValue).ToList();
        [JsonIgnore]
        public List<Wall> Curtains => _curtains;
        [JsonProperty("Curtains")]
        private List<int> CurtainsIds => _curtains?.Select(c=>c.Id.IntegerValue).ToList();

        /// <summary>
        /// Produces an empty model: all sizes 0, not standard, location None, a fresh
        /// FlatBasketModel and empty element lists, so Room and Instance serialize as -1.
        /// </summary>
        public BasketModel()
        {
            _basketLength = 0;
            _basketHeight = 0;
            _basketDepth = 0;
            _windowWidth = 0;
            _windowHeight = 0;
            _isStandart = false;
            _locationType = BasketLocationType.None;
            _flatModel = new FlatBasketModel();
            _room = null;
            _instance = null;
            _windows = new List<FamilyInstance>();
            _curtains = new List<Wall>();
        }

        /// <summary>
        /// Depth comes before height in the parameter list, unlike the field order, so positional
        /// callers must pass them in that order.
        /// </summary>
        public BasketModel(int basketLength, int basketDepth, int basketHeight, int windowWidth, int windowHeight,
                           bool isStandart, BasketLocationType locationType, FlatBasketModel flatModel,
                           Room room, FamilyInstance instance, List<FamilyInstance> windows = null, List<Wall> curtains = null)
        {
            _basketLength = basketLength;
            _basketHeight = basketHeight;
            _basketDepth = basketDepth;
            _windowWidth = windowWidth;
            _windowHeight = windowHeight;
            _isStandart = isStandart;
            _locationType = locationType;
            _flatModel = flatModel;
            _room = room;
            _instance = instance;
            // A null or omitted list is replaced with an empty one, so Windows and Curtains are
            // never null after construction.
            _windows = windows ?? new List<FamilyInstance>();
            _curtains = curtains ?? new List<Wall>();
        }


        private int _basketLength;
        private int _basketHeight;
        private int _basketDepth;
        private int _windowWidth;
        private int _windowHeight;
        private bool _isStandart;
        private BasketLocationType _locationType;
        private FlatBasketModel _flatModel;
        private Room _room;
        private FamilyInstance _instance;
        private List<FamilyInstance> _windows;
        private List<Wall> _curtains;

    }
}
