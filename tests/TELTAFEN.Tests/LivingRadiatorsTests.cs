using TELTAFEN.Commands.Radiators.Dimensions;
using TELTAFEN.Commands.Radiators.Existing;
using TELTAFEN.Commands.Radiators.Locations;
using TELTAFEN.Commands.Radiators.ThermalHead;
using TELTAFEN.Helpers.Collector;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static TELTAFEN.Tests.ChecksTests;
using static TELTAFEN.Tests.Host;

namespace TELTAFEN.Tests
{
    /// <summary>The radiator checks of the living part, on the shared models (room 200 passes, room 201 does not).</summary>
    public class LivingRadiatorsTests
    {
        [Fact]
        public void ExistRadiatorInLivingRoom_PassesWithARadiatorAtTheWindowWall_AndReportsTheRoomWithout()
        {
            Assert.True(Run(new CmdExistRadiatorInLivingRoom()).IsValid);

            var c = Run(new CmdExistRadiatorInLivingRoom(), Host.Variant("hvac.json", Host.Without(301)));
            Assert.False(c.IsValid);
            Assert.Equal(new[] { 201 }, FailureIds(c));
        }

        [Fact]
        public void DimensionsRadiatorByWindow_ReportsTheWindowWithoutASizeInTheMatrix()
        {
            var c = Run(new CmdDimensionsRadiatorByWindow());
            Assert.False(c.IsValid);
            Assert.Equal((2, 1), (c.AllCheckableCount, c.NotValidCheckableCount));
            Assert.Equal("В комнате 201 типоразмер радиатора не соответствует типоразмеру окна", c.GetLogProject().Trim());

            // Rooms without a room number are reported all the same.
            Verdict(Run(new CmdDimensionsRadiatorByWindow(), Linking(Variant("arch.json", WithoutPartNumber(201)))), false, 2, 1,
                "В части помещения  типоразмер радиатора не соответствует типоразмеру окна\n");
        }

        [Fact]
        public void DimensionsRadiatorByLengthWidthWindow_PassesAt83PercentAndReportsTheWindowWithoutWidth()
        {
            var c = Run(new CmdDimensionsRadiatorByLengthWidthWindow());
            Assert.Equal((2, 1), (c.AllCheckableCount, c.NotValidCheckableCount));
            Assert.Equal("В комнате 201 длина радиатора равняется NaN% от длины окна", c.GetLogProject().Trim());

            c = Run(new CmdDimensionsRadiatorByLengthWidthWindow(), Linking(Variant("arch.json", WithoutPartNumber(201))));
            Assert.Equal("В части помещения  длина радиатора равняется NaN% от длины окна", c.GetLogReport().Trim());
        }

        [Fact]
        public void RadsElevation_ReportsTheRadiatorOffTheFirstFloorHeight()
        {
            var c = Run(new CmdRadsElevation());
            Assert.False(c.IsValid);
            Assert.Equal((2, 1), (c.AllCheckableCount, c.NotValidCheckableCount));
            Assert.Equal("В части помещения  id:201 высота от плиты до низа радиатора id:301 150мм. Стандартное значение 390мм", c.GetLogProject().Trim());

            // The radiator that failed is recorded, not the first of its system.
            c = Run(new CmdRadsElevation(), SecondRadiator("22-500-600", 450));
            Assert.Equal((2, 2), (c.AllCheckableCount, c.NotValidCheckableCount));
            Assert.Equal(new[] { 302, 301 }, FailureIds(c));

            // Radiator 300 ending 10 mm under window 101's sill at 1000.
            c = Run(new CmdRadsElevation(), Host.Variant("hvac.json", m => Element(m, 300)["box"]["max"][2] = 600));
            Assert.Equal((2, 2), (c.AllCheckableCount, c.NotValidCheckableCount));
            Assert.Contains("В части помещения 1.01.1.1 подоконное пространство 10мм. Стандартное значение 100мм", c.GetLogReport());

            // A floor window's system has no sill to measure, and is left out.
            c = Run(new CmdRadsElevation(), Balcony(BesideTheDoor));
            Assert.Equal((0, 0), (c.AllCheckableCount, c.NotValidCheckableCount));

            // A room with an empty section is measured in a section of its own.
            c = Run(new CmdRadsElevation(), Linking(Variant("arch.json", m => Element(m, 201)["params"]["ADSK_Номер секции"] = JValue.CreateNull())));
            Assert.Equal((2, 1), (c.AllCheckableCount, c.NotValidCheckableCount));

            // A radiator that can't be measured (no level) fails instead of passing.
            c = Run(new CmdRadsElevation(), Variant("hvac.json", m => ((JObject)Element(m, 300)).Remove("level")));
            Assert.Equal((2, 2), (c.AllCheckableCount, c.NotValidCheckableCount));
            Assert.Contains("В части помещения 1.01.1.1 радиатор не проверен", c.GetLogReport());
        }

        [Fact]
        public void RadsAxes_PassOnTheWindowAxis_AndReportARadiatorMovedOffIt()
        {
            var c = Run(new CmdRadsAxes());
            Verdict(c, true, 2, 0, "");

            string moved = Host.Variant("hvac.json", m => Element(m, 300)["point"][0] = 11800);
            c = Run(new CmdRadsAxes(), moved);
            Assert.False(c.IsValid);
            Assert.Equal(new[] { 300 }, FailureIds(c));
        }

        [Fact]
        public void DimensionsRadiatorUniformByRoom_PassesWithOneHeightAndDepth_AndReportsTheRoomWithTwo()
        {
            Verdict(Run(new CmdDimensionsRadiatorUniformByRoom()), false, 0, 0, "Отсутствуют помещения с несколькими радиаторами\n");
            Verdict(Run(new CmdDimensionsRadiatorUniformByRoom(), SecondRadiator("22-500-600")), true, 1, 0, "");

            var c = Run(new CmdDimensionsRadiatorUniformByRoom(), SecondRadiator("22-300-600"));
            Verdict(c, false, 1, 1, "В части помещения 1.01.1.1 установлены разные по высоте и глубине радиаторы\n");
            Assert.Equal(new[] { 200 }, FailureIds(c));
        }

        [Fact]
        public void LocationNotCoaxialWinds_PassesWith900AtTheBalconyDoor_AndReportsA500()
        {
            Verdict(Run(new CmdLocationNotCoaxialWinds()), false, 0, 0, "Отсутсвуют элементы для проверки\n");
            Verdict(Run(new CmdLocationNotCoaxialWinds(), Balcony(BesideTheDoor)), true, 1, 0, "");

            var c = Run(new CmdLocationNotCoaxialWinds(), Balcony(LeftOfTheDoor));
            Verdict(c, false, 1, 1, "В части помещения 1.01.1.1 высота радиатора 500мм. Стандартное значение - 900мм\n");
            Assert.Equal(new[] { 300 }, FailureIds(c));

            Verdict(Run(new CmdLocationNotCoaxialWinds(), Balcony(LeftOfTheDoor, archChange: WithoutPartNumber(200))), false, 1, 1, "В части помещения  высота радиатора 500мм. Стандартное значение - 900мм\n");
            // A door without a geometry instance is probed through its element's own geometry.
            Verdict(Run(new CmdLocationNotCoaxialWinds(), Balcony(BesideTheDoor, archChange: m => ((JObject)Element(m, 101)).Remove("box"))), true, 1, 0, "");
        }

        [Fact]
        public void LocationNotCoaxialWinds_ThroughALinkAtAnOffset_PassesBesideTheGlazing_AndReportsARadiatorInFrontOfIt()
        {
            Verdict(Run(new CmdLocationNotCoaxialWinds(), Balcony(m => { BesideTheDoor(m); Moved(m, -11000, -5000); })), true, 1, 0, "");

            var c = Run(new CmdLocationNotCoaxialWinds(), Balcony(m => { InFrontOfTheGlazing(m); Moved(m, -11000, -5000); }, 300));
            Verdict(c, false, 1, 1, "В части помещения 1.01.1.1 радиатор расположен не на фасадной стене\n");
            Assert.Equal(new[] { 300 }, FailureIds(c));
        }

        [Fact]
        public void NotTypicalWindsAxes_PassesClearOfTheJambsAndWalls_AndReportsARadiatorCloserThan100()
        {
            Verdict(Run(new CmdNotTypicalWindsAxes(), Balcony(LeftOfTheDoor)), true, 1, 0, "");

            var c = Run(new CmdNotTypicalWindsAxes(), Balcony(BesideTheDoor));
            Verdict(c, false, 1, 1, "В части помещения 1.01.1.1 расстояние от стены до радиатора меньше стандартного значения - 100мм\n" +
                "В части помещения 1.01.1.1 расстояние от проема до радиатора меньше стандартного значения 100мм\n");
            Assert.Equal(new[] { 300 }, FailureIds(c));

            // A door as high as its wall: its reveals are as large as the wall's ends.
            Verdict(Run(new CmdNotTypicalWindsAxes(), Balcony(BesideTheDoor, archChange: m => Element(m, 101)["box"]["max"][2] = 3000)), false, 1, 1,
                "В части помещения 1.01.1.1 расстояние от стены до радиатора меньше стандартного значения - 100мм\n" +
                "В части помещения 1.01.1.1 расстояние от проема до радиатора меньше стандартного значения 100мм\n");
        }

        [Fact]
        public void ThermalHead_PassesTurnedToTheBalconyDoor_AndReportsTheHeadTurnedAway()
        {
            Verdict(Run(new CmdThermalHead(), Balcony(BesideTheDoor)), true, 2, 0, "");

            var c = Run(new CmdThermalHead(), Balcony(LeftOfTheDoor));
            Verdict(c, false, 2, 1, "В части помещения 1.01.1.1 нарушена комплектность радиатора или ручка радиатора не смотрит в сторону балконной двери\n");
            Assert.Equal(new[] { 200 }, FailureIds(c));
        }

        [Fact]
        public void TheRoomCollector_GroupsEachRoomsWindowAndRadiatorByWall_AndTypesThemByTheMatrix()
        {
            Host.CollectModels(Host.Collect("hvac.json"), false);
            Assert.Equal(new[] { "200, Coaxial", "201, NonTypicalSystem" }, RoomModelCollector.Collection.Select(r => r.ToString()));
            Assert.Equal(new[] { 101, 300 }, RoomModelCollector.Collection[0].WindowSystems[0].WindowsIds.Concat(RoomModelCollector.Collection[0].WindowSystems[0].RadiatorsIds));

            // A radiator in front of the balcony door has no external wall behind it, and is left out.
            Host.CollectModels(Host.Collect(Balcony(m => { })), false);
            Assert.Equal("200, WindowWithoutRad", RoomModelCollector.Collection[0].ToString());

            // Room 201's wall split at x 4000, window 102 on its second part with radiator 301, and a
            // window 103 alone on the first: it joins their system, and is held by it only.
            Host.CollectModels(Host.Collect(Linking(Variant("arch.json", m =>
            {
                JObject wall = (JObject)Element(m, 100).DeepClone(), window = (JObject)Element(m, 102).DeepClone();
                wall["id"] = 106; wall["curve"][0][0] = 4000; Element(m, 100)["curve"][1][0] = 4000; Element(m, 102)["host"] = 106;
                window["id"] = 103; window["point"][0] = 3500; window["box"]["min"][0] = -300; window["box"]["max"][0] = 300;
                ((JArray)m["elements"]).Add(wall); ((JArray)m["elements"]).Add(window);
            }))), false);
            Assert.Equal(new[] { 102, 103 }, RoomModelCollector.Collection[1].WindowSystems.SelectMany(s => s.WindowsIds).OrderBy(i => i));
        }

        /// <summary>A second radiator of the given size in room 200, beside radiator 300 at the same wall, its bottom at the given height.</summary>
        static string SecondRadiator(string size, int bottom = 390) => Host.Variant("hvac.json", m =>
        {
            JObject r = (JObject)Element(m, 300).DeepClone();
            r["id"] = 302; r["point"][0] = 12600; r["point"][2] = bottom; r["params"]["Размер"] = size; r["box"]["min"][0] = -300; r["box"]["max"][0] = 300;
            ((JArray)m["elements"]).Add(r);
        });

        /// <summary>Removes a room's apartment room number parameter from a model's JSON.</summary>
        static Action<JObject> WithoutPartNumber(int room) => m => ((JObject)Element(m, room)["params"]).Remove("ADSK_Номер помещения квартиры");

        /// <summary>
        /// The models with a balcony door: window 101 reaches the floor (sill 0, or the given one, 2600 high),
        /// alone in its wall (window 102 is taken out), a partition 104 bounds room 200 at x 3000, then the
        /// given change of the architecture; and hvac.json, linking them, gets the given change.
        /// </summary>
        static string Balcony(Action<JObject> change, int sill = 0, Action<JObject> archChange = null)
        {
            string arch = Host.Variant("arch.json", m =>
            {
                JToken w = Element(m, 101);
                w["point"][2] = sill; w["box"]["max"][2] = 2600; w["params"]["Высота"]["mm"] = 2600;
                ((JArray)m["elements"]).Add(JObject.Parse("{ 'id': 104, 'class': 'Wall', 'category': 'OST_Walls', 'family': 'Перегородка', 'type': 'Перегородка 100', 'level': 1, 'curve': [[3000, 150, 0], [3000, 4000, 0]], 'width': 100, 'height': 3000 }"));
                Element(m, 200)["boundary"][0][1]["element"] = 104;
                Host.Without(102)(m);
                archChange?.Invoke(m);
            });
            return Linking(arch, change);
        }

        /// <summary>Radiator 300 made 900 high and 750 long, on the wall between the door (to x 2100) and the partition (from x 2950).</summary>
        static void BesideTheDoor(JObject hvac)
        {
            JToken r = Element(hvac, 300);
            r["point"][0] = 12525; r["params"]["Размер"] = "22-900-750";
            r["box"] = JObject.Parse("{ 'min': [-375, 0, 0], 'max': [375, 100, 900] }");
        }

        /// <summary>Radiator 300 made 900 high, in front of the glazing of a door with its sill at 300, its bottom there too.</summary>
        static void InFrontOfTheGlazing(JObject hvac)
        {
            JToken r = Element(hvac, 300);
            r["point"][2] = 300; r["params"]["Размер"] = "22-900-1000"; r["box"]["max"][2] = 900;
        }

        /// <summary>hvac.json's link and elements moved by (dx, dy) together.</summary>
        static void Moved(JObject hvac, int dx, int dy)
        {
            foreach (JToken p in hvac["elements"].Select(e => e["point"] ?? e["origin"]))
            {
                p[0] = (double)p[0] + dx; p[1] = (double)p[1] + dy;
            }
        }

        /// <summary>Radiator 300 made 600 long, on the wall from x 200 to 800, left of the door (from x 900), its head turned away from it.</summary>
        static void LeftOfTheDoor(JObject hvac)
        {
            JToken r = Element(hvac, 300);
            r["point"][0] = 10500; r["params"]["Размер"] = "22-500-600"; r["box"]["min"][0] = -300; r["box"]["max"][0] = 300;
            Element(hvac, 310)["point"][0] = 10050;
        }
    }
}
