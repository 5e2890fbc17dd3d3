/*
 * Checks each window system that pairs exactly one radiator with exactly one window, and requires
 * the radiator's length to be between 50% and 100% of the window width. Exec fills the shared
 * static collectors only when they are still null, then CheckRadiators walks
 * RoomModelCollector.Collection. A system is checked only if IsWinNotHigh accepts the window and
 * IsWinAndRadOpposite finds the radiator roughly along the window's facing axis.
 * StartCollector.Transforms must already be filled for that test. Failures are written to both the
 * project log and the report log, and they turn the returned flag false.
 */
using System;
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
    class CmdDimensionsRadiatorByLengthWidthWindow : TELTAFENCommand
    {
        /// <summary>
        /// Candidate height parameter names, passed to
        /// RoomModelCollector.GetMaxOfParametersWindowInMM to read the window height used by
        /// IsWinNotHigh.
        /// </summary>
        private string[] HeightParamNames { get; } = new string[]
        {
            "Высота",
            "Примерная высота",
            "Высота проема",
            "BRU_ОкноВысота"
        };

        /// <summary>
        /// Candidate width parameter names, read the same way; the resulting window width is the
        /// denominator of the length ratio.
        /// </summary>
        private string[] WidthParamNames { get; } = new string[]
        {
            "Ширина",
            "Примерная ширина",
            "Ширина проема",
            "BRU_ОкноШирина"
        };

        public CmdDimensionsRadiatorByLengthWidthWindow()
            : this("4. Габариты радиаторов по длине", "Жилая часть", "1. Радиаторы отопления", "Применить длину радиаторов не менее 50% и не более 100% длины окна. Исключение - один радиатор по центру между двумя окнами")
        { }

        public CmdDimensionsRadiatorByLengthWidthWindow(string name, string groupName, string tabItemName, string description) 
            : base(name, groupName, tabItemName, description)
        { }

        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // Both collectors are static caches shared across commands and are filled here only
            // when null, so a later command reuses data gathered earlier. Transforms must exist
            // before IsWinAndRadOpposite runs.
            if (StartCollector.Transforms == null)
                StartCollector.CollectAll(doc);

            if (RoomModelCollector.Collection == null)
                RoomModelCollector.CollectRoomModelCollection(doc, false);


            var log = new LogModel("Длина радиатора относительно длины окна", "", "");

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


            // Uses the same predicate as the per-room filter below, so this total equals the
            // number of systems the loop visits.
            AllCheckableCount = rooms.SelectMany(r => r.WindowSystems).Count(s => s.Radiators.Count == 1 && s.Windows.Count == 1
                && IsWinAndRadOpposite(s.Windows[0], s.Radiators[0]) && IsWinNotHigh(s.Windows[0]));

            if (AllCheckableCount == 0)
            {
                log.AddToLogProject($"Отсутствуют элементы для проверки");
                log.AddToLogReport($"Отсутствуют элементы для проверки");
                success = false;
            }

            foreach (var room in rooms)
            {
                var sysWithOneRadAndWin = room.WindowSystems.Where(s => s.Radiators.Count == 1 && s.Windows.Count == 1 && IsWinAndRadOpposite(s.Windows[0], s.Radiators[0]) && IsWinNotHigh(s.Windows[0])).ToList();

                foreach (var sys in sysWithOneRadAndWin)
                {
                    // Systems whose type is in winSystems are skipped; only other types, including
                    // NotValid, go on to the checks below.
                    if (winSystems.Contains(sys.Type)) { continue; }
                    // A NotValid system is logged here and then still falls through to the ratio
                    // check, so it can be reported twice.
                    if (sys.Type == WindowSystemType.NotValid) 
                    {
                        log.AddToLogProject($"В комнате {room.Room.Id.IntegerValue} оконная система не валидна");
                        log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} оконная система не валидна");
                        // NotValidCheckableCount advances only when AddFailureId returns true.
                        if (AddFailureId(room.Room.Id)) NotValidCheckableCount++;
                        success = false;
                    }

                    // ширина окна
                    var width = RoomModelCollector.GetMaxOfParametersWindowInMM(sys.Windows[0], WidthParamNames);
                    var radiatorWidth = RoomModelCollector.GetDimensionsOfRadiatorAsTuple(sys.Radiators[0]).Item3;

                    // Example: a radiator length of 900 against a window width of 1500 gives 0.6
                    // and passes. A length of 600 gives 0.4 and is logged as 40%.
                    var ratio = radiatorWidth / width;

                    if (ratio >= 0.5 && ratio <= 1) { continue; }

                    log.AddToLogProject($"В комнате {room.Room.Id.IntegerValue} длина радиатора равняется {Math.Round(ratio * 100)}% от длины окна");
                    log.AddToLogReport($"В части помещения {room.Room.LookupParameter("ADSK_Номер помещения квартиры")?.AsString()} длина радиатора равняется {Math.Round(ratio * 100)}% от длины окна");
                    if (AddFailureId(room.Room.Id)) NotValidCheckableCount++;
                    success = false;
                }
            }

            return success;
        }

        private bool IsWinNotHigh(FamilyInstance window)
        {
            // высота окна
            var height = RoomModelCollector.GetMaxOfParametersWindowInMM(window, HeightParamNames);

            // Windows 2500 mm high or more are left out of the check; a 2400 mm window is kept.
            if (height < 2500) { return true; }

            return false;
        }

        private bool IsWinAndRadOpposite(FamilyInstance window, FamilyInstance radiator)
        {
            // Each point is mapped through the transform whose document title matches its own
            // element's document, so a window and a radiator from different documents end up in
            // one coordinate system.
            var windowtransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == window.Document.Title)?.Transform;
            var radiatortransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == radiator.Document.Title)?.Transform;

            XYZ windowPosition = windowtransform.OfPoint((window.Location as LocationPoint).Point);
            XYZ radiatorPosition = radiatortransform.OfPoint((radiator.Location as LocationPoint).Point);

            var winOrientation = window.FacingOrientation;

            // Heights are dropped so that only the plan direction between radiator and window
            // counts.
            windowPosition = new XYZ(windowPosition.X, windowPosition.Y, 0);
            radiatorPosition = new XYZ(radiatorPosition.X, radiatorPosition.Y, 0);

            var difference = windowPosition - radiatorPosition;

            // AngleTo returns 0 to π radians, rounded here to whole degrees. Example: a radiator
            // straight along the window's facing line gives 0° or 180° and counts as opposite; one
            // beside the window at 90° does not.
            var angle = winOrientation.AngleTo(difference);
            angle = Math.Round(angle * 180 / Math.PI, 0);

            if (angle < 60 || angle > 120) { return true; }
            else { return false; }
        }
    }
}
