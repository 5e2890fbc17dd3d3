using TELTAFEN.Commands.Radiators.Dimensions;
using TELTAFEN.Commands.Radiators.Existing;
using TELTAFEN.Commands.Radiators.Locations;
using System.Linq;
using Xunit;
using static TELTAFEN.Tests.ChecksTests;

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
        }

        [Fact]
        public void DimensionsRadiatorByLengthWidthWindow_PassesAt83PercentAndReportsTheWindowWithoutWidth()
        {
            var c = Run(new CmdDimensionsRadiatorByLengthWidthWindow());
            Assert.Equal((2, 1), (c.AllCheckableCount, c.NotValidCheckableCount));
            Assert.Equal("В комнате 201 длина радиатора равняется NaN% от длины окна", c.GetLogProject().Trim());
        }

        [Fact]
        public void RadsElevation_ReportsTheRadiatorOffTheFirstFloorHeight()
        {
            var c = Run(new CmdRadsElevation());
            Assert.False(c.IsValid);
            Assert.Equal((2, 1), (c.AllCheckableCount, c.NotValidCheckableCount));
            Assert.Equal("В части помещения  id:201 высота от плиты до низа радиатора id:301 150мм. Стандартное значение 390мм", c.GetLogProject().Trim());
        }

        [Fact]
        public void RadsAxes_PassOnTheWindowAxis_AndReportARadiatorMovedOffIt()
        {
            var c = Run(new CmdRadsAxes());
            Verdict(c, true, 2, 0, "");

            string moved = Host.Variant("hvac.json", m => m["elements"].First(e => (int)e["id"] == 300)["point"][0] = 11800);
            c = Run(new CmdRadsAxes(), moved);
            Assert.False(c.IsValid);
            Assert.Equal(new[] { 300 }, FailureIds(c));
        }
    }
}
