using TELTAFEN.Model;
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TELTAFEN.Extensions;
using TELTAFEN.Enums;
using FloorType = TELTAFEN.Enums.FloorType;
using Autodesk.Revit.DB.Architecture;

namespace TELTAFEN.Helpers.Collector
{
    internal class RetailBasketModelCollector
    {
        private static List<BasketModel> _collection;
        private static List<FlatBasketModel> _flats;
        public static List<BasketModel> Collection => _collection;
        public static List<FlatBasketModel> Flats => _flats;

        public static List<BasketModel> CollectBasketModelCollection(Document doc, bool onlyActiveView = false)
        {
            try
            {
                // получаем Модели от которых построение ведем
                var docs = StartCollector.Documents ?? StartCollector.CollectAllDocs(doc);
                // The transforms list is used by the lookups below through
                // StartCollector.Transforms, so it must be available before any basket is
                // processed.
                var transforms = StartCollector.Transforms ?? StartCollector.CollectAllDocsTransform(doc);

                // находим помещения с квартирами
                var rooms = onlyActiveView
                    ? StartCollector.CollectRetailRooms(docs, doc.ActiveView)
                    : StartCollector.CollectRetailRooms(docs);

                // корзины
                var baskets = onlyActiveView
                    ? StartCollector.CollectBaskets(docs, doc.ActiveView)
                    : StartCollector.CollectBaskets(docs);

                // ограждения проемов с дверьми
                var doorsWithCurtainWalls = onlyActiveView
                    ? StartCollector.CollectCurtainsWithDoors(docs, doc.ActiveView)
                    : StartCollector.CollectCurtainsWithDoors(docs);

                _flats = GetFlats(rooms);
                _collection = CreateBasketModelCollection(docs, baskets, doorsWithCurtainWalls, _flats);

                return Collection;
            }
            catch (Exception e)
            {
                // On any exception the error is shown and no collection is kept, so a previous
                // call's result is not taken for this one.
                _collection = null;
                Autodesk.Revit.UI.TaskDialog.Show("Ошибка", $"Ошибка при заполнении модели по корзинам коммерческих помещений\n{e.Message}");
                return Collection;
            }
        }

        private static List<FlatBasketModel> GetFlats(IEnumerable<Room> rooms)
        {
            var collection = new List<FlatBasketModel>();

            // заполняем дублируемыми номерами Комнаты с Квартирами
            string number, type, section;
            FlatBasketModel flatBasketModel;
            foreach (var room in rooms)
            {
                number = room.LookupParameter("ADSK_Номер квартиры").AsString();
                type = room.LookupParameter("ADSK_Тип квартиры").AsString();
                section = room.LookupParameter("ADSK_Номер секции").AsString();

                flatBasketModel = new FlatBasketModel(type, number, section,FloorType.None);
                // Contains depends on FlatBasketModel equality, which deduplicates rooms that
                // belong to the same flat.
                if (!collection.Contains(flatBasketModel)) collection.Add(flatBasketModel);
            }

            if (collection.Count == 0) return collection;

            return collection;
        }

        private static List<BasketModel> CreateBasketModelCollection(IList<Document> docs, 
            IEnumerable<FamilyInstance> baskets, IEnumerable<Wall> curtainDoors, IEnumerable<FlatBasketModel> flats)
        {
            var collection = new List<BasketModel>();

            // для каждой корзины
            foreach (var basket in baskets)
            {
                try
                {
                    // проверяем на то, что корзина в комнате лежит в одном из файлов
                    var locationRoom = GetLocationRoom(docs, basket);
                    // Inside or Outside is decided before the fallback below, so a room found
                    // by the nearby search does not change the location type.
                    var locType = locationRoom != null ? BasketLocationType.Inside : BasketLocationType.Outside;

                    // если корзина в проекте лежит - то находим ее помещения черезть трансформ
                    // а если не проекте не лежит - то ищем любое вокруг помещение для понимания квартиры и проекта в котором искать квартиры
                    locationRoom = locationRoom ?? GetAnyRoomAroundBasket(docs, basket);
                    // получаем двери и curtain walls корзины
                    var curtains = GetCurtainsForBasket(locationRoom, curtainDoors);
                    // находим габариты корзины
                    var sizes = GetBasketSizes(basket);
                    // получаем квартиру корзины
                    FlatBasketModel flat = GetFlatBasketModel(docs, basket, flats, locationRoom);
                    // если квартира не получена - то эта корзина не заказывается
                    if (flat == null)
                    {
                        // Baskets without a matching flat are left out of the order list.
                        continue;
                    }

                    // Only an exact match of all three sizes counts as standard.
                    var std = IsBasketStandart(sizes);

                    // A size string with fewer than three parts makes this indexing throw, and the
                    // basket is then skipped by the catch below.
                    var bm = new BasketModel(sizes[0], sizes[1], sizes[2], 0, 0, std, locType, flat, locationRoom, basket, null, curtains);

                    collection.Add(bm);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
            return collection;
        }

        private static bool IsBasketStandart(int[] basketSizes)
        {
            // модели РУ и ЭУ имеют одинаковые габариты. При этом данные о модели записаны в параметрах 
            var x = basketSizes[0] == 3200;
            var y = basketSizes[1] == 1150;
            var z = basketSizes[2] == 1010;
            return x && y && z;
        }

        private static FlatBasketModel GetFlatBasketModel(IList<Document> docs, FamilyInstance basket, IEnumerable<FlatBasketModel> flats, Room room)
        {
            // получаем любую комнату вблизи корзины, если в исходной комнате корзина не лежит
            // а в документе в котором она лежит нет квартир - можно предположить что корзина
            // лежит где-то на улице и после получения соседней комнаты получить уже и ее документ
            if (room == null) room = GetAnyRoomAroundBasket(docs, basket);
            if (room == null) return null;

            var flatNumber = room?.LookupParameter("ADSK_Номер квартиры")?.AsString();
            // The flat is matched by number only, so a flat found first among entries with the
            // same number in different sections is the one returned.
            var flat = flats.FirstOrDefault(f => f.Number == flatNumber);

            return flat;
        }

        private static Room GetAnyRoomAroundBasket(IList<Document> docs, FamilyInstance basket)
        {
            var points = GetPointsAroundInstance(basket);
            var transforms = StartCollector.Transforms;

            // Points are tried in order, and for each point every document is tried; the first
            // non-null room is returned.
            var room = points.SelectMany(p => transforms.Select(t => t.Document.GetRoomAtPoint(t.Transform.Inverse.OfPoint(p))))
                .FirstOrDefault(r => r != null);

            if (room == null)
            {
                var liftedPoints = points.Select(p => LiftPoint(p)).ToArray();
                room = liftedPoints.SelectMany(p => transforms.Select(t => t.Document.GetRoomAtPoint(t.Transform.Inverse.OfPoint(p))))
                    .FirstOrDefault(r => r != null);
                // Falls back to points lowered by 3 internal units when nothing is found above or
                // when the room found above sits on a different level than the basket.
                if (room == null || room.Level.Id.IntegerValue != basket.LevelId.IntegerValue)
                {
                    var loweredPoints = points.Select(p => DropPoint(p)).ToArray();
                    room = loweredPoints.SelectMany(p => transforms.Select(t => t.Document.GetRoomAtPoint(t.Transform.Inverse.OfPoint(p))))
                        .FirstOrDefault(r => r != null);
                }
            }

            return room;
        }

        private static int[] GetBasketSizes(FamilyInstance basket)
        {
            // параметры у разных моделей разные
            // какие-то могут быть нулевыми
            var basketSize = basket.LookupParameter("BRU_Габарит элемента")?.AsString() ??
                basket.Symbol.LookupParameter("BRU_Габарит элемента")?.AsString() ??
                basket.LookupParameter("Размер")?.AsString() ??
                basket.Symbol.LookupParameter("Размер")?.AsString() ?? "0x0x0";

            // Both Latin and Cyrillic x letters are accepted as separators; an empty or
            // non-numeric part becomes 0, so "3200x1150x1010" gives {3200, 1150, 1010}.
            var sizes = basketSize.Split('x', 'х', 'X', 'Х').Select(v => int.TryParse(v, out int result) ? result : 0).ToArray();
            return sizes;
        }

        private static XYZ DropPoint(XYZ point) => new XYZ(point.X, point.Y, point.Z - 3);
        private static XYZ LiftPoint(XYZ point) => new XYZ(point.X, point.Y, point.Z + 3);

        private static XYZ[] GetPointsAroundInstance(FamilyInstance instance)
        {
            var transform = StartCollector.Transforms
                .FirstOrDefault(tr => tr.Document.Title == instance.Document.Title)?.Transform;

            // центроид корзины для поворота
            var zeroPoint = transform.OfPoint(GetCentroidOfInstance(instance));

            // смещенная от центроида точка в плоскости фасадной на величину габаритов корзины
            var outer = instance.FacingOrientation * UnitUtils.ConvertToInternalUnits(2, UnitTypeId.Meters);

            var xyz = zeroPoint + outer;

            var outerPoints = new XYZ[4];
            for (int i = 0; i < 4; i++)
            {
                // Rotating the offset point by 0, 90, 180 and 270 degrees about the vertical axis
                // through the centroid gives four probes, 2 m from the centre in front, to the
                // sides and behind.
                var tr = Transform.CreateRotationAtPoint(XYZ.BasisZ, Math.PI / 2 * i, zeroPoint);
                outerPoints[i] = tr.OfPoint(xyz);
            }

            return outerPoints;
        }

        private static Room GetLocationRoom(IEnumerable<Document> docs, FamilyInstance basket)
        {
            var transform = StartCollector.Transforms
                .FirstOrDefault(t => t.Document.Title == basket.Document.Title)?.Transform;

            // The centroid is moved into the shared frame and lowered by 3 internal units so the
            // probe point reaches a room below the basket's body; each document is then tried in
            // the order of StartCollector.Transforms, and the first room found wins.
            var point = transform.OfPoint(GetCentroidOfInstance(basket)) + new XYZ(0, 0, -3);
            foreach (var tr in StartCollector.Transforms)
            {
                // The shared point is brought back into each document's own coordinates with the
                // inverse transform before GetRoomAtPoint is called.
                var pointInTr = tr.Transform.Inverse.OfPoint(point);
                var room = tr.Document.GetRoomAtPoint(pointInTr);
                if (room != null) return room;
            }
            return null;
        }

        private static XYZ GetCentroidOfInstance(FamilyInstance instance)
        {
            var solids = instance.GetSolids();
            // Uses the solid with the largest volume; if several solids share that maximum, the
            // first one is taken.
            var solid = solids.FirstOrDefault(s => s.Volume == solids.Max(sv => sv.Volume));
            var centroid = solid.ComputeCentroid();
            return centroid;
        }

        private static List<Wall> GetCurtainsForBasket(Room room, IEnumerable<Wall> curtainsWithDoors)
        {
            if (room == null) return new List<Wall>();
            var instances = GetCurtainsFromRoom(room, curtainsWithDoors);
            return instances;
        }

        private static List<Wall> GetCurtainsFromRoom(Room room, IEnumerable<Wall> curtainsWithDoors)
        {
            // выбираем Transform того документа, где лежит проверяемое помещение, чтобы перевести куртины в msk
            var transform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == room.Document.Title)?.Transform.Inverse;

            var doors = new List<Wall>();

            // перебираем куртины со всех моделей
            foreach (var curtain in curtainsWithDoors)
            {
                var docTransform = StartCollector.Transforms.FirstOrDefault(t => t.Document.Title == curtain.Document.Title)?.Transform;
                // проверяемая куртина
                var curve = (curtain.Location as LocationCurve).Curve.LiftOneMeter();
                // центральная точка куртина в ее модели
                var midPoint = curve.Evaluate(0.5, false);
                // центральная точка куртины в msk модели
                midPoint = transform.OfPoint(docTransform.OfPoint(midPoint));

                // точки смещенные на метр внутрь и на метр наружу помещения
                // чтобы понять куртиной какой этаж разделяет
                var inner = midPoint + curtain.Orientation * 3;
                // Points 3 internal units on each side of the wall along its orientation are
                // tested, so the wall is kept whichever side of it the room lies on.
                var outer = midPoint - curtain.Orientation * 3;

                // куртины с норм кривой имеют инвертированную ориентацию
                // из-за чего центральная точка на кривой - неверно считается
                // как изнутри так и снаружи помещения. Вроде бы.

                // куртины (двери) на наружние внутренние этаж разделяют
                if (room.IsPointInRoom(inner) || room.IsPointInRoom(outer)) doors.Add(curtain);
            }

            return doors;
        }

        private static List<Wall> GetCurtainsForBasket(Room room)
        {
            if (room == null) return new List<Wall>();
            var instances = GetCurtainsFromRoom(room);
            return instances;
        }

        private static List<Wall> GetCurtainsFromRoom(Room room)
        {
            // Finish boundaries are used so that the segments follow the wall faces that border
            // the room.
            var opf = new SpatialElementBoundaryOptions
            {
                SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
            };

            var curtains = new List<Wall>();
            var doc = room.Document;

            var roomBoundary = room.GetBoundarySegments(opf)
                .SelectMany(bsl => bsl);

            foreach (var boundary in roomBoundary)
            {
                // An ElementId of -1 means the segment is not bound by any element.
                var id = boundary.ElementId.IntegerValue == -1 ? null : boundary.ElementId;
                if (id == null) continue;

                var boundaryElement = doc.GetElement(id);

                // если комната граничит не с другим Element - пропускаем
                if (boundaryElement == null) continue;

                // есди комната граничит с линком и это стена - это нужная куртина
                var cat = boundaryElement.Category.Id;
                // For a segment bound by a link, the element has to be looked up in the link
                // document through LinkElementId, because the host document only holds the link
                // instance.
                if (cat.IntegerValue == ((int)BuiltInCategory.OST_RvtLinks))
                {
                    var link = boundaryElement as RevitLinkInstance;
                    var linkDoc = link.GetLinkDocument();
                    var el = linkDoc.GetElement(boundary.LinkElementId);

                    // если комната граничит с элементом проверяемой модели
                    // и этот элемент стена - это куртины корзины

                    // если граничит, но сам boundarySegment пустой -> значит в смежной модели этого элемента уже нет
                    if (el == null) continue;

                    // Only curtain walls are collected; other kinds of wall on the boundary are
                    // skipped.
                    if (el is Wall w)
                        if (w.WallType.Kind == WallKind.Curtain)
                            curtains.Add(w);
                }
                else if (cat.IntegerValue == (int)BuiltInCategory.OST_Walls)
                {
                    // если комната граничит с элементами в больше - это куртины корзины
                    if (boundaryElement is Wall w)
                        if (w.WallType.Kind == WallKind.Curtain)
                            curtains.Add(w);
                }
            }

            return curtains;
        }
    }
}
