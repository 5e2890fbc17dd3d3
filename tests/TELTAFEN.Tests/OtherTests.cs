using System.Linq;
using Newtonsoft.Json.Linq;
using TELTAFEN.Commands.Other.Arch;
using Xunit;
using static TELTAFEN.Tests.ChecksTests;

namespace TELTAFEN.Tests
{
    /// <summary>
    /// The checks of "4. Прочее" on sections.json: two sections on their foundation slabs, side by side,
    /// and an arch (slab 402) through section 1 with a window on each side; their passing cases are read
    /// through hvac.json's link. Section 1 has a window on
    /// each of its three facade sides, section 2 lacks one on its north side.
    /// </summary>
    public class OtherTests
    {
        const string Sections = "sections.json";

        [Fact]
        public void WindowsToArch_PassWithAWindowOnEachSide_AndReportTheSideWithout()
        {
            Verdict(Run(new CmdWindowsToArch(), Host.Linking(Sections)), true, 1, 0, "");
            Verdict(Run(new CmdWindowsToArch(), Host.Variant(Sections, Host.Without(414))), false, 1, 1, "Не найдены окна слева/справа от арки\n");
            Verdict(Run(new CmdWindowsToArch(), Host.Variant(Sections, Host.Without(413, 414))), false, 1, 1, "Не найдены окна в арке\n");
            Verdict(Run(new CmdWindowsToArch()), false, 0, 0, "Не найдены арка\n");
        }

        [Fact]
        public void WindowsToFacadeSides_ReportTheSectionWithoutAWindowOnASide_AndPassWithIt()
        {
            Verdict(Run(new CmdWindowsToFacadeSides(), Sections), false, 6, 1, "На фасадной стороне Секция 2 не найдены окна\n");

            string north = Host.Variant(Sections, m =>
            {
                JObject w = (JObject)Host.Element(m, 412).DeepClone();
                w["id"] = 422; w["point"][0] = 22500;
                ((JArray)m["elements"]).Add(w);
            });
            Verdict(Run(new CmdWindowsToFacadeSides(), Host.Linking(north)), true, 6, 0, "");
        }
    }
}
