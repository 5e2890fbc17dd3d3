/*
 * Reports every window system that has at least one radiator and at least one window but whose
 * type is not in the winSystems list. Exec fills the shared StartCollector and RoomModelCollector
 * caches only when they are null. CheckRadiators then counts the candidate systems and logs each
 * mismatch. It returns false if any mismatch is found or if nothing is checkable.
 */
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TELTAFEN.Enums;

namespace TELTAFEN.Commands.Radiators.Dimensions
{
    [Transaction(TransactionMode.Manual)]
    class CmdDimensionsRadiatorByWindow : TELTAFENCommand
    {
        public CmdDimensionsRadiatorByWindow()
            : this("2. Габариты радиаторов по окну", "Жилая часть", "1. Радиаторы отопления", "Типоразмеры радиаторов (длина и высота) соответствуют типоразмеру окна (высота и ширина проема). На каждый проем закладывается несколько типоразмеров радиатора")
        { }

        public CmdDimensionsRadiatorByWindow(string name, string groupName, string tabItemName, string description) 
            : base(name, groupName, tabItemName, description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            if (StartCollector.Transforms == null)
                StartCollector.CollectAll(doc);

            if (RoomModelCollector.Collection == null)
                RoomModelCollector.CollectRoomModelCollection(doc, false);


            var log = new LogModel("Габариты радиаторов по окну", "", "");

            var rooms = RoomModelCollector.Collection;
            var success = CheckRadiators(rooms, log);

            AddLog(log);
            return success;
        }

        private bool CheckRadiators(IEnumerable<RoomModel> rooms, LogModel log)
        {
            var success = true;
            var winSystems = new WindowSystemType[]
            {
                WindowSystemType.Coaxial,
                WindowSystemType.NonCoaxialOneRad,
                WindowSystemType.NonCoaxialTwoRads,
                WindowSystemType.OneOrTwoRads
            };



            // Counted with the same predicate as the per-room filter, so this equals the number of
            // systems the loop inspects.
            AllCheckableCount =  rooms.SelectMany(r => r.WindowSystems).Count(s => s.Radiators.Count != 0 && s.Windows.Count != 0);

            if (AllCheckableCount == 0)
            {
                log.AddToLogProject($"Отсутствуют элементы для проверки");
                log.AddToLogReport($"Отсутствуют элементы для проверки");
                success = false;
            }

            foreach (var room in rooms)
            {
                var sysWithRadAndWin = room.WindowSystems.Where(s => s.Radiators.Count != 0 && s.Windows.Count != 0).ToList();

                foreach (var sys in sysWithRadAndWin)
                {
                    // Membership in winSystems is taken as a radiator size that suits the window;
                    // any other type, including NotValid, is a failure.
                    if (!winSystems.Contains(sys.Type))
                    {
                        log.AddToLogProject($"В комнате {room.Room.Id.IntegerValue} типоразмер радиатора не соответствует типоразмеру окна");
                        log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} типоразмер радиатора не соответствует типоразмеру окна");
                        // The counter rises for each failing system regardless of what
                        // AddFailureId returns, so a room with two bad systems adds two.
                        AddFailureId(room.Room.Id);
                        NotValidCheckableCount++;
                        success = false;
                    }
                }
            }

            return success;
        }
    }
}
