/*
 * Checks that StartCollector, after Host.Collect loads the HVAC host model with its architectural
 * link, lists the linked document first and the host last. It also checks that the link's
 * transform carries the link's offset while the host's transform is identity, and that each
 * collector returns the expected element ids from both documents together.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using TELTAFEN.Helpers.Collector;
using Xunit;

namespace TELTAFEN.Tests
{
    public class StartCollectorTests
    {
        [Fact]
        public void CollectAll_FindsTheLinkedModelAndItsTransform_ThenTheHostLast()
        {
            Document doc = Host.Collect("hvac.json");

            Assert.Equal(new[] { "Дом_АР", "Дом_ОВ" }, StartCollector.Documents.Select(d => d.Title));
            Transform link = StartCollector.Transforms.Single(t => t.Document.Title == "Дом_АР").Transform;
            // The link is placed at 10000 mm by 5000 mm; converting both to internal units and
            // mapping the origin through the transform must land on that point.
            Assert.True(link.OfPoint(XYZ.Zero).IsAlmostEqualTo(new XYZ(UnitUtils.ConvertToInternalUnits(10000, UnitTypeId.Millimeters), UnitUtils.ConvertToInternalUnits(5000, UnitTypeId.Millimeters), 0)));
            // The last transform belongs to the host, which needs no placement, so it must be
            // identity.
            Assert.True(StartCollector.Transforms.Last().Transform.IsIdentity);

            Assert.Equal(new[] { 100 }, StartCollector.CollectExternalWalls(StartCollector.Documents).Select(w => w.Id.IntegerValue));
            Assert.Equal(new[] { 101, 102 }, StartCollector.CollectWindows(StartCollector.Documents).Select(w => w.Id.IntegerValue));
            Assert.Equal(new[] { 200, 201 }, StartCollector.CollectLivingRooms(StartCollector.Documents).Select(r => r.Id.IntegerValue));
            // Radiators come from both documents in no asserted order, so the ids are sorted
            // before comparing.
            Assert.Equal(new[] { 300, 301, 320, 321, 322, 323 }, StartCollector.CollectRadiators(StartCollector.Documents).Select(r => r.Id.IntegerValue).OrderBy(i => i));

            // A room without the flat type parameter is no living room.
            Document noType = Host.Open(Host.Variant("arch.json", m => ((JObject)Host.Element(m, 201)["params"]).Remove("ADSK_Тип квартиры")));
            Assert.Equal(new[] { 200 }, StartCollector.CollectLivingRooms(noType).Select(r => r.Id.IntegerValue));
        }
    }
}
