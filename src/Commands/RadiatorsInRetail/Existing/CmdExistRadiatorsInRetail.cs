/*
 * Checks that every retail premises has at least one heating radiator. Rooms from
 * PPAndRetailRoomModelCollector.CollectionRetail are grouped by their ADSK_Номер квартиры value,
 * so a premises made of several room parts is judged as a whole. Exec fills that collector only
 * when it is still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TELTAFEN.Commands.RadiatorsInRetail.Existing
{
    [Transaction(TransactionMode.Manual)]
    class CmdExistRadiatorsInRetail : TELTAFENCommand
    {
        #region Constructors

        public CmdExistRadiatorsInRetail()
            : this("1. Наличие радиатора отопления в ритейле.", "Коммерция", "1. Радиаторы отопления", "В помещении Ритейла должен быть радиатор отопления")
        { }

        public CmdExistRadiatorsInRetail(string name, string groupName, string tabItemName, string description)
            : base(name, groupName, tabItemName, description)
        { }

        #endregion

        #region Methods

        protected override bool Exec(UIDocument uiDoc, Autodesk.Revit.DB.Document doc)
        {
            if(PPAndRetailRoomModelCollector.CollectionRetail == null)
                PPAndRetailRoomModelCollector.CollectRoomModelCollection(doc, false);

            var log = new LogModel("Наличие отопительных приборов в ритейле", "", "");

            var rooms = PPAndRetailRoomModelCollector.CollectionRetail;
            var success = CheckRadiators(rooms, log);

            AddLog(log);
            return success;
        }

        private bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            var success = true;

            // Each group is one premises, so AllCheckableCount counts groups, not room parts.
            var groupingRooms = rooms.GroupBy(r => r.Room.LookupParameter("ADSK_Номер квартиры").AsString());

            AllCheckableCount = groupingRooms.Count();

            if (AllCheckableCount == 0) 
            {
                log.AddToLogProject($"Отсутствуют помещения ритейла для проверки");
                log.AddToLogReport($"Отсутствуют помещения ритейла для проверки");
                NotValidCheckableCount = 0;
                return false;
            }

            // If no retail room has any radiator, every premises is failed at once. The method
            // returns without logging them one by one or adding failure ids.
            if (rooms.SelectMany(r => r.WindowSystems.SelectMany(s => s.Radiators)).Count() == 0)
            {
                log.AddToLogProject($"Отсутствуют радиаторы в ритейлах");
                log.AddToLogReport($"Отсутствуют радиаторы в ритейлах");
                NotValidCheckableCount = AllCheckableCount;
                return false;
            }

            foreach (var room in groupingRooms)
            {
                // Example: a premises split into three parts passes if any one part holds a
                // radiator, and fails once if none does.
                if (room.SelectMany(r => r.WindowSystems.SelectMany(ws => ws.Radiators)).Count() == 0) 
                {
                    log.AddToLogProject($"В помещении, которому принадлежит часть {room.First().RoomId} отсутствуют радиаторы");
                    log.AddToLogReport($"В помещении {room.Key} отсутствуют радиаторы");
                    // The failure is pinned to the room id of the group's first part.
                    AddFailureId(room.First().Room.Id);
                    NotValidCheckableCount++;
                    success = false;
                }
            }

            return success;
        }

        #endregion
    }
}
