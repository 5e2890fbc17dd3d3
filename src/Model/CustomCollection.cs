/*
 * Groups Revit elements of type T into a grid keyed by (section name, level name) pairs, and
 * answers queries over that grid, mostly about floor slabs. The constructor that takes a document
 * reads each element's "ADSK_Номер секции" value and expands composite section text into single
 * section names. It then files the element under every section it names, at its own level. Because
 * one element can sit under several sections, the floor queries remove duplicates from their
 * results. The class is its own enumerator: GetEnumerator resets the shared position, and MoveNext
 * walks every level of a section before going on to the next section.
 */
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB.Analysis;

namespace TELTAFEN.Model
{
    /// <summary>
    /// Enumeration state lives in the collection itself, so two loops over the same instance at
    /// once share one position and disturb each other.
    /// </summary>
    class CustomCollection<T> : ICollection<List<T>>, IEnumerator<List<T>>
        where T : Element
    {
        /// <summary>
        /// Holds one entry for each section × level pair built by a constructor, so a lookup with
        /// names taken from sections and levels finds a key.
        /// </summary>
        Dictionary<(string, string), List<T>> collection;
        // Текущая позиция
        (string, string) position;
        /// <summary>
        /// These lists are handed out by reference through Sections and GetSections. In the
        /// list-based constructor they are the caller's own lists, so changes on either side,
        /// including Clear, show on both sides.
        /// </summary>
        List<string> sections = new List<string>();
        public List<string> Sections { get => sections; }
        List<string> levels = new List<string>();
        public List<string> Levels { get => levels; }
        public (string, string) Position { get => position; }
        /// <summary>
        /// Position ("", "") means no MoveNext has run yet, so reading Current before the first
        /// MoveNext throws.
        /// </summary>
        public List<T> Current
        {
            get
            {
                if (position.Item1 == "" && position.Item2 == "")
                    throw new IndexOutOfRangeException("Коллекция пуста");
                if (!sections.Contains(position.Item1) || !levels.Contains(position.Item2))
                    throw new IndexOutOfRangeException("Коллекция пуста");
                return collection[(position.Item1, position.Item2)];
            }
            set
            {
                collection[(position.Item1, position.Item2)] = value;
            }
        }
        object System.Collections.IEnumerator.Current => Current;
        /// <summary>
        /// Counts pairs, not elements: 2 sections and 3 levels give 6, even when some lists are
        /// empty.
        /// </summary>
        public int Count => sections.Count * levels.Count;
        public bool IsReadOnly => false;
        /// <summary>
        /// Reading an unknown pair throws ArgumentOutOfRangeException, while writing to one is
        /// silently ignored.
        /// </summary>
        public List<T> this[string section, string level]
        {
            get
            {
                if (sections.Contains(section) && levels.Contains(level))
                    return collection[(section, level)];
                else throw new ArgumentOutOfRangeException();
            }
            set
            {
                if (sections.Contains(section) && levels.Contains(level))
                    collection[(section, level)] = value;
            }
        }
        public CustomCollection()
        {
        }
        /// <summary>
        /// Keeps the given lists as they are and fills every pair with null; a pair holds a list
        /// only after one is assigned through the indexer.
        /// </summary>
        public CustomCollection(List<string> sections, List<string> levels)
        {
            this.sections = sections;
            this.levels = levels;
            position = ("", "");
            collection = new Dictionary<(string, string), List<T>>();
            foreach (var section in this.sections)
            {
                foreach (var level in this.levels)
                {
                    collection[(section, level)] = null;
                }
            }
        }
        /// <summary>
        /// The second OrderBy is a stable sort, so the result is ordered by section, and by level
        /// elevation within each section.
        /// </summary>
        public CustomCollection(Document doc, IList<T> list)
        {
            var sortedSections = PerformObjectsBySections(doc, list)
                .OrderBy(i => (doc.GetElement(i.Item.LevelId) as Level).Elevation)
                .OrderBy(i => i.Section)
                .ToList();

            // Distinct keeps first-appearance order from the sort above. If section A has L1 and
            // L2 and section B adds a lower L0, levels becomes L1, L2, L0.
            levels = sortedSections.Select(i => i.Level).Distinct().ToList();
            // Uses plain string order, so "Секция 10" comes before "Секция 2".
            sections = sortedSections.Select(i => i.Section).Distinct().OrderBy(s => s).ToList();

            position = ("", "");
            collection = new Dictionary<(string, string), List<T>>();

            foreach (var section in sections)
            {
                foreach (var level in levels)
                {
                    // Every pair gets a list, empty when nothing matched, so later lookups by any
                    // section and level never meet a missing key.
                    var items = sortedSections.Where(i => i.Section == section && i.Level == level).Select(i => i.Item).ToList();
                    this[section, level] = new List<T>();
                    this[section, level].AddRange(items);
                }
            }
        }

        /// <summary>
        /// Produces one record per element per section, and drops elements that have no section
        /// value or whose value names neither a parking area nor a section.
        /// </summary>
        private List<TypeTransferObject<T>> PerformObjectsBySections(Document doc, IEnumerable<T> list)
        {
            var listWithSections = new List<TypeTransferObject<T>>();

            // заполняем данными об элементе
            foreach (var item in list)
            {
                string section = "";
                // Получаем параметр номера секции
                var property = item.LookupParameter("ADSK_Номер секции");
                // Получаем значение этого параметра
                if (property == null)
                {
                    // The type parameter is read only when the instance has no "ADSK_Номер секции"
                    // parameter at all; an instance parameter that is present but empty leaves the
                    // section empty.
                    if (item is Wall wall)
                    {
                        section = wall.WallType.LookupParameter("ADSK_Номер секции")?.AsString();
                    }
                    else if (item is Floor floor)
                    {
                        section = floor.FloorType.LookupParameter("ADSK_Номер секции")?.AsString();
                    }
                    else if (item is FamilyInstance instance)
                    {
                        section = instance.Symbol.LookupParameter("ADSK_Номер секции")?.AsString();
                    }
                }
                else
                    section = property.AsString();

                // Elements with no section text get no record and never reach the grid.
                if (section == "" || section == null)
                    continue;
                // Получаем имя уровня
                var level = doc.GetElement(item.LevelId).Name;
                listWithSections.Add(new TypeTransferObject<T>(section, level, item));
            }

            // Разделяем составные секции на несколько отдельных с одинаковым элементом
            var newListWithSections = new List<TypeTransferObject<T>>();
            // "Паркинг" is tested first, so text containing both words is split under "Паркинг".
            // Text containing neither word yields nothing.
            foreach (var item in listWithSections)
            {
                if (item.Section.Contains("Паркинг"))
                {
                    newListWithSections.AddRange(GetNewItems(item, "Паркинг"));
                }
                else if (item.Section.Contains("Секция"))
                {
                    newListWithSections.AddRange(GetNewItems(item, "Секция"));
                }
            }
            return newListWithSections;
        }

        /// <summary>
        /// Builds new section names from the numbers in the text. "Секция 1, 2, 4" gives Секция 1,
        /// 2 and 4; "Секция 1-3" gives Секция 1, 2 and 3; "Секция 5" stays as written; "Паркинг"
        /// alone becomes "Паркинг".
        /// </summary>
        private List<TypeTransferObject<T>> GetNewItems(TypeTransferObject<T> item, string nameSection)
        {
            Regex regex = new Regex(@"\d+");
            MatchCollection matches = regex.Matches(item.Section);
            var list = new List<TypeTransferObject<T>>();
            // With three or more numbers each number becomes its own section, in the order it
            // appears, and no range is filled in.
            if (matches.Count > 2)
            {
                foreach (var num in matches)
                {
                    list.Add(new TypeTransferObject<T>($"{nameSection} {num}", item.Level, item.Item));
                }
            }
            else if (matches.Count == 2)
            {
                // Exactly two numbers are read as an inclusive range, so "Секция 1,3" also yields
                // Секция 2.
                var first = int.Parse(matches[0].Value);
                var last = int.Parse(matches[1].Value);
                // When the first number is larger than the second, the loop adds nothing and the
                // element gets no section.
                for (int i = first; i <= last; i++)
                {
                    list.Add(new TypeTransferObject<T>($"{nameSection} {i}", item.Level, item.Item));
                }
            }
            else if (matches.Count == 1)
                list.Add(new TypeTransferObject<T>(item.Section, item.Level, item.Item));
            else if (matches.Count == 0)
                list.Add(new TypeTransferObject<T>(nameSection, item.Level, item.Item));
            return list;
        }

        public List<string> GetSections()
        {
            return sections;
        }

        public List<string> GetLevels()
        {
            return levels;
        }

        /// <summary>
        /// Matches levels by name across all sections and casts every stored element to Floor.
        /// </summary>
        public List<Floor> GetFloorsFromLevel(string level)
        {
            var items = collection.Where(d => d.Key.Item2 == level).Select(d => d.Value).ToList();
            var floors = new List<Floor>();
            foreach (var item in items)
                floors.AddRange(item.ToList().Cast<Floor>().ToList());
            return floors;
        }

        public List<T> GetElementsFromLevel(string level)
        {
            // Flattens the lists of every section at the given level into one list, so an element
            // filed under two sections appears twice.
            var items = collection.Where(c => c.Key.Item2 == level).SelectMany(c => c.Value).ToList();
            return items;
        }

        public List<T> GetElementsFromSection(string section)
        {
            // Collects the lists of all levels in one section; the result may hold the same
            // element more than once.
            var items = collection
                .Where(d => d.Key.Item1 == section)
                .Select(d => d.Value)
                .Select(l => l.ToList())
                .ToList();
            var elements = new List<T>();
            foreach (var item in items)
                elements.AddRange(item);
            return elements;
        }

        public List<T> GetElementsExceptLevel(string level)
        {
            var items = collection.Where(c => c.Key.Item2 != level).SelectMany(c => c.Value).ToList();
            return items;
        }

        public List<Floor> GetFloorsFromSection(string section)
        {
            var items = collection
                .Where(d => d.Key.Item1 == section)
                .Select(d => d.Value)
                .Select(l => l.ToList().OfType<Floor>().ToList())
                .ToList();
            var elements = new List<Floor>();
            // The check compares types exactly, so a collection built with T = Element returns
            // nothing here even when its elements are floors.
            if (typeof(T) != typeof(Floor)) return elements;
            foreach (var item in items)
                elements.AddRange(item);
            return elements;
        }

        public List<Floor> GetFloorsFromLevelWithoutSection(string level, string section)
        {
            var items = collection
                .Where(d => d.Key.Item2 == level && d.Key.Item1 != section)
                .Select(d => d.Value)
                .ToList();
            var floors = new List<Floor>();
            if (typeof(T) != typeof(Floor)) return floors;
            foreach (var item in items)
                floors.AddRange(item.ToList().Cast<Floor>().ToList());
            return floors;
        }

        public List<Floor> GetFloorsFromSectionWithoutLevel(string section, string level)
        {
            var items = collection
                .Where(d => d.Key.Item1 == section && d.Key.Item2 != level)
                .Select(d => d.Value)
                .ToList();
            var floors = new List<Floor>();
            if (typeof(T) != typeof(Floor)) return floors;
            foreach (var item in items)
                floors.AddRange(item.ToList().Cast<Floor>().ToList());
            return floors;
        }

        /// <summary>
        /// Levels are excluded by name, so any level in the grid that shares a name with one in the
        /// array is excluded too.
        /// </summary>
        public List<Floor> GetFloorsWithoutLevels(Level[] levels)
        {
            var items = collection
                .Where(d => !levels.Select(l => l.Name).Contains(d.Key.Item2))
                .Select(d => d.Value)
                .ToList();
            var floors = new List<Floor>();
            if (typeof(T) != typeof(Floor)) return floors;
            foreach (var item in items)
                floors.AddRange(item.ToList().Cast<Floor>().ToList());
            return floors;
        }

        /// <summary>
        /// Collects non-"Покрытие" floors from non-parking sections, skipping level names that
        /// contain "ж -" or "ж 01".
        /// </summary>
        public List<Floor> GetSlabsBetweenLivingFloors()
        {
            var floors = new List<Floor>();
            if (typeof(T) != typeof(Floor)) return floors;
            foreach (var section in sections.Where(s => !s.Contains("Паркинг")).ToList())
            {
                foreach (var level in levels.Where(l => !l.Contains("ж -") && !l.Contains("ж 01")).ToList())
                {
                    foreach (var item in collection[(section, level)])
                    {
                        // A floor with no grouping value on either the instance or its type
                        // returns null, which is not "Покрытие", so it is included.
                        if (GetGrouping(item) != "Покрытие")
                            floors.Add(item as Floor);
                    }
                }
            }
            // Needed because one floor can be filed under several sections after a composite
            // section value is split.
            floors = floors.Distinct().ToList();
            return floors;
        }

        /// <summary>
        /// The "ADSK_Группирование" value of the element, or of a floor's type when the floor has no
        /// instance parameter; null when neither has it.
        /// </summary>
        private static string GetGrouping(Element element) =>
            (element.LookupParameter("ADSK_Группирование") ?? (element as Floor)?.FloorType.LookupParameter("ADSK_Группирование"))?.AsString();

        public List<Floor> GetSlabsTechnicalFloor()
        {
            var floors = new List<Floor>();
            if (typeof(T) != typeof(Floor)) return floors;
            foreach (var section in sections.Where(s => !s.Contains("Паркинг")).ToList())
            {
                // The "ж -" and "ж 01" filter here tests the floor's own Name, not its level name.
                // The first "Покрытие" floor in the order GetFloorsFromSection returns is taken
                // for each section.
                Floor floor = GetFloorsFromSection(section).Where(l => !l.Name.Contains("ж -") && !l.Name.Contains("ж 01")).FirstOrDefault(f => GetGrouping(f) == "Покрытие");
                if (floor != null)
                    floors.Add(floor);
            }
            floors = floors.Distinct().ToList();
            return floors;
        }

        public List<Floor> GetSlabsTechnicalFloorsFromSection(string sectionName)
        {
            var floors = new List<Floor>();
            // Matching is by substring, so "Секция 1" also picks up "Секция 10" and "Секция 11".
            foreach (var sectionInName in sections.Where(s => s.Contains(sectionName)).ToList())
            {
                var tempFloors = GetFloorsFromSection(sectionInName).Where(l => !l.Name.Contains("ж -") && !l.Name.Contains("ж 01")).Where(f => GetGrouping(f) == "Покрытие").ToList();
                if (tempFloors.Count != 0)
                    floors.AddRange(tempFloors);
            }
            floors = floors.Distinct().ToList();
            return floors;
        }

        public List<Floor> GetSlabsAboveTechnicalFloor()
        {
            var floors = new List<Floor>();
            foreach (var section in sections.Where(s => !s.Contains("Паркинг")).ToList())
            {
                // Same filter as GetSlabsTechnicalFloor, but it takes the last "Покрытие" floor of
                // each section instead of the first.
                Floor floor = GetFloorsFromSection(section).Where(l => !l.Name.Contains("ж -") && !l.Name.Contains("ж 01")).LastOrDefault(f => GetGrouping(f) == "Покрытие");
                if (floor != null)
                    floors.Add(floor);
            }
            floors = floors.Distinct().ToList();
            return floors;
        }
        public List<Floor> GetSlabsAboveParking()
        {
            var floors = new List<Floor>();
            if (typeof(T) != typeof(Floor)) return floors;
            foreach (var section in sections.Where(s => s.Contains("Паркинг")).ToList())
            {
                // Takes every "Покрытие" floor of each parking section, not just one per section.
                var floor = GetFloorsFromSection(section).Where(f => GetGrouping(f) == "Покрытие").ToList();
                if (floor != null)
                    floors.AddRange(floor);
            }
            floors = floors.Distinct().ToList();
            return floors;
        }
        public List<Floor> GetFloors()
        {
            var floors = new List<Floor>();
            if (typeof(T) != typeof(Floor)) return floors;
            // Puts every stored element into the result; the type check above ensures they are
            // floors.
            foreach (KeyValuePair<(string, string), List<T>> d in collection)
            {
                foreach (var item in d.Value)
                    floors.Add(item as Floor);
            }
            floors = floors.Distinct().ToList();
            return floors;
        }

        /// <summary>
        /// Maps each section to the level found by GetHigherLivingLevelInSection; section names are
        /// distinct, so Add meets no duplicate key.
        /// </summary>
        public Dictionary<string, string> GetHigherLivingLevels()
        {
            Dictionary<string, string> sectionAndLevel = new Dictionary<string, string>();
            foreach (var section in sections)
                sectionAndLevel.Add(section, GetHigherLivingLevelInSection(section));
            return sectionAndLevel;
        }

        public string GetHigherLivingLevelInSection(string sectionName)
        {
            // Starts from the first level, so a section with no "Перекрытие" element reports
            // levels[0]. Later levels in list order overwrite earlier ones, so with L1, L2, L3
            // where L1 and L2 have one, the result is L2.
            string livingLevel = levels[0];
            foreach (var level in levels)
                if (this[sectionName, level].Exists(f => f.LookupParameter("ADSK_Группирование") != null && f.LookupParameter("ADSK_Группирование").AsString() == "Перекрытие"
                || f is Floor && (f as Floor).FloorType.LookupParameter("ADSK_Группирование") != null && (f as Floor).FloorType.LookupParameter("ADSK_Группирование").AsString() == "Перекрытие"))
                    livingLevel = level;
            return livingLevel;
        }

        /// <summary>
        /// For rooms, takes the highest level elevation among rooms whose "BRU_НазначениеПомещения"
        /// is "Жилье", converted from internal units to meters; for any other T it returns 0.
        /// </summary>
        private double GetHeight()
        {
            if (typeof(T) == typeof(Autodesk.Revit.DB.Architecture.Room))
            {
                double height = 0;
                height = collection
                    .SelectMany(c => c.Value.Select(i => i as Autodesk.Revit.DB.Architecture.Room))
                    .Where(r => r.LookupParameter("BRU_НазначениеПомещения").AsString() == "Жилье")
                    .Max(r => r.Level.Elevation);
                height = UnitUtils.ConvertFromInternalUnits(height, DisplayUnitType.DUT_METERS);
                return height;
            }
            else return 0;
        }

        /// <summary>
        /// Only suppresses finalization; it does not reset the position.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// With sections A and B and levels L1 and L2, successive calls move to A/L1, A/L2, B/L1
        /// and B/L2, each returning true, and then return false. After that the position stays on
        /// B/L2, so later calls keep returning false.
        /// </summary>
        public bool MoveNext()
        {
            // Если массив пуст
            if (position.Item1 == "" && position.Item2 == "")
            {
                position.Item1 = sections.First();
                position.Item2 = levels.First();
            }
            else
            {
                // A position whose section or level is no longer in the lists, for example after
                // Clear, cannot be advanced from.
                if (!sections.Contains(position.Item1) || !levels.Contains(position.Item2))
                    throw new InvalidOperationException("Коллекция пуста");
                // Проверяем есть ли следующий элемент в найденной секции
                if (position.Item2 != levels.Last())
                {
                    var next = levels.IndexOf(position.Item2) + 1;
                    position.Item2 = levels[next];
                }
                // Если следующего элемента нет в секции
                else if (position.Item2 == levels.Last())
                {
                    //проверяем есть ли следующая секция
                    if (position.Item1 != sections.Last())
                    {
                        var next = sections.IndexOf(position.Item1) + 1;
                        position = (sections[next], levels.First());
                    }
                    // если нет, то возвращаем false
                    else if (position.Item1 == sections.Last())
                        return false;
                }
            }
            return true;
        }

        public void Reset()
        {
            position = ("", "");
        }

        /// <summary>
        /// Returns this same object after rewinding it, so every foreach restarts from before the
        /// first pair.
        /// </summary>
        public System.Collections.Generic.IEnumerator<System.Collections.Generic.List<T>> GetEnumerator()
        {
            position = ("", "");
            return this;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(List<T> item)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Clears the shared section and level lists as well as the dictionary, so callers holding
        /// those lists see them emptied.
        /// </summary>
        public void Clear()
        {
            sections.Clear();
            levels.Clear();
            collection.Clear();
        }

        /// <summary>
        /// Compares lists by reference, so a different list with the same elements is not found.
        /// </summary>
        public bool Contains(List<T> item)
        {
            return collection.ContainsValue(item);
        }

        public void CopyTo(List<T>[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public bool Remove(List<T> item)
        {
            throw new NotImplementedException();
        }
    }
}
