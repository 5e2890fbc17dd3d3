/*
 * Checks radiators at window systems that contain a floor-level window, meaning one whose sill
 * height is at most 300 mm. Exec fills the shared collections when they are null, picks those
 * window systems from the room models through GetWinsystemsOnFloor and passes them to
 * CheckRadiatorsNearWindsOnFloor. For each system the check requires at least one radiator. Every
 * radiator's height must equal 900, and a 2000 mm line through the radiator location along its
 * facing direction must meet no solid of the system's windows. Failures are logged, marked through
 * AddFailureId and counted per window system in the inherited counters, and the command passes
 * only when no system fails.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Model;
using System;
using System.Collections.Generic;

using Document = Autodesk.Revit.DB.Document;
using View = Autodesk.Revit.DB.View;
using ViewType = Autodesk.Revit.DB.ViewType;
using TELTAFEN.Helpers;
using TELTAFEN.Extensions;
using System.Linq;

namespace TELTAFEN.Commands.Radiators.Locations
{
    /// <summary>
    /// Проверка расположения радиаторов у окон в пол и балконных блоков
    /// </summary>
    
    [Transaction(TransactionMode.Manual)]
    class CmdLocationNotCoaxialWinds : TELTAFENCommand
    {
        /// <summary>
        /// Supplies the fixed title, group, tab and description; the description text also becomes
        /// the log title in Exec.
        /// </summary>
        public CmdLocationNotCoaxialWinds() : this("5. Расположение радиаторов. Высота радиаторов у окон в пол и балконных блоков",
            "Жилая часть", "1. Радиаторы отопления",
            "В местах балконных дверей и остекления «в пол» применять радиаторы высотой 900 мм,\n" +
                "располагать на фасадной стене, при необходимости - расположить радиаторы с двух сторон остекления.")
        { }

        /// <summary>
        /// Параметр, отвечающий за максимальную высоту подоконника у окна в пол
        /// </summary>
        private int MaxElevForWindowsOnFloor { get; } = 300; // в мм

        /// <summary>
        /// Name of the room parameter whose text labels each message; when the room lacks it, the
        /// label is empty.
        /// </summary>
        private string PremisePartNumberPN { get; } = "ADSK_Номер помещения квартиры";
        /// <summary>
        /// Compared for exact equality with the height from RoomModelCollector, so any other value
        /// fails.
        /// </summary>
        private int RadiatorHeight { get; } = 900; // в мм

        /// <param name="name">Имя команды</param>
        /// <param name="groupName">Имя группы команд, вкладки и т.д.</param>
        /// <param name="tabItemName">Название пункта "вкладка"</param>
        /// <param name="description">Описание команды</param>
        public CmdLocationNotCoaxialWinds(string name, string groupName, string tabItemName, string description) : base(name, groupName, tabItemName, description)
        {
        }

        /// <summary>
        /// <iCode>
        /// В местах балконных дверей и остекления в пол применять радиаторы высотой 900 мм, располагать на фасадной стене, при необходимости-расположить радиаторы с двух сторон остекления.
        /// 
        /// У каждой оконной системы с окном в пол должен быть радиатор
        /// 
        /// </iCode>
        /// </summary>
        protected override bool Exec(UIDocument uiDoc, Document doc)
        {
            // Each collector runs only when its static result is still null, so data already
            // gathered by an earlier command is reused.
            if (StartCollector.Transforms == null) StartCollector.CollectAll(doc);
            if (RoomModelCollector.Collection == null) RoomModelCollector.CollectRoomModelCollection(doc, false);


            var rooms = RoomModelCollector.Collection;

            var winSystemsOnFloor = GetWinsystemsOnFloor(rooms);

            var log = new LogModel(Description, "", "");
            var isSuccess = CheckRadiatorsNearWindsOnFloor(winSystemsOnFloor, log);

            AddLog(log);
            return isSuccess;

        }

        private List<WindowSystem> GetWinsystemsOnFloor(List<RoomModel> rooms)
        {
            // A system is kept when any one of its windows passes IsSillOnFloor; all of its
            // windows and radiators are still checked later.
            var winSystemsOnFloor = rooms
                .SelectMany(room => room.WindowSystems)
                .Where(ws => ws.Windows.Any(IsSillOnFloor))
                .ToList(); //Собраны оконные системы, в которых есть окно с высотой подоконника не более 300

            return winSystemsOnFloor;
        }

        private bool CheckRadiatorsNearWindsOnFloor(List<WindowSystem> winSystemsOnFloor, LogModel log)
        {
            var result = false;
            // Both counters are reset here, so they describe only the systems passed to this call.
            NotValidCheckableCount = 0;
            AllCheckableCount = 0;

            // With no floor-level windows, the check logs that nothing was found and fails,
            // leaving both counters at zero.
            if (winSystemsOnFloor.Count() == 0)
            {
                var msg = "Отсутсвуют элементы для проверки";
                log.AddToLogProject(msg);
                log.AddToLogReport(msg);
                return result;
            }

            foreach (var ws in winSystemsOnFloor)
            {
                // The conditional access keeps a missing parameter on the Parent element from
                // throwing; the part number is then null and prints as empty.
                var partNumber = ws.Parent.LookupParameter(PremisePartNumberPN)?.AsString();

                // A system with no radiator counts as checked and invalid, and no element id is
                // marked for it.
                if (ws.Radiators.Count == 0)
                {
                    var err = $"В части помещения {partNumber} id:{ws.Parent.Id.IntegerValue}" +
                        $" отсутствует радиатор у окна в пол";
                    var reportErr = $"В части помещения {partNumber} отсутствует радиатор у окна в пол";
                    AllCheckableCount++;
                    log.AddToLogProject(err);
                    log.AddToLogReport(reportErr);
                    NotValidCheckableCount++;
                }
                else
                {
                    // Radiators are checked in order, and checking stops at the first one that
                    // fails, so a system counts as invalid at most once.
                    foreach (FamilyInstance rad in ws.Radiators)
                    {
                        var isOk = true;
                        var radDims = RoomModelCollector.GetDimensionsOfRadiatorAsTuple(rad);
                        var radHeight = radDims.Item2;
                        // Example: a radiator of height 600 fails here, but its position is still
                        // tested, so one radiator can log both a height and a position message.
                        if (radHeight != RadiatorHeight)
                        {
                            var err = $"В части помещения {partNumber} id:{ws.Parent.Id.IntegerValue} " +
                                $"высота радиатора id:{rad.Id.IntegerValue} {radHeight}мм." +
                                $" Стандартное значение - {RadiatorHeight}мм";
                            var reportErr =
                                $"В части помещения {partNumber} высота радиатора {radHeight}мм." +
                                $" Стандартное значение - {RadiatorHeight}мм";
                            log.AddToLogProject(err);
                            log.AddToLogReport(reportErr);
                            AddFailureId(rad.Id);
                            isOk = false;
                        }

                        var isRadiatorOnWindowWall = true;
                        //Радиатор находится на линии, проходящей через окно из центра радиатора перпендикулярно плоскости, на которой расположено окно

                        var radLocation = ((rad.Location) as LocationPoint).Point;
                        // The test line runs from 1000 mm behind to 1000 mm in front of the
                        // radiator location along its facing orientation, 2000 mm in all,
                        // converted to internal units.
                        var offset = -rad.FacingOrientation *
                            UnitUtils.ConvertToInternalUnits(1000, UnitTypeId.Millimeters);
                        // The ends are moved into host coordinates with the radiator's document
                        // transform, then, for each window, into the window's document with the
                        // inverse of its own.
                        var p1 = RoomModelCollector.ToHostCoordinates(rad, radLocation.Add(offset));
                        offset = rad.FacingOrientation *
                            UnitUtils.ConvertToInternalUnits(1000, UnitTypeId.Millimeters);
                        var p2 = RoomModelCollector.ToHostCoordinates(rad, radLocation.Add(offset));

                        foreach (FamilyInstance win in ws.Windows)
                        {
                            // Solids are computed again for each window inside each radiator's
                            // loop.
                            var solids = GetSolid(win);
                            // The line runs from the front point to the back point; its direction
                            // has no effect on whether it intersects a solid.
                            var winLine = Line.CreateBound(RoomModelCollector.ToLinkCoordinates(win, p2), RoomModelCollector.ToLinkCoordinates(win, p1));

                            foreach (var solid in solids) //Могут быть вложеные семейства, возможно с разными Solids
                            {
                                SolidCurveIntersection intersect =
                                    solid.IntersectWithCurve(winLine, new SolidCurveIntersectionOptions());
                                // Any intersected segment means a window lies on the radiator's
                                // facing line within 1000 mm, which is reported as the radiator
                                // not being on the facade wall. The first hit stops the search
                                // over this window's solids.
                                if (intersect.SegmentCount != 0)
                                {
                                    var err = $"В части помещения {partNumber} id:{ws.Parent.Id.IntegerValue} " +
                                        $"радиатор id:{rad.Id.IntegerValue} расположен не на фасадной стене";
                                    var reportErr = $"В части помещения {partNumber} радиатор расположен не на фасадной стене";
                                    log.AddToLogProject(err);
                                    log.AddToLogReport(reportErr);
                                    AddFailureId(rad.Id);
                                    isRadiatorOnWindowWall = false;
                                    break;
                                }
                            }
                            // One hit is enough, so the remaining windows of the system are not
                            // tested for this radiator.
                            if (!isRadiatorOnWindowWall)
                            {
                                break;
                            }
                        }

                        // A height or position failure counts the system as invalid once and skips
                        // its remaining radiators.
                        if (!isRadiatorOnWindowWall || !isOk)
                        {
                            NotValidCheckableCount++;
                            break;
                        }
                    }
                    // Every system with radiators counts once toward the total, whether it passed
                    // or not, so AllCheckableCount ends equal to the number of systems given.
                    AllCheckableCount++;
                }
            }
            // Example: five systems with one failing give 5 checked, 1 invalid and a result of
            // false.
            result = NotValidCheckableCount <= 0;
            return result;
        }

        /// <summary>
        /// The solids of the first geometry object when it is a family instance, otherwise those of
        /// the element's own geometry; solids with zero volume are dropped because they carry no
        /// body to intersect.
        /// </summary>
        public static List<Solid> GetSolid(Element elem)
        {
            // References are computed and non-visible objects included, so hidden parts of a
            // family can also yield solids.
            Options geomOptions = new Options();
            geomOptions.ComputeReferences = true;
            geomOptions.IncludeNonVisibleObjects = true;
            
            GeometryElement geomElem = elem.get_Geometry(geomOptions);
            GeometryInstance geomInst = geomElem
                .FirstOrDefault() as GeometryInstance;
            // When the first object is a GeometryInstance, its instance geometry is used, which is
            // already placed by the instance transform; otherwise the element's own geometry is
            // used as returned.
            GeometryElement instGeom = geomInst?.GetInstanceGeometry() ?? geomElem;
            // Null is returned only when get_Geometry itself gave null.
            if (instGeom == null) return null;
            else
            {
                List<Solid> solids = instGeom
                    .Where(it => it is Solid)
                    .Where(it => (it as Solid).Volume > 0)
                    .Cast<Solid>().ToList();
                return solids;
            }
        }

        /// <summary>
        /// For each floor-level window, adds the first window system from the rooms whose window
        /// list contains it, or null when none does. The result follows the window order, so a
        /// system holding two such windows appears twice.
        /// </summary>
        private List<WindowSystem> GetWindowSystemsOnFloor(List<RoomModel> rooms, List<FamilyInstance> windowsOnFloor)
        {
            var windowSystemsOnFloor = new List<WindowSystem>();

            var allWindowSystemsOnFloor = rooms.SelectMany(room => room.WindowSystems).ToList();
            foreach (var window in windowsOnFloor)
            {
                var windowSystemWithDoor = allWindowSystemsOnFloor.Where(sys => sys.Windows.Contains(window)).FirstOrDefault();
                windowSystemsOnFloor.Add(windowSystemWithDoor);
            }
            return windowSystemsOnFloor;
        }

        /// <summary>
        /// Flattens every window of every window system in the rooms and keeps those that
        /// IsWindowOnFloor accepts.
        /// </summary>
        private List<FamilyInstance> GetWindowsOnFloor(List<RoomModel> collection)
        {
            var windowsOnFloor = collection
                .SelectMany(room => room.WindowSystems)
                .SelectMany(winsys => winsys.Windows)
                .Where(IsWindowOnFloor).ToList();
            return windowsOnFloor;
        }

        /// <summary>
        /// Reads the sill height parameter, converts it from internal units to millimetres and
        /// compares it with MaxElevForWindowsOnFloor; e.g. a 250 mm sill is on the floor, a 301 mm
        /// sill is not, and exactly 300 mm still counts.
        /// </summary>
        private bool IsSillOnFloor(FamilyInstance w)
        {
            return (UnitUtils.ConvertFromInternalUnits(w.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM)
                .AsDouble(), UnitTypeId.Millimeters) <= MaxElevForWindowsOnFloor);
        }
        /// <summary>
        /// Same sill test as IsSillOnFloor, with millimetres given through DisplayUnitType.
        /// </summary>
        private bool IsWindowOnFloor(FamilyInstance it)
        {
            return (UnitUtils.ConvertFromInternalUnits(it.get_Parameter(BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM)
                .AsDouble(), DisplayUnitType.DUT_MILLIMETERS) <= MaxElevForWindowsOnFloor);
        }
    }
}
