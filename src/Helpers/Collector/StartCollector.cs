/*
 * Gathers Revit elements by category, family name and parameter values from a host document and
 * its loaded link documents, and loads fixed lookup tables from embedded JSON resources. Most
 * element kinds come in three overloads: one document with an optional view, a plain list of
 * documents, and a list of documents matched against a view by name, where each multi-document
 * overload repeats the single-document query and concatenates the results. CollectAll fills the
 * shared static Documents and Transforms lists, which callers can then pass to the multi-document
 * overloads. A few collectors also save their last result into static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTAFEN.DTO;
using TELTAFEN.Extensions;
using TELTAFEN.Model;
using TELTAFEN.Properties;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Newtonsoft.Json;

namespace TELTAFEN.Helpers.Collector
{
    /// <summary>
    /// Stateless apart from the static fields below, so every caller in the process sees the same
    /// document, transform, room and radiator lists until the next collector call replaces them.
    /// </summary>
    internal class StartCollector
    {
        private static CustomCollection<Floor> _floors;

        private static CustomCollection<Wall> _walls;

        private static CustomCollection<FamilyInstance> _pylons;

        /// <summary>
        /// Replaced by every single-document CollectLivingRooms call, so after a multi-document
        /// call it holds only the rooms of the last document processed.
        /// </summary>
        private static List<Room> _livingRooms;

        /// <summary>
        /// Set only by the two multi-document CollectRadiators overloads, each time to the full
        /// concatenated list they return.
        /// </summary>
        private static List<FamilyInstance> _radiators;

        /// <summary>
        /// Filled by CollectAllDocs: each distinct loaded link document, then the host document
        /// last.
        /// </summary>
        private static List<Document> _documents;

        /// <summary>
        /// Filled by CollectAllDocsTransform: one entry per distinct loaded link document with its
        /// first instance's transform, then the host with a zero translation.
        /// </summary>
        private static List<DocumentTransformModel> _transforms;

        public static CustomCollection<Floor> Floors => _floors;

        public static CustomCollection<Wall> Walls => _walls;

        public static CustomCollection<FamilyInstance> Pylons => _pylons;

        public static List<Room> LivingRooms => _livingRooms;

        public static List<FamilyInstance> Radiators => _radiators;

        public static List<Document> Documents => _documents;

        public static List<DocumentTransformModel> Transforms => _transforms;

        /// <summary>
        /// Returns false if either step throws; any exception is swallowed. CollectAllDocs runs
        /// first, so if it fails, Transforms keeps whatever it held before.
        /// </summary>
        public static bool CollectAll(Document doc)
        {
            bool result = true;
            try
            {
                CollectAllDocs(doc);
                CollectAllDocsTransform(doc);
            }
            catch
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// With a view, only elements visible in that view are scanned; without one, the whole
        /// document is. Walls are chosen by an exact match of their type's family name, so walls of
        /// any other family, including renamed copies, are left out.
        /// </summary>
        public static List<Wall> CollectExternalWalls(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            // AsString on the family name parameter is compared with ==, so a type without that
            // value yields null and simply fails the match.
            List<Wall> list = (from w in collector.OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType()
                .OfType<Wall>()
                where w.WallType.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() == "Внешняя стена. Кладка"
                select w).ToList();
            return list;
        }

        /// <summary>
        /// Concatenates per-document results in the order of docs; no deduplication, so passing the
        /// same document twice lists its walls twice.
        /// </summary>
        public static List<Wall> CollectExternalWalls(IEnumerable<Document> docs)
        {
            List<Wall> walls = new List<Wall>();
            foreach (Document doc in docs)
            {
                List<Wall> list = CollectExternalWalls(doc);
                walls.AddRange(list);
            }

            return walls;
        }

        /// <summary>
        /// Lets one view of the host be reused across link documents by looking up a view with the
        /// same name in each of them.
        /// </summary>
        public static List<Wall> CollectExternalWalls(IEnumerable<Document> docs, View activeView)
        {
            List<Wall> walls = new List<Wall>();
            foreach (Document doc in docs)
            {
                // Matching is by exact name only, and FirstOrDefault takes the first view found if
                // several share the name.
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                // Documents with no view of that name contribute nothing rather than falling back
                // to the whole document.
                if (view == null) continue;

                var docWalls = CollectExternalWalls(doc, view);
                walls.AddRange(docWalls);
            }

            return walls;
        }

        /// <summary>
        /// Same scheme as CollectExternalWalls, but with a different fixed family name on the wall
        /// type.
        /// </summary>
        public static List<Wall> CollectCurtains(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            List<Wall> list = (from w in collector.OfCategory(BuiltInCategory.OST_Walls).WhereElementIsNotElementType()
                .OfType<Wall>()
                where w.WallType.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() == "Витраж"
                select w).ToList();
            return list;
        }

        public static List<Wall> CollectCurtains(IEnumerable<Document> docs)
        {
            List<Wall> walls = new List<Wall>();
            foreach (Document doc in docs)
            {
                List<Wall> list = CollectCurtains(doc);
                walls.AddRange(list);
            }

            return walls;
        }

        public static List<Wall> CollectCurtains(IEnumerable<Document> docs, View activeView)
        {
            List<Wall> walls = new List<Wall>();
            foreach (Document doc in docs)
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var curtains = CollectCurtains(doc, view);
                walls.AddRange(curtains);
            }

            return walls;
        }

        /// <summary>
        /// Unlike CollectCurtains, this picks walls by WallKind.Curtain regardless of family name,
        /// then keeps only those that have at least one door among their dependent elements.
        /// </summary>
        public static List<Wall> CollectCurtainsWithDoors(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BuiltInCategory.OST_Doors);
            // GetDependentElements runs once per curtain wall with the door category filter, so
            // the cost grows with the number of curtain walls in scope.
            List<Wall> list = (from w in (from w in collector.OfCategory(BuiltInCategory.OST_Walls)
                        .WhereElementIsNotElementType().OfType<Wall>()
                    where w.WallType.Kind == WallKind.Curtain
                    select w).Where(c => c.GetDependentElements(categoryFilter).Any())
                select w).ToList();
            return list;
        }

        public static List<Wall> CollectCurtainsWithDoors(IEnumerable<Document> docs)
        {
            List<Wall> walls = new List<Wall>();
            foreach (Document doc in docs)
            {
                List<Wall> list = CollectCurtainsWithDoors(doc);
                walls.AddRange(list);
            }

            return walls;
        }

        public static List<Wall> CollectCurtainsWithDoors(IEnumerable<Document> docs, View activeView)
        {
            List<Wall> walls = new List<Wall>();
            foreach (Document doc in docs)
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var curtains = CollectCurtainsWithDoors(doc, view);
                walls.AddRange(curtains);
            }

            return walls;
        }

        /// <summary>
        /// A room is kept only if both named parameters equal the same fixed value and its name
        /// contains a fixed substring; a missing parameter gives null through ?. and fails the
        /// test.
        /// </summary>
        public static List<Room> CollectPPRooms(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            // The name check uses string.Contains, which is case-sensitive, so a differently cased
            // room name is not matched.
            List<Room> list = (from l in collector.OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType()
                .OfType<Room>()
                where l.LookupParameter("BRU_Вид помещения")?.AsString() == "МОП" &&
                      l.LookupParameter("BRU_НазначениеПомещения")?.AsString() == "МОП" &&
                      l.get_Parameter(BuiltInParameter.ROOM_NAME).AsString().Contains("Лестничная клетка")
                select l).ToList();
            return list;
        }

        public static List<Room> CollectPPRooms(IEnumerable<Document> docs)
        {
            List<Room> rooms = new List<Room>();
            foreach (Document doc in docs)
            {
                List<Room> list = CollectPPRooms(doc);
                rooms.AddRange(list);
            }

            return rooms;
        }

        /// <summary>
        /// Besides matching the view by name, this skips any document whose title contains "HVAC",
        /// so rooms are taken only from the other models.
        /// </summary>
        public static List<Room> CollectPPRooms(IEnumerable<Document> docs, View activeView)
        {
            List<Room> rooms = new List<Room>();
            // The title filter is case-sensitive and works on a substring, so any title containing
            // those letters in that case is excluded.
            foreach (Document doc in docs.Where(d => !d.Title.Contains("HVAC")))
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var docRooms = CollectPPRooms(doc, view);
                rooms.AddRange(docRooms);
            }

            return rooms;
        }

        /// <summary>
        /// The kind parameter is tested with !=, so a room with no such parameter (null) still
        /// passes; only the purpose parameter must match exactly.
        /// </summary>
        public static List<Room> CollectRetailRooms(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            // Example: a room whose purpose parameter equals the fixed value and which lacks the
            // kind parameter is returned, because null differs from the excluded value.
            List<Room> list = (from room in collector.OfCategory(BuiltInCategory.OST_Rooms).WhereElementIsNotElementType()
                .OfType<Room>()
                where room.LookupParameter("BRU_Вид помещения")?.AsString() != "МОП" &&
                      room.LookupParameter("BRU_НазначениеПомещения")?.AsString() == "Ритейл"
                select room).ToList();
            return list;
        }

        public static List<Room> CollectRetailRooms(IEnumerable<Document> docs)
        {
            List<Room> rooms = new List<Room>();
            foreach (Document doc in docs)
            {
                List<Room> list = CollectRetailRooms(doc);
                rooms.AddRange(list);
            }

            return rooms;
        }

        public static List<Room> CollectRetailRooms(IEnumerable<Document> docs, View activeView)
        {
            List<Room> rooms = new List<Room>();
            foreach (Document doc in docs.Where(d => !d.Title.Contains("HVAC")))
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var docRooms = CollectRetailRooms(doc, view);
                rooms.AddRange(docRooms);
            }

            return rooms;
        }

        /// <summary>
        /// Keeps rooms whose category parameter matches and whose purpose parameter differs from
        /// the excluded value, that carry both apartment number and apartment type values, and
        /// whose name is not one of the ignored names. Each call also stores its result in
        /// LivingRooms.
        /// </summary>
        public static List<Room> CollectLivingRooms(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            // Names are compared exactly with Contains on the array, so a room name with extra
            // spaces or another spelling is not ignored.
            string[] ignoreRooms = new string[5] { "Балкон", "Лоджия (холодная)", "Постирочная", "Терраса", "Терраса на земле" };
            // The apartment parameters are checked for null only, so an empty string still counts
            // as present.
            List<Room> list = (from r in (from room in collector.OfCategory(BuiltInCategory.OST_Rooms)
                            .WhereElementIsNotElementType().OfType<Room>()
                        where room.LookupParameter("BRU_Категория помещения")?.AsString() == "Жилье" &&
                            room.LookupParameter("BRU_НазначениеПомещения")?.AsString() != "МОП"
                        select room).Where(r => r.LookupParameter("ADSK_Номер квартиры")?.AsString() != null && r.LookupParameter("ADSK_Тип квартиры")?.AsString() != null)
                    where !ignoreRooms.Contains(r.get_Parameter(BuiltInParameter.ROOM_NAME).AsString())
                    select r).ToList();
            // Overwrites rather than appends, which is why the multi-document overloads leave only
            // the last document's rooms in LivingRooms.
            _livingRooms = list;
            return list;
        }

        public static List<Room> CollectLivingRooms(IEnumerable<Document> docs)
        {
            List<Room> rooms = new List<Room>();
            foreach (Document doc in docs)
            {
                List<Room> list = CollectLivingRooms(doc);
                rooms.AddRange(list);
            }

            return rooms;
        }

        public static List<Room> CollectLivingRooms(IEnumerable<Document> docs, View activeView)
        {
            List<Room> rooms = new List<Room>();
            foreach (Document doc in docs.Where(d => !d.Title.Contains("HVAC")))
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var docRooms = CollectLivingRooms(doc, view);
                rooms.AddRange(docRooms);
            }

            return rooms;
        }

        /// <summary>
        /// Returns one entry per distinct apartment number in input order; rooms without the
        /// parameter yield null, and all of them collapse into a single null entry.
        /// </summary>
        public static List<string> GetFlatNumbers(IEnumerable<Room> rooms) =>
            rooms
            .Select(r => r.LookupParameter("ADSK_Номер квартиры")?.AsString())
            .Distinct()
            .ToList();

        /// <summary>
        /// Lists the names of every non-type element in the Viewers category of one document,
        /// including duplicates; the names are not filtered by view or document.
        /// </summary>
        public static List<string> GetSectionNames(Document doc) =>
            new FilteredElementCollector(doc)
            .OfCategory(BuiltInCategory.OST_Viewers)
            .WhereElementIsNotElementType()
            .Select(s => s.Name)
            .ToList();

        /// <summary>
        /// Takes top-level window instances only: nested instances, whose SuperComponent is set,
        /// and instances without a Location are dropped before the family name is checked.
        /// </summary>
        public static List<FamilyInstance> CollectWindows(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            // The SuperComponent and Location tests run before the family name lookup, so each
            // filter only sees instances that passed the one before it.
            List<FamilyInstance> list = (from w in (from w in collector.OfCategory(BuiltInCategory.OST_Windows)
                        .WhereElementIsNotElementType().OfType<FamilyInstance>()
                    where w.SuperComponent == null
                    select w).Where(w => w.Location != null)
                where w.Symbol.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() == "Оконный блок"
                select w).ToList();
            return list;
        }

        public static List<FamilyInstance> CollectWindows(IEnumerable<Document> docs)
        {
            List<FamilyInstance> windows = new List<FamilyInstance>();
            foreach (Document doc in docs)
            {
                List<FamilyInstance> list = CollectWindows(doc);
                windows.AddRange(list);
            }

            return windows;
        }

        public static List<FamilyInstance> CollectWindows(IEnumerable<Document> docs, View activeView)
        {
            List<FamilyInstance> windows = new List<FamilyInstance>();
            foreach (Document doc in docs)
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var docWindows = CollectWindows(doc, view);
                windows.AddRange(docWindows);
            }

            return windows;
        }

        /// <summary>
        /// An instance qualifies if the type parameter holds the fixed value on either the instance
        /// or its symbol, and the symbol's family name also matches; both conditions must hold.
        /// </summary>
        public static List<FamilyInstance> CollectRadiators(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            // The instance value is checked first; the symbol lookup runs only when the instance
            // parameter is missing or holds a different value.
            List<FamilyInstance> list = (from i in collector.OfCategory(BuiltInCategory.OST_MechanicalEquipment)
                    .WhereElementIsNotElementType().OfType<FamilyInstance>()
                where
                    i.LookupParameter("BRU_Тип")?.AsString() == "Радиатор" ||
                    i.Symbol.LookupParameter("BRU_Тип")?.AsString() == "Радиатор"
                where i.Symbol.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM)?.AsString() == "Отопительный прибор"
                select i).ToList();
            return list;
        }

        public static List<FamilyInstance> CollectRadiators(IEnumerable<Document> docs)
        {
            List<FamilyInstance> radiators = new List<FamilyInstance>();
            foreach (Document doc in docs)
            {
                List<FamilyInstance> list = CollectRadiators(doc);
                radiators.AddRange(list);
            }
            // Saves the combined list so later code can read Radiators without collecting again.
            _radiators = radiators;
            return radiators;
        }

        public static List<FamilyInstance> CollectRadiators(IEnumerable<Document> docs, View activeView)
        {
            List<FamilyInstance> radiators = new List<FamilyInstance>();
            foreach (Document doc in docs)
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var docRadiators = CollectRadiators(doc, view);
                radiators.AddRange(docRadiators);
            }
            // Overwrites Radiators even when no document had a matching view, in which case it
            // becomes an empty list.
            _radiators = radiators;
            return radiators;
        }

        /// <summary>
        /// Matches elements in the pipe accessory and mechanical equipment categories whose Name
        /// contains a fixed substring. No WhereElementIsNotElementType is applied, so element types
        /// in those categories whose names match are returned as well.
        /// </summary>
        public static List<Element> CollectThermalHeads(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            ElementMulticategoryFilter categoryFilter = new ElementMulticategoryFilter(new List<BuiltInCategory>
            {
                BuiltInCategory.OST_PipeAccessory,
                BuiltInCategory.OST_MechanicalEquipment
            });
            // The substring test is case-sensitive and applied to the element name only, not to
            // the family or type parameters.
            List<Element> list = (from e in collector.WherePasses(categoryFilter)
                where e.Name.Contains("Термо")
                select e).ToList();
            return list;
        }

        public static List<Element> CollectThermalHeads(IEnumerable<Document> docs)
        {
            List<Element> heads = new List<Element>();
            foreach (Document doc in docs)
            {
                List<Element> list = CollectThermalHeads(doc);
                heads.AddRange(list);
            }

            return heads;
        }

        public static List<Element> CollectThermalHeads(IEnumerable<Document> docs, View activeView)
        {
            List<Element> heads = new List<Element>();
            foreach (Document doc in docs)
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var docHeads = CollectThermalHeads(doc, view);
                heads.AddRange(docHeads);
            }

            return heads;
        }

        /// <summary>
        /// Keeps generic model instances of one fixed family whose geometry, read through
        /// GetSolids, is not an empty list, dropping placed instances that have no solid geometry.
        /// </summary>
        public static List<FamilyInstance> CollectBaskets(Document doc, View activeView = null)
        {
            var collector = activeView == null
                ? new FilteredElementCollector(doc)
                : new FilteredElementCollector(doc, activeView.Id);
            List<FamilyInstance> list = (from i in collector.OfCategory(BuiltInCategory.OST_GenericModel)
            .WhereElementIsNotElementType().OfType<FamilyInstance>()
                where i.Symbol.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() == "Корзина под кондиционер"
                select i).Where(b =>
                {
                    // GetSolids is evaluated for every instance that passed the family name test,
                    // so geometry is read once per candidate basket.
                    List<Solid> solids = b.GetSolids();
                    return solids?.Count != 0;
                })
                .ToList();
            return list;
        }

        public static List<FamilyInstance> CollectBaskets(IEnumerable<Document> docs)
        {
            List<FamilyInstance> baskets = new List<FamilyInstance>();
            foreach (Document doc in docs)
            {
                List<FamilyInstance> list = CollectBaskets(doc);
                baskets.AddRange(list);
            }

            return baskets;
        }

        public static List<FamilyInstance> CollectBaskets(IEnumerable<Document> docs, View activeView)
        {
            List<FamilyInstance> baskets = new List<FamilyInstance>();
            foreach (Document doc in docs)
            {
                var view = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).WhereElementIsNotElementType()
                    .OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                if (view == null) continue;

                var docBaskets = CollectBaskets(doc, view);
                baskets.AddRange(docBaskets);
            }

            return baskets;
        }

        /// <summary>
        /// Reads the window matrix from the embedded resource and collapses rows that are equal
        /// under the DTO's == operator. A row with no equal partner is copied as is; a pair becomes
        /// one new row with the same sizes and the OneOrTwoRads system type; groups of three or
        /// more equal rows add nothing.
        /// </summary>
        public static List<WindowSystemTypesDTO> CollectWindowSystemTypes()
        {
            var rows = JsonConvert.DeserializeObject<List<WindowSystemTypesDTO>>(Resource.WindowMatrix);

            List<WindowSystemTypesDTO> result = new List<WindowSystemTypesDTO>();
            foreach (WindowSystemTypesDTO type in rows)
            {
                // Each row is compared against the whole list, so the loop does n² comparisons for
                // n rows.
                List<WindowSystemTypesDTO> matches = rows.Where(t => t == type).ToList();
                if (matches.Count == 1)
                {
                    result.Add(type);
                }
                else if (matches.Count == 2)
                {
                    // Both rows of a pair reach this point, and this check is what stops the
                    // second one from adding a merged row again.
                    if (result.Contains(matches[0])) continue;

                    WindowSystemTypesDTO merged = new WindowSystemTypesDTO()
                    {
                        windowLength = type.windowLength,
                        windowHeight = type.windowHeight,
                        radiatorLength = type.radiatorLength,
                        radiatorHeight = type.radiatorHeight
                    };
                    // Only the four size fields are copied into the merged row, so any other field
                    // of the matched rows is left at its default.
                    merged.systemType = Enums.WindowSystemType.OneOrTwoRads;
                    result.Add(merged);
                }
            }

            return result;
        }

        /// <summary>
        /// Each call deserialises the embedded JSON again and returns a fresh list; nothing is
        /// cached between calls.
        /// </summary>
        public static List<BasketSystemStandartDTO> CollectBasketSystemStandarts() => JsonConvert.DeserializeObject<List<BasketSystemStandartDTO>>(Resource.BasketMatrix);
        public static List<RadiatorsForPPDTO> CollectRadiatorsForPPStandarts() => JsonConvert.DeserializeObject<List<RadiatorsForPPDTO>>(Resource.RadiatorForPPMatrix);
        public static List<RadiatorsForPPDTO> CollectRadiatorsForRetailStandarts() => JsonConvert.DeserializeObject<List<RadiatorsForPPDTO>>(Resource.RadiatorForRetailsMatrix);

        /// <summary>
        /// Resolves every link instance in the host to its loaded document, drops links whose
        /// document is not loaded (null), removes repeats when one link is placed several times,
        /// and then appends the host.
        /// </summary>
        public static List<Document> CollectAllDocs(Document doc)
        {
            // The list is replaced on each call, so earlier references to Documents keep pointing
            // at the old list.
            _documents = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .WhereElementIsNotElementType()
                .Select(l => (l as RevitLinkInstance).GetLinkDocument())
                .Where(d => d != null)
                .Distinct()
                .ToList();
            // The host is added after Distinct, so it is always the last entry.
            _documents.Add(doc);
            return Documents;
        }
        /// <summary>
        /// Pairs each loaded link document with the transform of the first instance of it found, so
        /// repeated placements of one link keep only that first transform. The host gets an
        /// identity transform built from a zero translation.
        /// </summary>
        public static List<DocumentTransformModel> CollectAllDocsTransform(Document doc)
        {
            // GroupBy on Document followed by First keeps collector order within each group, which
            // decides which instance's transform survives.
            _transforms = new FilteredElementCollector(doc)
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .WhereElementIsNotElementType()
                .Select(l => new DocumentTransformModel((l as RevitLinkInstance).GetLinkDocument(), (l as RevitLinkInstance).GetTransform()))
                .Where(d => d.Document != null)
                .GroupBy(d => d.Document)
                .Select(g => g.First())
                .ToList();
            // A zero translation leaves host coordinates unchanged, so host elements can go
            // through the same transform step as linked ones.
            _transforms.Add(new DocumentTransformModel(doc, Transform.CreateTranslation(new XYZ(0, 0, 0))));
            return Transforms;
        }
    }
}
