/*
 * Groups windows, radiators and exterior walls from the host and linked documents into per-room
 * window systems and classifies each system. StartCollector supplies the elements and the
 * per-document transforms. Every point lookup matches a document's transform by title, so
 * CollectAllDocsTransform must run before any room or wall search. The build fills rooms from
 * windows, then radiators, then exterior walls. It types every system against a table of typical
 * window and radiator sizes, merges nearby window-only and radiator-only systems, and types
 * everything again. The result is kept in static state, and each stage reports its own errors in a
 * dialog.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using TELTAFEN.DTO;
using TELTAFEN.Enums;
using TELTAFEN.Extensions;
using TELTAFEN.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Helpers.Collector
{
    /// <summary>
    /// Static state means each call to CollectRoomModelCollection replaces the previous result for
    /// every caller.
    /// </summary>
    internal static class RoomModelCollector
    {
        //Коллекция для выходного значения
        private static List<RoomModel> _collection;
        /// <summary>
        /// Recreated empty at the start of every collection run.
        /// </summary>
        private static List<(string, double)> _timing;
        /// <summary>
        /// Null until CollectRoomModelCollection has run once, then the list from the most recent
        /// run.
        /// </summary>
        public static List<RoomModel> Collection => _collection;

        /// <summary>
        /// With onlyActiveView set, windows, radiators, exterior walls and living rooms are limited
        /// to the host document's active view. Window system types are always collected in full.
        /// Documents already cached in StartCollector are reused instead of collected again.
        /// </summary>
        public static List<RoomModel> CollectRoomModelCollection(Document doc, bool onlyActiveView = false)
        {
            _timing = new List<(string, double)>();

            //Получаем коллекцию документов
            var docs = StartCollector.Documents ?? StartCollector.CollectAllDocs(doc);

            //Формируем данные о трансформации для связанных файлов
            StartCollector.CollectAllDocsTransform(doc);

            //Получаем коллекцию окон
            var windows = onlyActiveView 
                ? StartCollector.CollectWindows(docs, doc.ActiveView) 
                : StartCollector.CollectWindows(docs);

            //Получаем коллекцию радиаторов
            var radiators = onlyActiveView 
                ? StartCollector.CollectRadiators(docs, doc.ActiveView) 
                : StartCollector.CollectRadiators(docs);

            //Получаем коллекцию наружных стен
            var externalWalls = onlyActiveView 
                ? StartCollector.CollectExternalWalls(docs, doc.ActiveView) 
                : StartCollector.CollectExternalWalls(docs);

            //Получаем коллекцию жилых помещений (габариты с отделкой)
            var livingRooms = onlyActiveView 
                ? StartCollector.CollectLivingRooms(docs, doc.ActiveView) 
                : StartCollector.CollectLivingRooms(docs);

            //Получаем коллекцию типов систем окон
            var systemTypesCollection = StartCollector.CollectWindowSystemTypes();

            //Начало формирования модели
            _collection = CreateRoomModelCollection(doc, windows, radiators, externalWalls, livingRooms, systemTypesCollection);

            // Returns the same list instance that is stored in _collection.
            return Collection;
        }

        /// <summary>
        /// The stages run in a fixed order. Windows create the first room models and systems.
        /// Radiators attach to those systems or add new rooms. Exterior walls add wall-only
        /// systems, but only to rooms already in the list. The first typing pass produces the
        /// WindowWithoutRad and RadWithoutWindow labels that the merge step searches for.
        /// </summary>
        private static List<RoomModel> CreateRoomModelCollection(Document doc, IList<FamilyInstance> windows, IList<FamilyInstance> radiators, IList<Wall> externalWalls, IList<Room> livingRooms, IList<WindowSystemTypesDTO> systemTypes)
        {
            var roomModelCollection = new List<RoomModel>();
            // Windows go first, so a room reached by a window starts with a window-based system
            // that later radiators are added to.
            FillRoomModelsFromWindows(doc, windows, roomModelCollection);
            // New rooms found here are appended to the same list, so rooms that have only a
            // radiator also appear in the result.
            FillRoomModelsFromRadiators(doc, radiators, externalWalls, roomModelCollection);
            FillRoomModelsFromLivingRoomsNew(doc, livingRooms, externalWalls, roomModelCollection);
            FillWindowSystemTypes(roomModelCollection, systemTypes);
            // Runs between the two typing passes because it reads the first pass's labels. The
            // repeat pass then recomputes every system's type from its merged windows and
            // radiators. This overwrites the NonTypicalSystem labels set here by hand.
            PerformModels(roomModelCollection);
            //Повторение для очищения
            FillWindowSystemTypes(roomModelCollection, systemTypes);
            return roomModelCollection;
        }

        /// <summary>
        /// Merging happens in two rounds per room. First, within systems whose first windows face
        /// the same way, one window-only system can join a coaxial or non-typical system whose
        /// radiator lies within 2000 mm. Then, across the whole room, single-window systems absorb
        /// single-radiator systems that are within 2000 mm or whose walls line up. Merged-away
        /// systems are removed from the room.
        /// </summary>
        private static void PerformModels(IList<RoomModel> list)
        {
            // Kept outside the try so the error dialog can name the room that was being processed.
            // One failure stops all remaining rooms, because the try wraps the whole loop.
            var roomId = 0;
            try
            {
                foreach (var roomModel in list)
                {
                    roomId = roomModel.RoomId;
                    // Systems without windows are left out. The key is the text form of the first
                    // window's facing vector, so only systems whose facing vectors print
                    // identically share a group.
                    var allWindowsSystems = roomModel.WindowSystems.Where(s=>s.Windows.Count!=0).GroupBy(s => s.Windows[0].FacingOrientation.ToString()!).ToList();

                    foreach (var wg in allWindowsSystems)
                    {

                        var groupBy = wg.ToList();
                        // A group with one system has nothing to merge with.
                        if (groupBy.Count < 2)
                        {
                            continue;
                        }
                        //У нас есть окна без радиаторов
                        if (groupBy.Any(m => m.Type == WindowSystemType.WindowWithoutRad))
                        {
                            //Преобразуем его в коаксиальное
                            var windowWithoutRad = groupBy.First(m => m.Type == WindowSystemType.WindowWithoutRad);

                            //Проверяем можно ли его преобразовать в МС
                            var notTypicalSystems = groupBy.Where(m => m.Type == WindowSystemType.NonTypicalSystem).ToList();

                            //Проверяем можно ли его преобразовать в К
                            var coaxials = groupBy.Where(m => m.Type == WindowSystemType.Coaxial).ToList();
                            // Coaxial systems are tried before non-typical ones. Only the first
                            // window-only system in the group is handled per group.
                            if (coaxials.Count != 0)
                            {
                                // Revit's internal length unit is the foot, so 2000 mm becomes
                                // about 6.5617.
                                var minDist = UnitUtils.ConvertToInternalUnits(2000, UnitTypeId.Millimeters);
                                // After the first typing pass, Coaxial is only assigned when a
                                // system has both windows and radiators, so Radiators[0] exists
                                // here. Both location points are moved from their own documents
                                // into host coordinates before measuring, and the first coaxial
                                // system within range wins.
                                var to = coaxials.FirstOrDefault(s =>
                                    ToHostCoordinates(s.Radiators[0],((s.Radiators[0]).Location as LocationPoint).Point).DistanceTo(ToHostCoordinates(windowWithoutRad.Windows[0],((windowWithoutRad.Windows[0]).Location as LocationPoint).Point)) < minDist);
                                if (to == null)
                                {
                                    // Moves on to the next orientation group without handling
                                    // anything else in this group.
                                    continue;
                                }

                                // The receiving system gains the window and is relabelled
                                // non-typical. The next typing pass may change that label again.
                                to.AddWindow(windowWithoutRad.Windows[0]);
                                to.SetType(WindowSystemType.NonTypicalSystem);
                                // allWindowsSystems and groupBy are separate materialized lists,
                                // so removing from roomModel.WindowSystems does not disturb the
                                // loops over them.
                                groupBy.Remove(windowWithoutRad);
                                // The window system is removed from the room, its window now held
                                // by the receiving system; so in the non-typical branches below.
                                roomModel.WindowSystems.Remove(windowWithoutRad);
                            }
                            else
                            {
                                // With no coaxial and no non-typical system facing this way, there
                                // is nothing to attach the window to.
                                if (notTypicalSystems.Count == 0)
                                {
                                    continue;
                                }

                                // NonTypicalSystem is likewise only assigned when both counts are
                                // positive, so each candidate has a radiator to measure from.
                                if (notTypicalSystems.Count == 1)
                                {
                                    var minDist = UnitUtils.ConvertToInternalUnits(2000, UnitTypeId.Millimeters);
                                    var to = notTypicalSystems.FirstOrDefault(s =>
                                        ToHostCoordinates(s.Radiators[0],((s.Radiators[0]).Location as LocationPoint).Point).DistanceTo(ToHostCoordinates(windowWithoutRad.Windows[0],((windowWithoutRad.Windows[0]).Location as LocationPoint).Point)) < minDist);

                                    if (to == null)
                                    {
                                        continue;
                                    }

                                    // With a single candidate, the match found above is
                                    // notTypicalSystems[0]. The system keeps its non-typical type,
                                    // so no SetType is needed.
                                    notTypicalSystems[0].AddWindow(windowWithoutRad.Windows[0]);
                                    groupBy.Remove(windowWithoutRad);
                                    roomModel.WindowSystems.Remove(windowWithoutRad);
                                }
                                else
                                {
                                    // Several candidates go through the same 2000 mm search, and
                                    // the first one in group order that is close enough takes the
                                    // window.
                                    var minDist = UnitUtils.ConvertToInternalUnits(2000, UnitTypeId.Millimeters);
                                    var to = notTypicalSystems.FirstOrDefault(s =>
                                        ToHostCoordinates(s.Radiators[0],((s.Radiators[0]).Location as LocationPoint).Point).DistanceTo(ToHostCoordinates(windowWithoutRad.Windows[0],((windowWithoutRad.Windows[0]).Location as LocationPoint).Point)) < minDist);
                                    if (to == null)
                                    {
                                        continue;
                                    }

                                    to.AddWindow(windowWithoutRad.Windows[0]);
                                    groupBy.Remove(windowWithoutRad);
                                    roomModel.WindowSystems.Remove(windowWithoutRad);
                                }
                            }
                        }

                        //У нас есть радиаторы без окон
                        if (groupBy.Any(m => m.Type == WindowSystemType.RadWithoutWindow))
                        {
                            var radWithoutWindow = groupBy.Where(m =>
                                m.Type == WindowSystemType.RadWithoutWindow && m.BaseWall == null).ToList();
                            foreach (var rww in radWithoutWindow)
                            {
                                rww.SetType(WindowSystemType.NotValid);
                            }
                        }
                    }

                   
                    // A second round that ignores orientation groups and pairs window-only and
                    // radiator-only systems anywhere in the room.
                    if (roomModel.WindowSystems.Any(win => win.Type == WindowSystemType.WindowWithoutRad) &&
                        roomModel.WindowSystems.Any(win => win.Type == WindowSystemType.RadWithoutWindow))
                    {
                        
                        // Only systems holding exactly one window take part, so a window system
                        // built from several windows is never extended here.
                        var windowWithoutRad = roomModel.WindowSystems
                            .Where(win => win.Type == WindowSystemType.WindowWithoutRad)
                            .Where(win => win.Windows.Count == 1)
                            .ToList();

                        foreach (var ws in windowWithoutRad)
                        {
                            var window = ws.Windows[0];
                            // Recomputed for each window, so radiator systems absorbed by an
                            // earlier window are no longer candidates.
                            var radWithoutWindow = roomModel.WindowSystems
                                .Where(win => win.Type == WindowSystemType.RadWithoutWindow)
                                .Where(win => win.Radiators.Count == 1)
                                .ToList();

                            foreach (var rs in radWithoutWindow)
                            {
                                var radiator = rs.Radiators[0];
                                // Example: a radiator 1.2 m from the window gives about 3.94 feet,
                                // which is under 6.56 feet, so the radiator joins the window's
                                // system.
                                var distance = ToHostCoordinates(radiator, ((radiator.Location as LocationPoint).Point)).DistanceTo(ToHostCoordinates(window, ((window.Location as LocationPoint).Point)));
                                var isCoaxial = distance <
                                                UnitUtils.ConvertToInternalUnits(2000, UnitTypeId.Millimeters);
                                if (isCoaxial)
                                {
                                    ws.AddRadiator(radiator);
                                    ws.SetType(WindowSystemType.NonTypicalSystem);
                                    roomModel.WindowSystems.Remove(rs);
                                    // The loop keeps going after a merge, so one window system can
                                    // absorb several radiators that are each in range.
                                    continue;
                                }

                                // Only the radiator system's wall is checked for null before
                                // both curves are read.
                                var wallRad = rs.BaseWall;
                                var wallWindow = ws.BaseWall;

                                if (wallRad == null)
                                {
                                    continue;
                                }

                                // Both walls are read from their own documents' location curves,
                                // with no transform applied.
                                var curveRad = (wallRad.Location as LocationCurve).Curve;
                                var curveW = (wallWindow.Location as LocationCurve).Curve;
                                // IsContinued and IsParallel are project extension methods. When
                                // both hold for the two wall curves, the radiator joins the window
                                // system even if it is farther than 2000 mm away.
                                if (curveRad.IsContinued(curveW) && curveRad.IsParallel(curveW))
                                {
                                    ws.AddRadiator(radiator);
                                    ws.SetType(WindowSystemType.NonTypicalSystem);
                                    roomModel.WindowSystems.Remove(rs);

                                }
                  
                            }

                            

                        }
                    }

                
                }
            }
            catch (Exception e)
            {
                // The message ends with the RoomId of the room being processed when the exception
                // was thrown.
                TaskDialog.Show("Ошибка", $"Ошибка при преобразовании\n{e.Message}_{roomId}");
            }
        }

        /// <summary>
        /// Labels each system from its window and radiator counts. Systems with both are looked up
        /// in the typical-size table: the first window's height and width, plus one or two
        /// radiators' height and length. Returns false after showing a dialog if any lookup throws.
        /// Systems already typed before the failure keep their new labels.
        /// </summary>
        private static bool FillWindowSystemTypes(IList<RoomModel> list, IEnumerable<WindowSystemTypesDTO> systemTypes)
        {
            try
            {
                foreach (var roomModel in list)
                {
                    // Every branch below assigns type, so nothing carries over from one system to
                    // the next.
                    var type = WindowSystemType.NonTypicalSystem;
                    foreach (var windowSystem in roomModel.WindowSystems)
                    {
                        var windowCount = windowSystem.Windows.Count;
                        var rCount = windowSystem.Radiators.Count;
                        if (windowCount > 0 && rCount > 0)
                        {
                            // Only the first window's sizes are used, whatever the number of
                            // windows in the system.
                            var w_height = GetMaxOfParametersWindowInMM(windowSystem.Windows[0], WindowsHeightParamNames);
                            var w_width = GetMaxOfParametersWindowInMM(windowSystem.Windows[0], WindowsWidthParamNames);

                            // From a size string such as 22-500-1000, Item2 (500) is used as the
                            // height and Item3 (1000) as the length.
                            var r1 = GetDimensionsOfRadiatorAsTuple(windowSystem.Radiators[0]);
                            // The second slot stays 0 unless there are exactly two radiators.
                            var r_height = new[] {r1.Item2, 0};
                            var r_width = new[] {r1.Item3, 0};

                            if (rCount == 2)
                            {
                                var r2 = GetDimensionsOfRadiatorAsTuple(windowSystem.Radiators[1]);
                                r_height[1] = r2.Item2;
                                r_width[1] = r2.Item3;
                            }

                            var currentType = new[]
                            {
                            new WindowSystemTypesDTO(){
                                // The casts truncate toward zero. For example, 1499.99 mm becomes
                                // 1499, which then fails to match a table entry of 1500.
                                windowLength = (int)w_width,
                                windowHeight = (int)w_height,
                                radiatorLength = (int)r_width[0],
                                radiatorHeight = (int)r_height[0],
                            },
                            new WindowSystemTypesDTO()
                            {
                                windowLength = (int)w_width,
                                windowHeight = (int)w_height,
                                radiatorLength = rCount == 2 ? (int)r_width[1] : 0,
                                radiatorHeight = rCount == 2 ? (int)r_height[1] : 0,
                            }
                        };

                            // Matching uses WindowSystemTypesDTO's == operator. The first matching
                            // entry's systemType is taken, or null when no entry matches.
                            var t1 = systemTypes.FirstOrDefault(st => st == currentType[0])?.systemType;
                            var t2 = systemTypes.FirstOrDefault(st => st == currentType[1])?.systemType;

                            // Only exactly two radiators use the paired rule. Three or more fall
                            // to the single-radiator branch, which looks only at the first
                            // radiator.
                            if (rCount == 2)
                            {
                                // A missing table entry for either radiator makes the system
                                // non-typical. Both matched as OneOrTwoRads or NonCoaxialTwoRads
                                // gives NonCoaxialTwoRads. Any other matched pair is NotValid.
                                if (t1 == null || t2 == null)
                                    type = WindowSystemType.NonTypicalSystem;
                                else if ((t1.Value == WindowSystemType.OneOrTwoRads ||
                                            t1.Value == WindowSystemType.NonCoaxialTwoRads) &&
                                        (t2.Value == WindowSystemType.OneOrTwoRads ||
                                            t2.Value == WindowSystemType.NonCoaxialTwoRads))
                                    type = WindowSystemType.NonCoaxialTwoRads;
                                else type = WindowSystemType.NotValid;
                            }
                            else
                            {
                                // A single radiator keeps its table type only when it is Coaxial,
                                // NonCoaxialOneRad or OneOrTwoRads. Other matched types become
                                // NotValid.
                                if (t1 == null)
                                    type = WindowSystemType.NonTypicalSystem;
                                else if (t1 == WindowSystemType.Coaxial || t1 == WindowSystemType.NonCoaxialOneRad ||
                                            t1 == WindowSystemType.OneOrTwoRads)
                                    type = t1.Value;
                                else type = WindowSystemType.NotValid;
                            }
                        }
                        else if (windowCount == 0 && rCount == 0)
                        {
                            // A system built only from a wall, with no windows and no radiators.
                            type = WindowSystemType.WithoutWinAndRad;
                        }
                        else if (windowCount != 0)
                        {
                            type = WindowSystemType.WindowWithoutRad;
                        }
                        else if (rCount != 0)
                        {
                            type = WindowSystemType.RadWithoutWindow;
                        }

                        // Overwrites any earlier label, including labels set during merging.
                        windowSystem.SetType(type);
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                TaskDialog.Show("Ошибка", $"Ошибка при заполнении типа системы окон\n{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Searched in this order, on the instance first and then on its type, by
        /// GetRightRadiatorSizeParameter.
        /// </summary>
        private static string[] RadiatorSizeParamNames { get; } = { "BRU_Марка", "BRU_Габарит элемента", "Размер" };

        private static string[] WindowsHeightParamNames { get; } = { "Высота", "Примерная высота", "Высота проема", "BRU_ОкноВысота"};
        private static string[] WindowsWidthParamNames { get; } = { "Ширина", "Примерная ширина", "Ширина проема", "BRU_ОкноШирина" };

        /// <summary>
        /// Reads each named parameter from the instance and from its type. A missing parameter
        /// counts as 0. The largest value is converted from feet to millimetres and rounded to two
        /// decimals. For example, 4.92126 ft gives 1500.00, and all parameters missing gives 0.
        /// </summary>
        public static double GetMaxOfParametersWindowInMM(FamilyInstance window, string[] parameters)
        {
            // Slot 2i holds the instance value and slot 2i+1 the type value for parameter i.
            var paramValues = new double[parameters.Length*2];
            for (var i = 0; i < parameters.Length; i++)
            {
                paramValues[i*2] = window.LookupParameter(parameters[i])?.AsDouble() ?? 0;
                paramValues[i*2+1] = window.Symbol.LookupParameter(parameters[i])?.AsDouble() ?? 0;
            }
            var rounded = Math.Round(UnitUtils.ConvertFromInternalUnits(paramValues.Max(), UnitTypeId.Millimeters), 2);
            return rounded;
        }

        /// <summary>
        /// Same reading as GetMaxOfParametersWindowInMM, but zeros are dropped before taking the
        /// smallest value. Returns 0 when every value is zero or missing.
        /// </summary>
        public static double GetMinNotNullAndZeroOfParametersWindow(FamilyInstance window, string[] parameters)
        {
            var paramValues = new double[parameters.Length * 2];
            for (var i = 0; i < parameters.Length; i++)
            {
                paramValues[i * 2] = window.LookupParameter(parameters[i])?.AsDouble() ?? 0;
                paramValues[i * 2 + 1] = window.Symbol.LookupParameter(parameters[i])?.AsDouble() ?? 0;
            }
            var values = paramValues.Where(v => v != 0);
            var rounded = values.Count() == 0
                ? 0
                : Math.Round(UnitUtils.ConvertFromInternalUnits(values.Min(), UnitTypeId.Millimeters), 2);
            return rounded;
        }
        /// <summary>
        /// Splits the size string on hyphen and on Latin or Cyrillic x in either case. For example,
        /// 22-500х1000 gives 22, 500, 1000. Fewer than three parts, or any part that fails to
        /// parse, yields all zeros.
        /// </summary>
        public static double[] GetDimensionsOfRadiator(FamilyInstance radiator)
        {
            var result = new double[3];
            var res = GetRightRadiatorSizeParameter(radiator);
            var values = res.Split('-', 'x', 'х', 'X', 'Х');
            try
            {
                // GetRightRadiatorSizeParameter only returns digit runs or 0-0-0, so the three
                // values are whole numbers and parse the same in any culture.
                result[0] = double.Parse(values[0]);
                result[1] = double.Parse(values[1]);
                result[2] = double.Parse(values[2]);
            }
            catch (Exception e)
            {
                result[0] = 0;
                result[1] = 0;
                result[2] = 0;
            }

            return result;
        }
        /// <summary>
        /// Same parsing as GetDimensionsOfRadiator, returned as a tuple. FillWindowSystemTypes uses
        /// this form.
        /// </summary>
        public static (double,double,double) GetDimensionsOfRadiatorAsTuple(FamilyInstance radiator)
        {
            var result = (0.0,0.0,0.0);
            var res = GetRightRadiatorSizeParameter(radiator);
            var values = res.Split('-', 'x', 'х', 'X', 'Х');
            try
            {
                result.Item1 = double.Parse(values[0]);
                result.Item2 = double.Parse(values[1]);
                result.Item3 = double.Parse(values[2]);
            }
            catch (Exception e)
            {
                result.Item1 = 0;
                result.Item2 = 0;
                result.Item3 = 0;
            }

            return result;
        }

        /// <summary>
        /// Collects six strings, the instance and type values for each name in
        /// RadiatorSizeParamNames, with missing or non-string parameters read as empty. The first
        /// one containing a size pattern wins, and 0-0-0 is returned when none does.
        /// </summary>
        private static string GetRightRadiatorSizeParameter(FamilyInstance instance)
        {
            var paramValues = new string[RadiatorSizeParamNames.Length*2];
            for (var i = 0; i < RadiatorSizeParamNames.Length; i++)
            {
                paramValues[i*2] = instance.LookupParameter(RadiatorSizeParamNames[i])?.AsString() ?? "";
                paramValues[i*2+1] = instance.Symbol.LookupParameter(RadiatorSizeParamNames[i])?.AsString() ?? "";
            }

            // The separator class includes both Latin x and X and Cyrillic х and Х, matching the
            // characters GetDimensionsOfRadiator splits on.
            var reg = new System.Text.RegularExpressions.Regex(@"\d+[-xXхХ]\d+[-xXхХ]\d+");

            // Match is not anchored, so a string with extra text around the size pattern is also
            // accepted, and the size that matched is returned.
            var result = paramValues.Select(s => reg.Match(s)).FirstOrDefault(m => m.Success);
            return result?.Value ?? "0-0-0";
        }

        /// <summary>
        /// Walks each living room's finish-face boundary and looks for exterior walls behind it. A
        /// boundary wall counts directly when its type mark equals the masonry exterior value. A
        /// finish wall is followed by a ray through it to the first exterior wall the ray hits.
        /// Found walls become wall-only systems on the room's model.
        /// </summary>
        private static bool FillRoomModelsFromLivingRooms(Document doc, IList<Room> livingRooms, IList<Wall> externalWalls, IList<RoomModel> list)
        {
            try
            {
                var opt = new SpatialElementBoundaryOptions();
                // Finish boundaries run along finish faces, which is why finish walls appear as
                // boundary elements and need the ray search below.
                opt.SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish;

                foreach (var room in livingRooms)
                {
                    var transform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == room.Document.Title)?.Transform;
                    // The length filter is in feet, so segments of about 152 mm or shorter are
                    // skipped.
                    foreach (var boundSegment in room.GetBoundarySegments(opt).SelectMany(segL => segL).Where(s => s.GetCurve()?.Length > 0.5)) //Перебираем сегменты контура
                    {
                        var elementId = boundSegment.ElementId;
                        // -1 is the invalid element id, given to segments that have no bounding
                        // element.
                        if (elementId.IntegerValue == -1) //Если стена - без id
                            continue;

                        var element = doc.GetElement(elementId);
                        if (element == null) //Пытаемся получить элемент
                            continue;

                        // A boundary taken from a linked file reports the link instance. The
                        // actual wall is then found through LinkElementId in the linked document.
                        if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_RvtLinks)//Стена из связи
                        {
                            var linkedDocument = (element as RevitLinkInstance).GetLinkDocument();
                            var externalWall = linkedDocument.GetElement(boundSegment.LinkElementId);
                            if (externalWall == null)
                                continue;
                            var externalWallCategory = externalWall.Category.Id.IntegerValue;
                            if (externalWallCategory == (int)BuiltInCategory.OST_Walls &&
                                externalWall is Wall wall && wall.WallType.Kind == WallKind.Curtain)
                                continue;

                            // Structural columns pass the category test but fail the Wall cast
                            // below, so they are skipped.
                            if (externalWallCategory == (int)BuiltInCategory.OST_Walls ||
                                externalWallCategory == (int)BuiltInCategory.OST_StructuralColumns)
                            {
                                var wallModel = externalWall as Wall;
                                if (wallModel == null)
                                {
                                    continue;
                                }

                                if (wallModel.WallType.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK)
                                        .AsString() == "Внешняя стена. Кладка")
                                {
                                    // A system is added only when the room already has a model. A
                                    // model created here is not stored in the list.
                                    var roomModel = list.FirstOrDefault(m => m.Room.Id.IntegerValue == room.Id.IntegerValue);
                                    if (roomModel == null)
                                        roomModel = new RoomModel(room);
                                    else if (!roomModel.WindowSystems.Select(s => s.BaseWall?.Id.IntegerValue).Contains(wallModel.Id.IntegerValue))
                                        roomModel.AddWindowSystem(new WindowSystem(wallModel));
                                }
                            }
                        }
                        else //Стена из основного файла
                        {
                            if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Walls &&
                                element is Wall && (element as Wall).WallType.Kind == WallKind.Curtain)
                                continue;

                            if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Walls)
                            {
                                var wallModel = element as Wall;
                                if (wallModel == null)
                                {
                                    continue;
                                }

                                if (wallModel.WallType.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_MARK)
                                        .AsString() == "Внешняя стена. Кладка")
                                {
                                    var roomModel = list.FirstOrDefault(m => m.Room.Id.IntegerValue == room.Id.IntegerValue);
                                    if (roomModel == null) roomModel = new RoomModel(room);
                                    if (!roomModel.WindowSystems.Select(s => s.BaseWall?.Id.IntegerValue)
                                            .Contains(wallModel.Id.IntegerValue))
                                        roomModel.AddWindowSystem(new WindowSystem(wallModel));
                                }
                                else if (wallModel.Name.Contains("Отделка"))
                                {
                                    // Evaluates the finish wall's location curve at its normalized
                                    // midpoint. A ray is drawn from the room's location point to
                                    // that midpoint and moved into host coordinates with the room
                                    // document's transform.
                                    var lineMiddle = (wallModel.Location as LocationCurve).Curve.Evaluate(0.5, false);
                                    var line = (Line.CreateBound(
                                            (room.Location as LocationPoint).Point,
                                            lineMiddle)
                                        .CreateTransformed(transform) as Line);
                                    // Extends the ray 100 mm past the finish wall so that it
                                    // reaches into the exterior wall behind it.
                                    line = Line.CreateBound(line.GetEndPoint(0), line.GetEndPoint(1) + line.Direction * UnitUtils.ConvertToInternalUnits(100, UnitTypeId.Millimeters));
                                    Wall wallBase = null;
                                    foreach (var wall in externalWalls) // Проверка нахождения наружных стен в отрезке от комнаты к отделке
                                    {
                                        var inverseTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == wall.Document.Title)?.Transform.Inverse;
                                        foreach (var geoObj in wall.get_Geometry(new Options()))
                                        {
                                            if (geoObj is Solid solid)
                                            {
                                                var c = line.CreateTransformed(inverseTransform);
                                                // The intersection test uses the host-coordinate ray
                                                // against each wall's solids as they come from the
                                                // wall's own document.
                                                var intersect = solid.IntersectWithCurve(line, new SolidCurveIntersectionOptions());
                                                if (intersect.SegmentCount > 0)
                                                {
                                                    wallBase = wall;
                                                    break;
                                                }
                                            }
                                        }

                                        if (wallBase != null)
                                        {
                                            break;
                                        }
                                    }

                                    // Finish walls with no exterior wall on the ray contribute
                                    // nothing.
                                    if (wallBase == null)
                                    {
                                        continue;
                                    }
                                    var roomModel = list.FirstOrDefault(m => m.Room.Id.IntegerValue == room.Id.IntegerValue);
                                    if (roomModel == null)
                                        roomModel = new RoomModel(room);
                                    if (!roomModel.WindowSystems.Select(s => s.BaseWall?.Id.IntegerValue)
                                            .Contains(wallBase.Id.IntegerValue))
                                        roomModel.AddWindowSystem(new WindowSystem(wallBase));
                                }
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                TaskDialog.Show("Ошибка", $"Ошибка при заполнении модели по жилым помещениям\n{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Works from the walls instead of the rooms. For each exterior wall, the room on either
        /// side is looked up, and the wall becomes a wall-only system when that room is one of the
        /// collected living rooms. The ids query is lazy, so it is re-evaluated on every Contains
        /// call.
        /// </summary>
        private static bool FillRoomModelsFromLivingRoomsNew(Document doc, IList<Room> livingRooms, IList<Wall> externalWalls, IList<RoomModel> list)
        {
            try
            {
                var ids = livingRooms.Select(r => r.Id.IntegerValue);
                foreach (var wall in externalWalls)
                {
                    var foundRoom = GetRoomFromWall(wall);
                    if (foundRoom == null)
                        continue;

                    if (!ids.Contains(foundRoom.Id.IntegerValue))
                        continue;

                    // Only a model already in the list keeps the new system, because a newly
                    // created one is not added to the list.
                    var roomModel = list.FirstOrDefault(m => m.Room.Id.IntegerValue == foundRoom.Id.IntegerValue) ??
                                    new RoomModel(foundRoom);

                    // A wall already used as some system's base wall is not added twice.
                    if (!roomModel.WindowSystems.Select(s => s.BaseWall?.Id.IntegerValue)
                            .Contains(wall.Id.IntegerValue))
                        roomModel.AddWindowSystem(new WindowSystem(wall));
                }
                return true;
            }
            catch (Exception e)
            {
                TaskDialog.Show("Ошибка", $"Ошибка при заполнении модели по жилым помещениям\n{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Probes two points 3 feet (about 914 mm) to each side of the wall's midpoint along its
        /// Orientation, raised 3 feet. Each probe is moved into host coordinates and then into each
        /// document's coordinates in turn. The first room found wins, trying the first side before
        /// the other within each document. Unlike GetRoomAtPoint, there is no living-room filter
        /// here.
        /// </summary>
        private static Room GetRoomFromWall(Wall wall)
        {
            var transform = StartCollector.Transforms.FirstOrDefault(t=>t.Document.Title == wall.Document.Title)?.Transform;
            var center = (((wall.Location) as LocationCurve).Curve.Evaluate(0.5, false))
                .Add(new XYZ(0,0,3));
            var p1 = center + wall.Orientation*3;
            var p2 = center + wall.Orientation * -3;
            foreach (var docTransform in StartCollector.Transforms)
            {
                var foundRoom = docTransform.Document.GetRoomAtPoint(
                    docTransform.Transform.Inverse.OfPoint(
                        transform.OfPoint(p1))) 
                                ?? docTransform.Document.GetRoomAtPoint(
                                    docTransform.Transform.Inverse.OfPoint(
                                        transform.OfPoint(p2)));
                if(foundRoom!=null)
                    return foundRoom;
            }
            return null;
        }

        /// <summary>
        /// Each radiator is placed in the room found from its largest solid's centroid, using the
        /// shorter 100 mm side probes. It is then tied to the exterior wall its probe line crosses.
        /// Radiators without a room or a wall are skipped. New room models are appended to the
        /// list.
        /// </summary>
        private static bool FillRoomModelsFromRadiators(Document doc, IList<FamilyInstance> radiators, IList<Wall> externalWalls, IList<RoomModel> list)
        {
            var str = "";
            try
            {
                foreach (var radiator in radiators)
                {
                    var baseRoom = GetRoomFromFamilyInstance(doc, radiator, false);
                    if (baseRoom == null)
                        continue;
                    Wall baseWall = null;
                    try
                    {
                         baseWall = GetBaseWallFromRadiator(externalWalls, radiator);
                    }
                    catch
                    {
                        if (str != "")
                            str += baseRoom.Id.IntegerValue;
                    }

                    if(str!="") throw new Exception(str);

                    // Radiators with no exterior wall within 500 mm of their centre along the
                    // facing direction are left out.
                    if (baseWall == null)
                            continue;

                    var roomModel = list.FirstOrDefault(rm => rm.Room.Id.IntegerValue == baseRoom.Id.IntegerValue);

                    if (roomModel == null)
                    {
                        roomModel = new RoomModel(baseRoom);
                        list.Add(roomModel);
                    }

                    // The first radiator of an empty room creates a system from its wall. Later
                    // radiators are passed with their wall to RoomModel.AddRadiator.
                    if (roomModel.WindowSystems.Count == 0)
                    {
                        var ws = new WindowSystem(baseWall, radiator, baseRoom);
                        roomModel.AddWindowSystem(ws);
                    }
                    else roomModel.AddRadiator(baseWall, radiator);
                    
                }

                return true;
            }
            catch (Exception e)
            {
                TaskDialog.Show("Ошибка", $"Ошибка при заполнении модели по радиаторам\n{e.Message}");
                return false;
            }
        }

        /// <summary>
        /// Places each window in its room using the 500 mm side probes and appends new room models.
        /// The first window of a room starts a system, and later windows go through
        /// RoomModel.AddWindow.
        /// </summary>
        private static bool FillRoomModelsFromWindows(Document doc, IList<FamilyInstance> windows, IList<RoomModel> list)
        {
            try
            {
                foreach (var window in windows)
                {
                    var baseRoom = GetRoomFromFamilyInstance(doc, window);
                    if (baseRoom == null)
                        continue;

                    var roomModel = list.FirstOrDefault(rm => rm.Room.Id.IntegerValue == baseRoom.Id.IntegerValue);

                    if (roomModel == null)
                    {
                        roomModel = new RoomModel(baseRoom);
                        list.Add(roomModel);
                    }

                    if (roomModel.WindowSystems.Count == 0)
                    {
                        var ws = new WindowSystem(window, baseRoom);
                        roomModel.AddWindowSystem(ws);
                    }
                    else roomModel.AddWindow(window);
                }

                return true;
            }
            catch (Exception e)
            {
                TaskDialog.Show("Ошибка", $"Ошибка при заполнении модели по окнам\n{e.Message}");
                return false;
            }
        }

        private static Wall GetBaseWallFromRadiator(IList<Wall> externalWalls, FamilyInstance radiator)
        {
            var transformRadiator = StartCollector.Transforms.FirstOrDefault(t=>t.Document.Title == radiator.Document.Title)?.Transform;
            // One inverse transform, taken from the first wall's document, is applied for every
            // wall. The probe is therefore positioned for walls from that document.
            var transformWall = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == externalWalls.First().Document.Title)?.Transform;
            transformWall = transformWall.Inverse;

            var centerRadiator = transformWall.OfPoint(transformRadiator.OfPoint(((radiator.Location) as LocationPoint).Point));

            var offset = UnitUtils.ConvertToInternalUnits(500, UnitTypeId.Millimeters);
            var probeLine = Line.CreateBound(centerRadiator.Add(radiator.FacingOrientation * offset), centerRadiator.Add(radiator.FacingOrientation * -offset));
            Wall found = null;
            foreach (var wall in externalWalls)
            {
                foreach (var wallSolid in wall.GetSolids())
                {
                    if(wallSolid == null)
                        continue;
                    var intersection = wallSolid.IntersectWithCurve(probeLine, new SolidCurveIntersectionOptions());
                    if (intersection.SegmentCount > 0)
                    {
                        found = wall;
                        break;
                    }
                }

                if (found != null)
                {
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Returns the host room directly when the instance is hosted by a room. Otherwise it tries
        /// a point raised 250 mm, then the same point shifted along the reversed facing direction,
        /// then along the facing direction. Windows use 500 mm and radiators 100 mm. Example: a
        /// window at (10,0,0) facing +X is probed at (10,0,0.82), then (8.36,0,0.82), then
        /// (11.64,0,0.82) feet.
        /// </summary>
        private static Room GetRoomFromFamilyInstance(Document doc, FamilyInstance instance, bool isWindow = true)
        {
            if (instance.Location == null)
                return null;
            if (instance.Host != null && instance.Host is Room room)
                return room;

            var transform = StartCollector.Transforms.FirstOrDefault(t=>t.Document.Title == instance.Document.Title)?.Transform;

            var point = isWindow
                ? transform.OfPoint(((instance.Location) as LocationPoint).Point)
                : transform.OfPoint(instance.GetMaxSolid().ComputeCentroid());

            var multiplier = isWindow ? 500 : 100;
            var offsetTop = 250;

            var normal = -instance.FacingOrientation * UnitUtils.ConvertToInternalUnits(multiplier, UnitTypeId.Millimeters);
            var topOffset = XYZ.BasisZ * UnitUtils.ConvertToInternalUnits(offsetTop, UnitTypeId.Millimeters);

            point = point.Add(topOffset);

            
            var foundRoom = GetRoomAtPoint(point) ??
                            GetRoomAtPoint(point.Add(normal)) ??
                            GetRoomAtPoint(point.Add(-normal));
            return foundRoom;
        }

        /// <summary>
        /// Queries every document except those whose title contains HVAC, each in its own
        /// coordinates. It keeps rooms whose category parameter is Жилье and whose purpose
        /// parameter is not МОП, and whose name is not in IgnoreRooms. The first match in
        /// Transforms order is returned, or null.
        /// </summary>
        private static Room GetRoomAtPoint(XYZ point)
        {
            var foundRoom = StartCollector.Transforms
                .Where(t=>!t.Document.Title.Contains("HVAC"))
                .Select(t=>t.Document.GetRoomAtPoint(t.Transform.Inverse.OfPoint(point)))
                .Where(r=>r!=null)
                .Where(room => room.LookupParameter("BRU_Категория помещения")?.AsString() == "Жилье" && room.LookupParameter("BRU_НазначениеПомещения")?.AsString() != "МОП")
                .Where(r=>!IgnoreRooms.Contains(r.get_Parameter(BuiltInParameter.ROOM_NAME).AsString()))
                .FirstOrDefault(d => d != null);
            return foundRoom;
        }

        /// <summary>
        /// Compared with exact, case-sensitive string equality against the room name.
        /// </summary>
        private static string[] IgnoreRooms { get; } =
            { "Балкон", "Лоджия (холодная)", "Постирочная", "Терраса", "Терраса на земле" };

        /// <summary>
        /// Documents are matched by title, so two documents with the same title share the first
        /// matching transform. Returns null when no transform matches.
        /// </summary>
        internal static XYZ ToHostCoordinates(Element element, XYZ point) => StartCollector.Transforms.FirstOrDefault(t=>t.Document.Title == element.Document.Title)?.Transform.OfPoint(point) ;
        internal static XYZ ToLinkCoordinates(Element element, XYZ point) => StartCollector.Transforms.FirstOrDefault(t=>t.Document.Title == element.Document.Title)?.Transform.Inverse.OfPoint(point);
    }
}
