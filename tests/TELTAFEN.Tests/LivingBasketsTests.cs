/*
 * Runs the living-part basket checks on flats.json, mostly one passing case and one failing
 * variant each, and reads the shared BasketModelCollector to see how baskets are tied to flats,
 * rooms and windows. Each failing variant is built with Host.Variant from a lambda that edits one
 * element of the model's JSON, so it is compared against the passing run. The expected log text
 * and the ids of the failing elements are matched exactly, including line breaks.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TELTAFEN.DTO;
using TELTAFEN.Model;
using TELTAFEN.Commands.ConditionerBaskets.Dimensions;
using TELTAFEN.Commands.ConditionerBaskets.Existing;
using TELTAFEN.Commands.ConditionerBaskets.Locations;
using TELTAFEN.Helpers.Collector;
using Xunit;
using static TELTAFEN.Tests.ChecksTests;
using static TELTAFEN.Tests.Host;

namespace TELTAFEN.Tests
{
    /// <summary>
    /// The basket checks of the living part, on flats.json: flat 1.01.1 (first floor) has a basket on its
    /// terrace, 1.02.1 (two bedrooms, a typical floor) one under each of its two windows outside, and
    /// 1.03.1 (last floor) one on its balcony. All of it passes; each failing case changes one thing.
    /// </summary>
    public class LivingBasketsTests
    {
        /// <summary>
        /// Name of the model file that every test here loads, either directly or through
        /// Host.Linking.
        /// </summary>
        const string Flats = "flats.json";

        [Fact]
        public void TheCollector_TypesTheFloorsByFlatNumber_AndFindsEachBasketsPlaceAndWindow_ThroughALink()
        {
            Run(new CmdExistingConditionerBaskets(), Linking(Flats));
            // A flat prints as type, number, section and floor kind, e.g. "2С_1.02.1_Секция
            // 1_Typical" for the two-bedroom flat on a typical floor.
            Assert.Equal(new[] { "1С_1.01.1_Секция 1_First", "2С_1.02.1_Секция 1_Typical", "1С_1.03.1_Секция 1_Last" },
                BasketModelCollector.Flats.Select(f => f.ToString()));
            // Outside baskets have no room, so Description prints an empty field there: "131
            // Outside  111 1200 True" has two spaces between the location and the window 111.
            string[] baskets = { "130 Inside 201 101 1200 True", "131 Outside  111 1200 True", "132 Outside  112 1200 True", "133 Inside 221 121 1200 True" };
            Assert.Equal(baskets, BasketModelCollector.Collection.Select(Description));

            // The same when the flats' model itself links another with windows, far away.
            Run(new CmdExistingConditionerBaskets(), Host.Variant(Flats, m => ((JArray)m["elements"]).Add(JObject.Parse("{ 'id': 50, 'class': 'RevitLinkInstance', 'path': 'sections.json', 'origin': [ 0, 50000, 0 ] }"))));
            // The same array is expected as before, so the second linked model at a 50000 offset
            // adds no basket and no window to what the first run found.
            Assert.Equal(baskets, BasketModelCollector.Collection.Select(Description));
        }

        /// <summary>
        /// Gives one line per basket: element id, location type, room id (empty when Room is null),
        /// comma-joined window ids, window width and the standard flag.
        /// </summary>
        private static string Description(BasketModel b) =>
            $"{b.Instance.Id.IntegerValue} {b.LocationType} {b.Room?.Id.IntegerValue} {string.Join(",", b.Windows.Select(w => w.Id.IntegerValue))} {b.WindowWidth} {b.IsStandart}";

        [Fact]
        public void TheSizeAndFlatKeys_AreEqualByValue_InSetsAndAgainstNull()
        {
            var basket = new BasketDTO(1000, 500, 600);
            // Comparing a DTO with null must give false and must not throw.
            Assert.False(basket == null);
            // Two standard DTOs with the same 1200 but a null and a non-null basket are unequal,
            // so the nested basket counts in equality.
            Assert.False(new BasketSystemStandartDTO(1200, null) == new BasketSystemStandartDTO(1200, basket));
            // Equal sizes collapse into one set entry, so the hash code follows the three values
            // and not the reference.
            Assert.Single(new HashSet<BasketDTO> { basket, new BasketDTO(1000, 500, 600) });
            // A flat key with the same number "1.01.1" but another type is still one entry, so
            // only the number decides equality and the hash.
            Assert.Single(new HashSet<FlatBasketModel> { new FlatBasketModel("1С", "1.01.1"), new FlatBasketModel("2С", "1.01.1") });
        }

        [Fact]
        public void ExistingConditionerBaskets_PassWithOneOrTwoByFlatType_AndReportTheFlatsWithoutAndTheWrongCount()
        {
            // All three flats pass, which matches the three flats in flats.json with no failures.
            Verdict(Run(new CmdExistingConditionerBaskets(), Flats), true, 3, 0, "");

            // Removing baskets 132 and 133 leaves 1.02.1 with only basket 131, while its 2С type
            // needs two, and leaves 1.03.1 with none.
            var c = Run(new CmdExistingConditionerBaskets(), Host.Variant(Flats, Host.Without(132, 133)));
            Verdict(c, false, 3, 2, "В квартире 1.03.1 отсутствуют кондиционеры\n" +
                "Количество кондиционеров в квартире 1.02.1 не соответсвует необходимому. Тип помещения: 2С, количество кондиционеров: 1\n");
            // Only basket 131 is recorded: the flat with no basket left has no element whose id
            // can be reported.
            Assert.Equal(new[] { 131 }, FailureIds(c));

            // The retail baskets of hvac.json's link belong to no flat.
            c = Run(new CmdExistingConditionerBaskets());
            // On the default model only flat 1.01.1 is checked; the failures reported against it
            // are the missing basket and the retail baskets 120 and 121, which lie in rooms that
            // belong to no flat.
            Verdict(c, false, 1, 2, "В квартире 1.01.1 отсутствуют кондиционеры\n" +
                "В проекте присутствуют помещения, в которых не заполнены параметры принадлежности к квартире\n");
            Assert.Equal(new[] { 120, 121 }, FailureIds(c));
        }

        [Fact]
        public void LocationConditionerBaskets_PassOnTheTerraceUnderTheWindowsAndOnTheBalcony_AndReportAFirstFloorBalcony()
        {
            Verdict(Run(new CmdLocationConditionerBaskets(), Flats), true, 4, 0, "");

            // Renaming room 201, the terrace of first-floor flat 1.01.1, to a balcony makes basket
            // 130 stand on a first-floor balcony, which is not allowed.
            var c = Run(new CmdLocationConditionerBaskets(), Host.Variant(Flats, m => Element(m, 201)["name"] = "Балкон"));
            Verdict(c, false, 4, 1, "В помещении 1.01.1 расположение корзины не соответсвует регламенту\n");
            Assert.Equal(new[] { 130 }, FailureIds(c));
        }

        [Fact]
        public void BasketProjectionOnWindow_PassesBelowTheSills_AndReportsABasketRaisedInFrontOfAWindow()
        {
            Verdict(Run(new CmdBasketProjectionOnWindow(), Flats), true, 4, 0, "");

            // The third coordinate is the height: lifting basket 131 to 4200 brings it up in front
            // of its window 111.
            var c = Run(new CmdBasketProjectionOnWindow(), Host.Variant(Flats, m => Element(m, 131)["point"][2] = 4200));
            Verdict(c, false, 4, 1, "В помещении 1.02.1 корзина находится в проекции окна\n");
            Assert.Equal(new[] { 131 }, FailureIds(c));
        }

        [Fact]
        public void BasketProjectionOnWindow_ReportsABasketInFrontOfTheBalconysGlazedDoor_InTheRoomsOwnModel()
        {
            // At x 1500 the basket is left of the door span 2200–3000, so it passes.
            Verdict(Run(new CmdBasketProjectionOnWindow(), BalconyDoor(1500)), true, 4, 0, "");

            // At x 2500 the basket lies inside the door span, so basket 133 is reported for flat
            // 1.03.1.
            var c = Run(new CmdBasketProjectionOnWindow(), BalconyDoor(2500));
            Verdict(c, false, 4, 1, "В помещении 1.03.1 корзина находится в проекции окна\n");
            Assert.Equal(new[] { 133 }, FailureIds(c));
        }

        /// <summary>Flats.json with a curtain-wall door from x 2200 to 3000 in the balcony's wall, its basket at the given x.</summary>
        private static string BalconyDoor(int basketX) => Host.Variant(Flats, m =>
        {
            ((JArray)m["elements"]).Add(JObject.Parse("{ 'id': 125, 'class': 'Wall', 'category': 'OST_Walls', 'family': 'Витраж', 'type': 'Балконная дверь', " +
                "'kind': 'Curtain', 'level': 3, 'curve': [ [ 2200, 0, 6000 ], [ 3000, 0, 6000 ] ], 'width': 100, 'height': 2400 }"));
            ((JArray)Element(m, 221)["boundary"][0]).Insert(1, JObject.Parse("{ 'p': [ 2200, -150 ], 'element': 120 }"));
            // Room 221's first boundary segment is moved onto curtain wall 125; the segment
            // inserted after it, starting at x 2200, keeps element 120.
            Element(m, 221)["boundary"][0][0]["element"] = 125;
            // Only x changes, so the basket keeps its height and its depth from the wall.
            Element(m, 133)["point"][0] = basketX;
        });

        [Fact]
        public void DimensionsOfBasketsIsStandart_PassesByTheMatrix_AndReportsABasketAsWideAsTheWindow()
        {
            Verdict(Run(new CmdDimensionsOfBasketsIsStandart(), Flats), true, 4, 0, "");

            // A 1200 width equals the window width of basket 132 (1200 in the collector test),
            // which the size matrix rejects.
            var c = Run(new CmdDimensionsOfBasketsIsStandart(), Host.Variant(Flats, m => Element(m, 132)["params"]["BRU_Габарит элемента"] = "1200x500x600"));
            Verdict(c, false, 4, 1, "В помещении 1.02.1 корзина имеет нестандартный размер\n");
            Assert.Equal(new[] { 132 }, FailureIds(c));
        }

        [Fact]
        public void BasketUnderWindow_PassesWithinTheWindowsWidth_AndReportsABasketPastItsEdge_ThroughAnOffsetLink()
        {
            // Only the two outside baskets, 131 and 132, stand under windows, so two items are
            // checked; the two runs after this one repeat it through a link and through a turned
            // link.
            Verdict(Run(new CmdBasketUnderWindow(), Flats), true, 2, 0, "");
            Verdict(Run(new CmdBasketUnderWindow(), Linking(Flats)), true, 2, 0, "");
            Verdict(Run(new CmdBasketUnderWindow(), Linking(Flats, Turned)), true, 2, 0, "");

            // Moving basket 132 to x 5000 in the linked model puts it past the edge of its window;
            // the link's offset has to be applied for this to be found.
            var c = Run(new CmdBasketUnderWindow(), Linking(Host.Variant(Flats, m => Element(m, 132)["point"][0] = 5000)));
            Verdict(c, false, 2, 1, "В помещении 1.02.1 расположение корзины не соответсвует регламенту\n");
            Assert.Equal(new[] { 132 }, FailureIds(c));
        }
    }
}
