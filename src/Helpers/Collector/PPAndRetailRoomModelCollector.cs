using TELTAFEN.Extensions;
using TELTAFEN.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Helpers.Collector {
    /// <summary>
    /// Класс для сбора RoomModel для помещений ПП и розничных помещений
    /// </summary>
    class PPAndRetailRoomModelCollector {
        private static List<RoomModel> _collectionPP;
        private static List<RoomModel> _collectionRetail;

        /// <summary>
        /// Свойство с коллекцией помещений ПП
        /// </summary>
        public static List<RoomModel> CollectionPP { get => _collectionPP; }
        /// <summary>
        /// Свойство с коллекцией помещений "Розничный зал"
        /// </summary>
        public static List<RoomModel> CollectionRetail { get => _collectionRetail; }

        /// <summary>
        /// Метод сбора помещений и создания коллекции
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="onlyActiveView"></param>
        /// <returns></returns>
        public static List<RoomModel> CollectRoomModelCollection(Document doc, bool onlyActiveView = false) {
            // Cached documents are reused if present, otherwise all documents are collected again.
            var docs = StartCollector.Documents ?? StartCollector.CollectAllDocs(doc);
            var windows = onlyActiveView ? StartCollector.CollectWindows(docs, doc.ActiveView) : StartCollector.CollectWindows(docs);
            var radiators = onlyActiveView ? StartCollector.CollectRadiators(docs, doc.ActiveView) : StartCollector.CollectRadiators(docs);
            var roomPP = onlyActiveView ? StartCollector.CollectPPRooms(docs, doc.ActiveView) : StartCollector.CollectPPRooms(docs);
            var roomRetail = onlyActiveView ? StartCollector.CollectRetailRooms(docs, doc.ActiveView) : StartCollector.CollectRetailRooms(docs);
            // Windows and radiators are passed to both room sets; each set keeps only the ones
            // whose room is in that set.
            _collectionPP = CreateRoomModelCollection(doc, windows, radiators, roomPP);
            _collectionRetail= CreateRoomModelCollection(doc, windows, radiators, roomRetail);
            // Only the PP list is returned; the retail list is reached through CollectionRetail.
            return _collectionPP;
        }

        /// <summary>
        /// Метод создания коллекции RoomModel
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="windows"></param>
        /// <param name="radiators"></param>
        /// <param name="rooms"></param>
        /// <returns></returns>
        private static List<RoomModel> CreateRoomModelCollection(Document doc, IList<FamilyInstance> windows, IList<FamilyInstance> radiators, IList<Room> rooms) {
            var collection = new List<RoomModel>();
            // Order matters: rooms must exist before windows are placed, and windows must exist
            // before radiators can join a window's system.
            FillRoomModelsFromRoom(rooms, collection);
            FillRoomModelsFromWindows(doc, windows, collection);
            FillRoomModelsFromRadiators(doc, radiators, collection);
            FillWindowSystemTypes(collection);
            return collection;
        }

        /// <summary>
        /// Метод определения типа оконной системы
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private static bool FillWindowSystemTypes(IList<RoomModel> list) {
            try {
                foreach(var item in list.SelectMany(i => i.WindowSystems)) {
                    // A system with neither windows nor radiators is left without a type.
                    if(item.Windows.Count != 0 && item.Radiators.Count != 0) item.SetType(Enums.WindowSystemType.Coaxial);
                    else if(item.Windows.Count == 0 && item.Radiators.Count != 0) item.SetType(Enums.WindowSystemType.RadWithoutWindow);
                    else if(item.Windows.Count != 0 && item.Radiators.Count == 0) item.SetType(Enums.WindowSystemType.WindowWithoutRad);
                }
                return true;
            }catch(Exception ex) {
                TaskDialog.Show("Ошибка", "Ошибка при заполнении типа системы окон\n" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Метод заполнения РумМодел данными для радиаторов
        /// </summary>
        /// <param name="list"></param>
        /// <param name="radiators"></param>
        /// <param name="doc"></param>
        private static bool FillRoomModelsFromRadiators(Document doc, IList<FamilyInstance> radiators, IList<RoomModel> list) {
            try {
                // Deferred query: it is read again on every Contains call, so it reflects the list
                // as it stands.
                var roomArray = list.Select(r => r.Room.Id.IntegerValue);
                foreach(var radiator in radiators) {
                    // For a radiator, the room is searched from the centroid of its largest solid,
                    // shifted 100 mm along its facing direction.
                    Room baseRoom = GetRoomFromFamilyInstance(doc, radiator, false);
                    if(baseRoom == null) continue;
                    if(roomArray.Contains(baseRoom.Id.IntegerValue)) {
                        var roomModel = list.FirstOrDefault(r => r.Room.Id.IntegerValue == baseRoom.Id.IntegerValue);
                        // A room with no systems yet gets a system made from the radiator alone.
                        if(roomModel.WindowSystems.Count == 0) {
                            var wSystem = new WindowSystem(radiator, true, baseRoom);
                            roomModel.AddWindowSystem(wSystem);
                        }
                        else {
                            // Only windows already grouped in this room are candidates; a radiator
                            // with no window within 1500 mm starts its own system.
                            var window = GetWindowNearRadiator(roomModel.WindowSystems.SelectMany(ws => ws.Windows), radiator);
                            if(window == null) {
                                var wSystem = new WindowSystem(radiator, true, baseRoom);
                                roomModel.AddWindowSystem(wSystem);
                            }
                            else {
                                // The system found this way holds the window, since the window
                                // came from these same systems.
                                var windowSystem = roomModel.WindowSystems.FirstOrDefault(ws => ws.Windows.Select(w => w.Id.IntegerValue).Contains(window.Id.IntegerValue));
                                windowSystem.AddRadiator(radiator);
                            }
                        }
                    }
                }
                return true;
            }catch(Exception e) {
                TaskDialog.Show("Ошибка", "Ошибка при заполнении модели по радиаторам\n" + e.Message);
                return false;
            }
        }
        
        /// <summary>
        /// Метод сбора ближайшего окна к радиатору
        /// </summary>
        /// <param name="windows"></param>
        /// <param name="radiator"></param>
        /// <returns></returns>
        private static FamilyInstance GetWindowNearRadiator(IEnumerable<FamilyInstance> windows, FamilyInstance radiator) {
            if(windows.Count() == 0) return null;
            // The radiator point is moved to the host coordinates with its own document transform,
            // then into each window's document with that document's inverse; documents are
            // matched by Title only.
            var radiatorTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == radiator.Document.Title)?.Transform;
            var pointRadiator = radiatorTransform.OfPoint((radiator.Location as LocationPoint).Point);
            double Distance(FamilyInstance w) => (w.Location as LocationPoint).Point.DistanceTo(RoomModelCollector.ToLinkCoordinates(w, pointRadiator));
            // Returns the nearest window closer than 1500 mm.
            var windowFromRad = windows.OrderBy(Distance).FirstOrDefault(w => Distance(w) < UnitUtils.ConvertToInternalUnits(1500, UnitTypeId.Millimeters));
            return windowFromRad;
        }

        /// <summary>
        /// Метод заполнения коллекции РумМодел данными для окон
        /// </summary>
        /// <param name="list"></param>
        /// <param name="windows"></param>
        /// <param name="doc"></param>
        /// <returns></returns>
        private static bool FillRoomModelsFromWindows(Document doc, IList<FamilyInstance> windows, List<RoomModel> list) {
            try {
                var roomArray = list.Select(l => l.Room.Id.IntegerValue);
                foreach(var window in windows) {
                    Room baseRoom = GetRoomFromFamilyInstance(doc, window);
                    if(baseRoom == null) continue;
                    if(roomArray.Contains(baseRoom.Id.IntegerValue)) {
                        var windowSystem = new WindowSystem(window, baseRoom);
                        // Every window makes its own system; windows are merged only through
                        // radiators later.
                        list.FirstOrDefault(i => i.Room.Id.IntegerValue == baseRoom.Id.IntegerValue).AddWindowSystem(windowSystem);
                    }
                }
                return true;
            }catch(Exception e) {
                TaskDialog.Show("Ошибка", "Ошибка при заполнении модели по окнам\n" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Метод заполнения коллекции РумМодел данными для помещений
        /// </summary>
        /// <param name="rooms"></param>
        /// <param name="list"></param>
        private static void FillRoomModelsFromRoom(IList<Room> rooms, List<RoomModel> list) {
            foreach(var room in rooms) {
                var roomModel = new RoomModel(room);
                list.Add(roomModel);
            }
        }
        
        /// <summary>
        /// Метод получения помещения из FamilyInstance
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="instance"></param>
        /// <param name="isWindow"></param>
        /// <returns></returns>
        private static Room GetRoomFromFamilyInstance(Document doc, FamilyInstance instance, bool isWindow = true) {
            if(instance.Location == null) return null;
            // A host that is a room is taken directly, with no point search.
            if(instance.Host != null && instance.Host as Room != null) return instance.Host as Room;
            var transform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == instance.Document.Title)?.Transform;
            // Windows use their location point; other instances use the centroid of their largest
            // solid. Either point, and the shift below, is moved into host coordinates.
            XYZ point = isWindow ? transform.OfPoint((instance.Location as LocationPoint).Point) : transform.OfPoint(instance.GetMaxSolid().ComputeCentroid());
            var moveVector = transform.OfVector(isWindow? -instance.FacingOrientation * UnitUtils.ConvertToInternalUnits(500, UnitTypeId.Millimeters) : -instance.FacingOrientation * UnitUtils.ConvertToInternalUnits(100, UnitTypeId.Millimeters));
            // The room is tried at the point, then shifted against the facing direction (500 mm
            // for windows, 100 mm otherwise), then along it; each try checks every document in
            // turn and the first room found wins.
            var roomFound = StartCollector.Transforms.Select(d => d.Document.GetRoomAtPoint(d.Transform.Inverse.OfPoint(point))).FirstOrDefault(d => d != null) ??
                            StartCollector.Transforms.Select(d => d.Document.GetRoomAtPoint(d.Transform.Inverse.OfPoint(point.Add(moveVector)))).FirstOrDefault(d => d != null) ??
                                StartCollector.Transforms.Select(d => d.Document.GetRoomAtPoint(d.Transform.Inverse.OfPoint(point.Add(-moveVector)))).FirstOrDefault(d => d != null);
            return roomFound;
        }
    }
}
