/*
 * Runs the retail basket checks on the default models, where rooms К.01.1 and К.01.2 each have an
 * entrance with a basket above it. The first test reads RetailBasketModelCollector directly, and
 * the others compare the verdict, counts, log and failing ids. The variants edit or remove
 * elements of arch.json and link the result.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using TELTAFEN.Commands.ConditionerBasketsInRetail.Dimensions;
using TELTAFEN.Commands.ConditionerBasketsInRetail.Existing;
using TELTAFEN.Commands.ConditionerBasketsInRetail.Locations;
using TELTAFEN.Helpers.Collector;
using Xunit;
using static TELTAFEN.Tests.ChecksTests;

namespace TELTAFEN.Tests
{
    /// <summary>
    /// The retail basket checks: each retail room has an entrance (a curtain wall with a door) with a
    /// basket above it outside; the basket of К.01.1 is standard, that of К.01.2 is not.
    /// </summary>
    public class RetailBasketsTests
    {
        [Fact]
        public void TheCollector_FindsEachBasketsRoomAndEntrance_OutsideTheBuilding()
        {
            // Running a retail command fills RetailBasketModelCollector, which the next lines
            // read.
            Run(new CmdExistingRetailConditionerBaskets());
            // The list is sorted by element id, so the assertions do not depend on the order of
            // the collection.
            var baskets = RetailBasketModelCollector.Collection.OrderBy(b => b.Instance.Id.IntegerValue).ToList();

            Assert.Equal(new[] { 120, 121 }, baskets.Select(b => b.Instance.Id.IntegerValue));
            Assert.Equal(new[] { "К.01.1", "К.01.2" }, baskets.Select(b => b.FlatModel.Number));
            // Each basket is expected to be matched to exactly one curtain wall, its entrance: 110
            // for basket 120 and 112 for basket 121.
            Assert.Equal(new[] { 110, 112 }, baskets.Select(b => b.Curtains.Single().Id.IntegerValue));
            Assert.All(baskets, b => Assert.Equal(Enums.BasketLocationType.Outside, b.LocationType));
            Assert.Equal(new[] { true, false }, baskets.Select(b => b.IsStandart));

            // A flat number without a dot is taken as it is.
            Run(new CmdExistingRetailConditionerBaskets(), Host.Linking(Host.Variant("arch.json", m => Host.Element(m, 221)["params"]["ADSK_Номер квартиры"] = "К2")));
            // The other room keeps its dotted number "К.01.1" in the same run.
            Assert.Equal(new[] { "К.01.1", "К2" }, RetailBasketModelCollector.Collection.OrderBy(b => b.Instance.Id.IntegerValue).Select(b => b.FlatModel.Number));

            // A failed collection keeps no earlier result.
            Host.CollectModels(Host.Collect(Host.Linking(Host.Variant("arch.json", m => ((JObject)Host.Element(m, 221)["params"]).Remove("ADSK_Номер квартиры")))), false);
            // The earlier runs in this test had filled the collection, so null here shows that it
            // is reset rather than left as it was.
            Assert.Null(RetailBasketModelCollector.Collection);
        }

        [Fact]
        public void ExistingRetailConditionerBaskets_PassWithABasketPerEntrance_AndReportTheRoomWithout()
        {
            var c = Run(new CmdExistingRetailConditionerBaskets());
            Verdict(c, true, 2, 0, "");

            // Removing basket 121 leaves room К.01.2 without one, and this must make the check
            // fail.
            c = Run(new CmdExistingRetailConditionerBaskets(), Host.Linking(Host.Variant("arch.json", Host.Without(121))));
            Assert.False(c.IsValid);
            Assert.Equal("В помещении К.01.2 отсутствуют кондиционеры", c.GetLogReport().Trim());
        }

        [Fact]
        public void HeightToRetailBasket_ReportsTheBasketBelow2500()
        {
            var c = Run(new CmdHeightToRetailBasket());
            // Basket 121 hangs at 1942 mm, under the 2500 mm minimum, while basket 120 passes.
            Verdict(c, false, 2, 1, "В ритейле К.01.2.1 высота расположения корзины радиатора равна 1942 мм. Стандартное значение 2500 мм\n");
            Assert.Equal(new[] { 121 }, FailureIds(c));
        }

        [Fact]
        public void DimensionsOfRetailBasketsIsStandart_ReportsTheBasketOtherThan3200x1150x1010()
        {
            // Basket 121 is the one whose size is not 3200x1150x1010.
            var c = Run(new CmdDimensionsOfRetailBasketsIsStandart());
            Verdict(c, false, 2, 1, "В помещении К.01.2 корзина имеет нестандартный размер\n");
            Assert.Equal(new[] { 121 }, FailureIds(c));
        }
    }
}
