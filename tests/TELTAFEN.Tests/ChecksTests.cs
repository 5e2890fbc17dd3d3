/*
 * Runs each radiator check the way the main model runs it, on the shared JSON models and on
 * variants of them, and compares the check's verdict with the expected one. Run has Host open and
 * collect a model, builds the four collections for the whole document, and executes the command in
 * silent mode. Verdict and FailureIds then read the state that Execute left on the command.
 * Variants change single elements, such as removing radiators, raising a staircase's floor,
 * rewriting a mark, adding a window or turning the project, to show when a check fails and which
 * elements it still blames.
 */
using System.Linq;
using Autodesk.Revit.DB;
using TELTAFEN.Commands.RadiatorsInPP.Dimensions;
using TELTAFEN.Commands.RadiatorsInPP.Existing;
using TELTAFEN.Commands.RadiatorsInPP.Locations;
using TELTAFEN.Commands.RadiatorsInRetail.Dimensions;
using TELTAFEN.Commands.RadiatorsInRetail.Existing;
using TELTAFEN.Commands.RadiatorsInRetail.ThermalHead;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TELTAFEN.Tests
{
    /// <summary>
    /// Each check run as TELTAFENMainModel runs it, silently, after the collections are built as
    /// Runner builds them, on the shared models (their passing and failing cases).
    /// </summary>
    public class ChecksTests
    {
        /// <summary>
        /// Passes false to CollectModels, which is the "whole document" choice. A variant name from
        /// Host opens like hvac.json because it is written into the same folder. Execute must
        /// return Succeeded even when the check finds faults, since the outcome is read from
        /// IsValid and the counts, not from Result.
        /// </summary>
        internal static T Run<T>(T command, string model = "hvac.json") where T : TELTAFENCommand
        {
            Document doc = Host.Collect(model);
            Host.CollectModels(doc, false);
            command.SilentMode = true;
            string message = "";
            Assert.Equal(Autodesk.Revit.UI.Result.Succeeded, command.Execute(Host.CommandData(doc), ref message, new ElementSet()));
            return command;
        }

        /// <summary>
        /// FailureIds is a non-public instance property read by reflection as a
        /// List&lt;ElementId&gt;. If it is renamed or its type changes, GetProperty returns null or
        /// the cast fails, and the test throws instead of asserting.
        /// </summary>
        internal static int[] FailureIds(TELTAFENCommand command) =>
            ((System.Collections.Generic.List<ElementId>)typeof(TELTAFENCommand).GetProperty("FailureIds", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .GetValue(command)).Select(i => i.IntegerValue).ToArray();

        /// <summary>
        /// The report is compared exactly, including its trailing newline, so a passing check must
        /// log an empty string.
        /// </summary>
        internal static void Verdict(TELTAFENCommand c, bool valid, int all, int notValid, string report)
        {
            Assert.Equal(valid, c.IsValid);
            Assert.Equal(all, c.AllCheckableCount);
            Assert.Equal(notValid, c.NotValidCheckableCount);
            Assert.Equal(report, c.GetLogReport());
        }

        // Common areas (МОП)

        [Fact]
        public void ExistRadiatorInStaircase_PassesWithARadiatorOnTheFirstFloor_AndFailsWithout()
        {
            Verdict(Run(new CmdExistRadiatorInStaircase()), true, 1, 0, "");
            // Without elements 320 and 323 the single checkable staircase becomes not valid,
            // giving 1 of 1.
            Verdict(Run(new CmdExistRadiatorInStaircase(), Host.Variant("hvac.json", Host.Without(320, 323))), false, 1, 1, "В ЛК отсутствуют радиаторы\n");
            // A staircase above the fourth floor doesn't count.
            Verdict(Run(new CmdExistRadiatorInStaircase(), Host.Linking(Host.Variant("arch.json", m => Host.Element(m, 210)["params"]["BRU_Этаж_Число"] = 5))), false, 1, 1,
                "В секции 1 с 1 по 4 этажи включительно отсутсвует радиатор на ЛК\n");
        }

        [Fact]
        public void RadiatorsInPPDimensions_ReportsTheSizeOutOfTheStaircaseStandard()
        {
            var c = Run(new CmdRadiatorsInPPDimensions());
            Verdict(c, false, 2, 1, "В части помещения ЛК1 радиатор имеет нестандартную маркировку\n");
            // Only 323 is reported, so 320, the other of the two checkable radiators, meets the
            // staircase standard.
            Assert.Equal(new[] { 323 }, FailureIds(c));

            // A mark holding the size among other text is read by the size alone.
            c = Run(new CmdRadiatorsInPPDimensions(), Host.Variant("hvac.json", m => Host.Element(m, 320)["params"]["BRU_Марка"] = "C22-500-1000"));
            // The verdict and the failing ids match the unchanged model, so the new text around
            // 320's size changes nothing.
            Verdict(c, false, 2, 1, "В части помещения ЛК1 радиатор имеет нестандартную маркировку\n");
            Assert.Equal(new[] { 323 }, FailureIds(c));
        }

        [Fact]
        public void RadsCommonElevation_ReportsTheRadiatorOffTheFirstFloorStaircaseHeight()
        {
            var c = Run(new CmdRadsCommonElevation());
            Verdict(c, false, 2, 1, "В части помещения ЛК1 высота от плиты до низа радиатора 150мм. Стандартное значение 270мм\n");
            Assert.Equal(new[] { 323 }, FailureIds(c));

            // With a window, both radiators make one system, 323 being its second.
            string window = Host.Variant("arch.json", m => ((JArray)m["elements"]).Add(JObject.Parse("{ 'id': 105, 'class': 'FamilyInstance', 'category': 'OST_Windows', " +
                "'family': 'Оконный блок', 'type': '1200x1500', 'level': 1, 'point': [ 8000, 0, 1000 ], 'facing': [ 0, -1, 0 ], 'box': { 'min': [ -600, -100, 0 ], 'max': [ 600, 100, 1500 ] } }")));
            c = Run(new CmdRadsCommonElevation(), Host.Linking(window));
            // The count of checkable radiators drops from 2 to 1 once the window joins them into
            // one system, but 323 still fails alone.
            Verdict(c, false, 1, 1, "В части помещения ЛК1 высота от плиты до низа радиатора 150мм. Стандартное значение 270мм\n");
            Assert.Equal(new[] { 323 }, FailureIds(c));
            // The same with the whole project turned: the window's room is found in the turned link.
            Verdict(Run(new CmdRadsCommonElevation(), Host.Linking(window, Host.Turned)), false, 1, 1, "В части помещения ЛК1 высота от плиты до низа радиатора 150мм. Стандартное значение 270мм\n");
        }

        // Retail

        [Fact]
        public void ExistRadiatorsInRetail_ReportsTheRoomWithout()
        {
            var c = Run(new CmdExistRadiatorsInRetail());
            Verdict(c, false, 2, 1, "В помещении К.01.2 отсутствуют радиаторы\n");
            // The failure here is reported on element 221 rather than on a radiator id from the
            // 320s.
            Assert.Equal(new[] { 221 }, FailureIds(c));
        }

        [Fact]
        public void RadiatorsInRetailDimensions_ReportsTheSizeOutOfTheRetailStandard()
        {
            var c = Run(new CmdRadiatorsInRetailDimensions());
            Verdict(c, false, 2, 1, "В части помещения Р1.1 радиатор имеет нестандартный размер\n");
            Assert.Equal(new[] { 322 }, FailureIds(c));
        }

        [Fact]
        public void RadiatorsInRetailThermalHead_ReportsTheRadiatorWithoutAHead()
        {
            var c = Run(new CmdRadiatorsInRetailThermalHead());
            Verdict(c, false, 2, 1, "В части помещения Р1.1 нарушена комплектность радиатора (отсутсвует терморегулирующая головка)\n");
            Assert.Equal(new[] { 322 }, FailureIds(c));
        }
    }
}
