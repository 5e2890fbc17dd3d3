/*
 * Builds a BasketModel for each basket that StartCollector finds across its documents. Each model
 * ties the basket to its room, flat, windows and curtain walls, and records whether its sizes are
 * standard. CollectBasketModelCollection first gathers rooms, baskets, windows, walls and the
 * standards list through StartCollector. GetFlats then builds the flats with their floor types,
 * and CreateBasketModelCollection handles the baskets one by one. Points are compared in host
 * coordinates: a centroid is moved into the host with its document's transform from
 * StartCollector.Transforms, and back into each document with that transform's inverse. Results
 * live in static fields that each call replaces, so Collection, Flats and Standarts reflect the
 * latest call.
 */
using TELTAFEN.DTO;
using TELTAFEN.Enums;
using TELTAFEN.Extensions;
using TELTAFEN.Helpers.Geometry;
using TELTAFEN.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using System;
using System.Collections.Generic;
using System.Linq;
using FloorType = TELTAFEN.Enums.FloorType;

namespace TELTAFEN.Helpers.Collector
{
    /// <summary>
    /// Has only static members, so the fields below are shared by every caller and hold one result
    /// at a time.
    /// </summary>
    internal class BasketModelCollector
    {
        /// <summary>
        /// Latest basket models. Set to null when a collection run fails, so readers of Collection
        /// must expect null.
        /// </summary>
        private static List<BasketModel> _collection;

        /// <summary>
        /// Flats from the latest run, with floor types already set by GetFlats.
        /// </summary>
        private static List<FlatBasketModel> _flats;

        /// <summary>
        /// Standard combinations of window width and basket sizes, matched by
        /// OutsideBasketIsStandart.
        /// </summary>
        private static List<BasketSystemStandartDTO> _standarts;

        public static List<BasketModel> Collection => _collection;

        public static List<FlatBasketModel> Flats => _flats;

        /// <summary>
        /// Marked so that Newtonsoft.Json serialization leaves the standards list out.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public static List<BasketSystemStandartDTO> Standarts => _standarts;

        /// <summary>
        /// Сформировать коллекцию моделей корзин.
        /// </summary>
        public static List<BasketModel> CollectBasketModelCollection(Document doc, bool onlyActiveView = false)
        {
            // With onlyActiveView set, rooms, baskets, windows and walls come from the collectors'
            // active-view overloads for doc. The standards list is collected the same way either
            // way.
            try
            {
                // Documents and transforms already held by StartCollector are reused; otherwise
                // they are collected starting from doc.
                List<Document> docs = StartCollector.Documents
                                   ?? StartCollector.CollectAllDocs(doc);
                List<DocumentTransformModel> transforms = StartCollector.Transforms
                                                        ?? StartCollector.CollectAllDocsTransform(doc);

                List<Room> livingRooms = onlyActiveView
                    ? StartCollector.CollectLivingRooms(docs, doc.ActiveView)
                    : StartCollector.CollectLivingRooms(docs);

                // Standards are stored before baskets are processed, because outside baskets are
                // checked against this list.
                _standarts = StartCollector.CollectBasketSystemStandarts();
                List<FamilyInstance> baskets = onlyActiveView
                    ? StartCollector.CollectBaskets(docs, doc.ActiveView)
                    : StartCollector.CollectBaskets(docs);
                List<FamilyInstance> windows = onlyActiveView
                    ? StartCollector.CollectWindows(docs, doc.ActiveView)
                    : StartCollector.CollectWindows(docs);
                List<Wall> externalWalls = onlyActiveView
                    ? StartCollector.CollectExternalWalls(docs, doc.ActiveView)
                    : StartCollector.CollectExternalWalls(docs);
                List<Wall> externalCurtains = onlyActiveView
                    ? StartCollector.CollectCurtains(docs, doc.ActiveView)
                    : StartCollector.CollectCurtains(docs);

                // Flats must exist before the basket models, since each basket is matched to one
                // of them by flat number.
                _flats = GetFlats(livingRooms);
                _collection = CreateBasketModelCollection(docs, _standarts, baskets, windows, externalWalls, externalCurtains, livingRooms, _flats);
                return Collection;
            }
            catch (Exception e)
            {
                // Any failure, including an unparsable flat number in GetFlats, is shown and
                // leaves no collection, so a previous call's result is not taken for this one.
                // _standarts may already hold the new values at that point.
                _collection = null;
                Autodesk.Revit.UI.TaskDialog.Show("Ошибка", $"Ошибка при заполнении модели по корзинам\n{e.Message}");
                return Collection;
            }
        }

        /// <summary>
        /// Получить перечень квартир.
        /// </summary>
        private static List<FlatBasketModel> GetFlats(IEnumerable<Room> rooms)
        {
            // Each room yields a flat from its flat number, flat type and section parameters.
            // Rooms of the same flat give equal entries, and Contains, using FlatBasketModel's
            // equality, keeps only the first.
            List<FlatBasketModel> result = new List<FlatBasketModel>();

            foreach (Room room in rooms)
            {
                string number = room.LookupParameter("ADSK_Номер квартиры").AsString();
                string type = room.LookupParameter("ADSK_Тип квартиры").AsString();
                string section = room.LookupParameter("ADSK_Номер секции").AsString();

                // A type whose first character is not a digit becomes the fixed type "0С". An
                // empty type string throws at type[0], which ends the whole run in the caller's
                // catch.
                if (!char.IsDigit(type[0])) type = "0С";

                FlatBasketModel flat = new FlatBasketModel(type, number, section, FloorType.None);
                if (result.Contains(flat)) continue;

                result.Add(flat);
            }

            // The floor is the second dot-separated part of the flat number, so "2.7.3" gives
            // floor 7. A number with no dot or a non-numeric second part throws, as does Min when
            // there are no rooms.
            IEnumerable<int> floors = result.Select(f => int.Parse(f.Number.Split('.')[1]));
            int firstFloor = floors.Min();
            // Last floor is found per section, first floor over all sections. With section A up to
            // floor 9 and B up to 12, a flat on floor 9 is Last in A but Typical in B. A flat on
            // the overall lowest floor is First even if its section has no higher floor.
            foreach (string section in result.Select(f => f.Section).Distinct())
            {
                IEnumerable<FlatBasketModel> flatsInSection = result.Where(f => f.Section == section);
                IEnumerable<int> floorsInSection = flatsInSection.Select(f => int.Parse(f.Number.Split('.')[1]));

                int sectionLastFloor = floorsInSection.Max();
                foreach (var flat in flatsInSection)
                {
                    int floor = int.Parse(flat.Number.Split('.')[1]);
                    if (floor == firstFloor) flat.SetFloorType(FloorType.First);
                    else if (floor == sectionLastFloor) flat.SetFloorType(FloorType.Last);
                    else flat.SetFloorType(FloorType.Typical);
                }
            }

            return result;
        }

        /// <summary>
        /// Создать коллекцию моделей корзин.
        /// </summary>
        private static List<BasketModel> CreateBasketModelCollection(IList<Document> docs,
                                                                     IEnumerable<BasketSystemStandartDTO> standartSizes,
                                                                     IEnumerable<FamilyInstance> baskets,
                                                                     IEnumerable<FamilyInstance> windows,
                                                                     IList<Wall> externalWalls,
                                                                     IList<Wall> externalCurtains,
                                                                     IEnumerable<Room> rooms,
                                                                     IEnumerable<FlatBasketModel> flats)
        {
            // Each basket is handled on its own. Any exception while handling one drops just that
            // basket, so the result can be shorter than the input.
            List<BasketModel> result = new List<BasketModel>();

            foreach (FamilyInstance basket in baskets)
            {
                try
                {
                    // A basket with no room at its centroid counts as outside the building. That
                    // choice drives the window search, the curtain search and the standard check
                    // below.
                    Room locationRoom = GetLocationRoom(docs, basket);
                    List<FamilyInstance> basketWindows = GetWindowsForBasket(basket, locationRoom, windows);
                    // An outside basket has no room, so it gets an empty curtain list.
                    List<Wall> basketCurtains = GetCurtainsForBasket(locationRoom);
                    // The constructor below reads three sizes. A size string with fewer parts
                    // makes the index throw, and the basket is skipped.
                    int[] basketSizes = GetBasketSizes(basket);
                    BasketLocationType locationType = locationRoom is null
                        ? BasketLocationType.Outside
                        : BasketLocationType.Inside;

                    // For an outside basket the flat is taken from a room found near it.
                    FlatBasketModel flat = GetFlatBasketModel(docs, basket, flats, locationRoom);
                    // Width and height come from the first window only and are 0 when no window
                    // was found.
                    int windowWidth = GetWindowWidth(basketWindows);
                    int windowHeight = GetWindowHeight(basketWindows);

                    bool isStandart = locationType == BasketLocationType.Inside
                        ? InsideBasketIsStandart(basketSizes, basketWindows.Count)
                        : OutsideBasketIsStandart(basketSizes, windowWidth, standartSizes);

                    BasketModel basketModel = new BasketModel(basketSizes[0],
                                                              basketSizes[1],
                                                              basketSizes[2],
                                                              windowWidth,
                                                              windowHeight,
                                                              isStandart,
                                                              locationType,
                                                              flat,
                                                              locationRoom,
                                                              basket,
                                                              basketWindows,
                                                              basketCurtains);

                    result.Add(basketModel);
                }
                catch (Exception) { }
            }

            return result;
        }

        /// <summary>
        /// Проверка на стандартность габаритов корзины внутри квартиры.
        /// </summary>
        private static bool InsideBasketIsStandart(int[] basketSizes, int windowsCount)
        {
            // Only the first two sizes are checked, against 1100 by 900, and a basket with no
            // window can still pass. For example, [1100, 900, 600] with one window gives true, and
            // with two windows gives false.
            if (windowsCount > 1) return false;
            return basketSizes[0] == 1100 && basketSizes[1] == 900;
        }

        /// <summary>
        /// Проверка на стандартность габаритов корзины снаружи здания.
        /// </summary>
        private static bool OutsideBasketIsStandart(int[] basketSizes, int windowWidth, IEnumerable<BasketSystemStandartDTO> standartSizes)
        {
            // The basket is standard when the pair of window width and sizes equals an entry of
            // the standards list under the DTOs' equality. With no window the width is 0.
            BasketDTO basketDto = new BasketDTO(basketSizes);
            BasketSystemStandartDTO basketSizeDto = new BasketSystemStandartDTO(windowWidth, basketDto);
            return standartSizes.Contains(basketSizeDto);
        }

        /// <summary>
        /// Получить ширину окна, в котором установлена корзина.
        /// </summary>
        private static int GetWindowWidth(IList<FamilyInstance> windows)
        {
            // The width is the largest value, in whole millimetres, among the listed names on the
            // instance and on its type.
            if (windows.Count == 0) return 0;
            return GetMaxOfParametersWindow(windows[0], new string[] { "Ширина", "Примерная ширина", "Ширина проема" });
        }

        /// <summary>
        /// Получить высоту окна, в котором установлена корзина.
        /// </summary>
        private static int GetWindowHeight(IList<FamilyInstance> windows)
        {
            if (windows.Count == 0) return 0;
            return GetMaxOfParametersWindow(windows[0], new string[] { "Высота", "Примерная высота", "Высота проема" });
        }

        /// <summary>
        /// Получить номер квартиры корзины.
        /// </summary>
        private static FlatBasketModel GetFlatBasketModel(IList<Document> docs, FamilyInstance basket, IEnumerable<FlatBasketModel> flats, Room room)
        {
            // Falls back to a room around the basket when it sits in none; if no room is found
            // either way, the basket gets no flat.
            if (room is null) room = GetAnyRoomAroundBasket(docs, basket);
            if (room is null) return null;

            // Matching is by flat number only. The first flat with that number wins, and no match
            // gives null.
            string flatNumber = room?.LookupParameter("ADSK_Номер квартиры")?.AsString();
            return flats.FirstOrDefault(f => f.Number == flatNumber);
        }

        /// <summary>
        /// Получить случайное помещение,в котором расположена корзина.
        /// </summary>
        private static Room GetAnyRoomAroundBasket(IList<Document> docs, FamilyInstance basket)
        {
            // Four probe points around the basket, in host coordinates, are each mapped into every
            // document in turn. The first room found wins, so point order takes precedence over
            // document order.
            XYZ[] pointsAroundBasket = GetPointsAroundInstance(basket);
            List<DocumentTransformModel> transforms = StartCollector.Transforms;

            Room result = pointsAroundBasket
                .SelectMany(p => transforms.Select(t => t.Document.GetRoomAtPoint(t.Transform.Inverse.OfPoint(p))))
                .FirstOrDefault(r => r != null);

            if (result is null)
            {
                // If no room is found at the basket's height, the probes are raised with
                // LiftPoint. If that finds nothing, or a room whose level id differs from the
                // basket's, the original probes are lowered with DropPoint instead. That last
                // result is returned even when it is null.
                XYZ[] pointsAroundBasketLifted = pointsAroundBasket.Select(p => LiftPoint(p)).ToArray();
                result = pointsAroundBasketLifted
                .SelectMany(p => transforms.Select(t => t.Document.GetRoomAtPoint(t.Transform.Inverse.OfPoint(p))))
                .FirstOrDefault(r => r != null);

                if (result is null || result.Level.Id.IntegerValue != basket.LevelId.IntegerValue)
                {
                    XYZ[] pointsAroundBasketDropped = pointsAroundBasket.Select(p => DropPoint(p)).ToArray();
                    result = pointsAroundBasketDropped
                    .SelectMany(p => transforms.Select(t => t.Document.GetRoomAtPoint(t.Transform.Inverse.OfPoint(p))))
                    .FirstOrDefault(r => r != null);
                }
            }

            return result;
        }

        /// <summary>
        /// Получить габариты корзины в мм.
        /// </summary>
        private static int[] GetBasketSizes(FamilyInstance basket)
        {
            // Size text is looked for under "BRU_Габарит элемента" on the instance, then on its
            // type, then under "Размер" on the instance and on its type.
            string sizeString = basket.LookupParameter("BRU_Габарит элемента")?.AsString();
            if (sizeString == null)
            {
                sizeString = basket.Symbol.LookupParameter("BRU_Габарит элемента")?.AsString()
                          ?? basket.LookupParameter("Размер")?.AsString()
                          ?? basket.Symbol.LookupParameter("Размер")?.AsString();
            }

            // Parts are split on Latin and Cyrillic x in either case, so "1100х900х600" gives
            // [1100, 900, 600]. No size parameter gives [0, 0, 0]. A part such as "1100.5" makes
            // int.Parse throw.
            int[] sizes = (sizeString ?? "0x0x0")
                .Split(new[] { 'x', 'х', 'X', 'Х' })
                .Select(v => int.Parse(v))
                .ToArray();
            return sizes;
        }

        /// <summary>
        /// Получить коллекцию витражей, расположенных в помещении.
        /// </summary>
        private static List<Wall> GetCurtainsForBasket(Room room)
        {
            if (room is null) return new List<Wall>();

            List<Wall> walls = GetCurtainsFromRoom(room);
            return walls;
        }

        /// <summary>
        /// Получить перечень витражей, расположенных в помещении.
        /// </summary>
        private static List<Wall> GetCurtainsFromRoom(Room room)
        {
            // Boundaries are taken at wall finish faces, and the segments of every boundary loop
            // of the room are scanned.
            SpatialElementBoundaryOptions opt = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
            };

            List<Wall> result = new List<Wall>();
            Document doc = room.Document;

            foreach (BoundarySegment s in room
                                    .GetBoundarySegments(opt)
                                    .SelectMany(bsl => bsl))
            {
                // -1 is the invalid element id, so such a segment names no element and is skipped.
                ElementId id = s.ElementId.IntegerValue == -1 ? null : s.ElementId;
                if (id == null)
                {
                    continue;
                }

                Element elem = doc.GetElement(id);
                if (elem is null)
                {
                    continue;
                }

                ElementId categoryId = elem.Category.Id;
                // Boundaries formed by linked models are searched for curtain walls in their own
                // documents; a curtain wall of the room's own document is taken as it is.
                if (categoryId.IntegerValue == (int)BuiltInCategory.OST_RvtLinks)
                {
                    Document linkDoc = (elem as RevitLinkInstance).GetLinkDocument();
                    // For a link instance, the segment's LinkElementId names the bounding element
                    // inside the linked document. Elements of categories other than links and
                    // walls are ignored.
                    Element linkedElement = linkDoc.GetElement(s.LinkElementId);
                    if (linkedElement is null)
                    {
                        continue;
                    }

                    if (linkedElement is Wall linkedWall)
                    {
                        if (linkedWall.WallType.Kind == WallKind.Curtain)
                            result.Add(linkedWall);
                    }
                }
                else if (categoryId.IntegerValue == (int)BuiltInCategory.OST_Walls)
                {
                    if (elem is Wall wall && wall.WallType.Kind == WallKind.Curtain)
                        result.Add(wall);
                }
            }

            return result;
        }

        /// <summary>
        /// An outside basket takes windows by distance to its centroid. An inside basket takes the
        /// windows hosted in the walls that bound its room.
        /// </summary>
        private static List<FamilyInstance> GetWindowsForBasket(FamilyInstance basket, Room room, IEnumerable<FamilyInstance> windows)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();
            if (room is null)
            {
                // The centroid is moved into host coordinates before the distance test in
                // GetWindowsAroundPoint.
                var pointOfBasket = RoomModelCollector.ToHostCoordinates(basket, GetCentroidOfInstance(basket));
                result = GetWindowsAroundPoint(pointOfBasket, windows);
            }
            else
            {
                List<Wall> walls = GetWallsFromRoom(room);
                result = GetWindowsFromWalls(walls);
            }

            return result;
        }

        /// <summary>
        /// Получить перечень стен помещения.
        /// </summary>
        private static List<Wall> GetWallsFromRoom(Room room)
        {
            // Same boundary scan as GetCurtainsFromRoom. Linked walls are kept only when they are
            // not curtain walls, and walls of the room's own document are kept whatever their
            // kind.
            SpatialElementBoundaryOptions opt = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
            };
            Document doc = room.Document;
            List<Wall> result = new List<Wall>();
            foreach (BoundarySegment s in room.GetBoundarySegments(opt).SelectMany(bsl => bsl))
            {
                ElementId id = s.ElementId.IntegerValue == -1 ? null : s.ElementId;
                if (id == null)
                {
                    continue;
                }

                Element elem = doc.GetElement(id);
                if (elem is null)
                {
                    continue;
                }

                ElementId categoryId = elem.Category.Id; // Revit Links
                if (categoryId.IntegerValue == (int)BuiltInCategory.OST_RvtLinks)
                {
                    Document linkDoc = (elem as RevitLinkInstance).GetLinkDocument();
                    Element linkedElement = linkDoc.GetElement(s.LinkElementId);
                    if (linkedElement is null)
                    {
                        continue;
                    }

                    if (linkedElement is Wall linkedWall)
                    {
                        if (linkedWall.WallType.Kind != WallKind.Curtain)
                            result.Add(linkedWall);
                    }
                }
                else
                {
                    if (elem is Wall wall)
                    {
                        result.Add(wall);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Выбрать окна, ближие всего к точке.
        /// </summary>
        private static List<FamilyInstance> GetWindowsAroundPoint(XYZ point, IEnumerable<FamilyInstance> windows)
        {
            // Squared distances are compared, which saves a square root. 1500 mm is about 4.921
            // ft, so the limit is about 24.22 square feet. The test is a sphere, so a difference
            // in height counts too.
            double quadRadius = Math.Pow(UnitUtils.ConvertToInternalUnits(1500, UnitTypeId.Millimeters), 2);

            List<FamilyInstance> result = windows.Where(w =>
            {
                // The point is moved into each window's own document.
                XYZ newPoint = RoomModelCollector.ToLinkCoordinates(w, point);
                XYZ wPoint = (w.Location as LocationPoint).Point;

                double distance = Math.Pow(newPoint.X - wPoint.X, 2) + Math.Pow(newPoint.Y - wPoint.Y, 2) + Math.Pow(newPoint.Z - wPoint.Z, 2);
                return distance <= quadRadius;
            }).ToList();

            return result;
        }

        /// <summary>
        /// Получить окна, расположенные в стенах помещения.
        /// </summary>
        private static List<FamilyInstance> GetWindowsFromWalls(IEnumerable<Wall> walls)
        {
            List<FamilyInstance> result = new List<FamilyInstance>();
            foreach (var wall in walls)
            {
                // The flags request rectangular openings but exclude shadows, embedded walls and
                // shared embedded inserts. Openings, which are not family instances, and non-window
                // inserts are then dropped.
                IList<ElementId> insertIds = wall.FindInserts(true, false, false, false);
                Document doc = wall.Document;

                // Inserts are resolved in the wall's own document, so walls from a linked model
                // yield that model's windows.
                IEnumerable<FamilyInstance> windowsOfWall = insertIds
                    .Select(i => doc.GetElement(i)).OfType<FamilyInstance>()
                    .Where(i => i.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Windows);

                result.AddRange(windowsOfWall);
            }

            return result;
        }

        /// <summary>
        /// Получить витражи ближайшие всего к прямым, проходящим через точки.
        /// </summary>
        private static List<Wall> GetCurtainsByIntersections(IEnumerable<Wall> curtains, XYZ basePoint, XYZ[] destPoints)
        {
            Transform transformOfDocument = StartCollector.Transforms
                .FirstOrDefault(t => t.Document.Title == curtains.First().Document.Title)?.Transform.Inverse;
            List<Wall> result = new List<Wall>();
            for (int i = 0; i < destPoints.Length; i++)
            {
                Curve line = Autodesk.Revit.DB.Line.CreateBound(basePoint, destPoints[i]).CreateTransformed(transformOfDocument);
                IEnumerable<Wall> curtainsOfLine = curtains.Where(w =>
                    GeometryHelper.GetMaxSolidFromWall(w).IntersectWithCurve(line, new SolidCurveIntersectionOptions()).SegmentCount != 0
                    );
                result.AddRange(curtainsOfLine);
            }
            return result;
        }

        /// <summary>
        /// Получить стен ближайшие всего к прямым, проходящим через точки.
        /// </summary>
        private static List<Wall> GetWallsByIntersections(IEnumerable<Wall> walls, XYZ basePoint, XYZ[] destPoints)
        {
            Transform transformOfDocument = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == walls.First().Document.Title)?.Transform.Inverse;
            List<Wall> result = new List<Wall>();
            for (int i = 0; i < destPoints.Length; i++)
            {
                Curve line = Autodesk.Revit.DB.Line.CreateBound(basePoint, destPoints[i]).CreateTransformed(transformOfDocument);
                IEnumerable<Wall> wallsOfLine = walls.Where(w =>
                    GeometryHelper.GetMaxSolidFromWall(w).IntersectWithCurve(line, new SolidCurveIntersectionOptions()).SegmentCount != 0
                    );
                result.AddRange(wallsOfLine);
            }
            if (result.Count != 0) return result;

            XYZ droppedPoint = DropPoint(basePoint);
            XYZ[] destDroppedPoints = destPoints.Select(p => DropPoint(p)).ToArray();
            for (int i = 0; i < destDroppedPoints.Length; i++)
            {
                Curve line = Autodesk.Revit.DB.Line.CreateBound(droppedPoint, destDroppedPoints[i]).CreateTransformed(transformOfDocument);
                IEnumerable<Wall> wallsOfLine = walls.Where(w =>
                    GeometryHelper.GetMaxSolidFromWall(w).IntersectWithCurve(line, new SolidCurveIntersectionOptions()).SegmentCount != 0
                    );
                result.AddRange(wallsOfLine);
            }

            return result;
        }

        /// <summary>
        /// Опустить координату Z точки на 3 метра.
        /// </summary>
        private static XYZ DropPoint(XYZ point) => new XYZ(point.X, point.Y, point.Z - 3);

        /// <summary>
        /// Поднять координату Z точки на 3 метра.
        /// </summary>
        private static XYZ LiftPoint(XYZ point) => new XYZ(point.X, point.Y, point.Z + 3);

        /// <summary>
        /// Получить точки, расположенные напротив корзины.
        /// </summary>
        private static XYZ[] GetPointsAroundInstance(FamilyInstance instance)
        {
            // The centroid is moved to host coordinates with the transform of the document whose
            // title matches the instance's document.
            Transform transformOfDocument = StartCollector.Transforms
                .FirstOrDefault(tr => tr.Document.Title == instance.Document.Title)?.Transform;
            XYZ centerOfInstance = transformOfDocument.OfPoint(GetCentroidOfInstance(instance));

            // A 2 m offset along the facing direction is turned about a vertical axis through the
            // centroid by 0, 90, 180 and 270 degrees. For example, a centre at (0, 0, z) facing +X
            // gives points about 6.56 ft away towards +X, +Y, −X and −Y, all at the centroid's
            // height.
            XYZ vector = instance.FacingOrientation * UnitUtils.ConvertToInternalUnits(2, UnitTypeId.Meters);
            XYZ centerAxis = centerOfInstance + vector;

            XYZ[] result = new XYZ[4];
            for (int i = 0; i < 4; i++)
            {
                Transform tr = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI / 2 * i, centerOfInstance);
                result[i] = tr.OfPoint(centerAxis);
            }

            return result;
        }

        /// <summary>
        /// Получить помещение с расположением в нём корзины.
        /// </summary>
        private static Room GetLocationRoom(IEnumerable<Document> docs, FamilyInstance basket)
        {
            // The centroid, in host coordinates, is tested against each document in the order of
            // StartCollector.Transforms. The first document with a room at that point supplies the
            // result, and null means no document had one.
            Transform transformOfDocument = StartCollector.Transforms
               .FirstOrDefault(t => t.Document.Title == basket.Document.Title)?.Transform;
            XYZ centerOfInstance = transformOfDocument.OfPoint(GetCentroidOfInstance(basket));

            foreach (DocumentTransformModel trDoc in StartCollector.Transforms)
            {
                XYZ trPoint = trDoc.Transform.Inverse.OfPoint(centerOfInstance);
                Room result = trDoc.Document.GetRoomAtPoint(trPoint);
                if (result != null) return result;
            }

            return null;
        }

        /// <summary>
        /// Takes the solid with the largest volume among those GetSolids returns and gives its
        /// centroid; on a tie the first such solid is used.
        /// </summary>
        internal static XYZ GetCentroidOfInstance(FamilyInstance instance)
        {
            var solids = instance.GetSolids();
            var result = solids.FirstOrDefault(s => s.Volume == solids.Max(sv => sv.Volume)).ComputeCentroid();
            return result;
        }

        /// <summary>
        /// Получить максимфльное значение из указанных размеров окна/
        /// </summary>
        public static int GetMaxOfParametersWindow(FamilyInstance window, string[] parameters)
        {
            // Each name is looked up on the instance and on its type, so n names fill 2n slots:
            // the instance value at 2i and the type value at 2i + 1.
            double?[] values = new double?[parameters.Length * 2];

            for (int i = 0; i < parameters.Length; i++)
            {
                values[i * 2] = window.LookupParameter(parameters[i])?.AsDouble();
                values[i * 2 + 1] = window.Symbol.LookupParameter(parameters[i])?.AsDouble();
            }

            // Values are converted to millimetres and rounded to whole numbers, and missing
            // parameters become 0, so the maximum below is never taken over an empty set.
            for (int i = 0; i < values.Length; i++) values[i] = Convert.ToInt32(UnitUtils.ConvertFromInternalUnits(values[i] ?? 0, UnitTypeId.Millimeters));

            // For example, 1200 mm under "Ширина" on the type and 1250 mm under "Ширина проема" on
            // the instance gives 1250. When none of the parameters exist, the result is 0.
            int res = (int)values.Where(v => v.HasValue).Max(v => v.Value);
            return res;
        }
    }
}
