/*
 * Runs the whole set of checks the way the main button does, then tests the order of the commands,
 * the current-view filter of the collectors, the Excel report and the JSON dumps. The collectors
 * are static, so Host.CollectModels must run on the document before any command or saver reads
 * them. Files are written under the temp folder and deleted at the end of each test.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using OfficeOpenXml;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Helpers.Excel;
using TELTAFEN.Helpers.Savers;
using Xunit;

namespace TELTAFEN.Tests
{
    /// <summary>The "Запуск проверок" button's work, as Runner and TELTAFENMainModel do it.</summary>
    public class RunnerTests
    {
        /// <summary>
        /// Runs every command from Host.Commands on the document, each in silent mode, and returns
        /// them with their results for the exporter.
        /// </summary>
        private static List<TELTAFENCommand> RunAll(Document doc)
        {
            List<TELTAFENCommand> commands = Host.Commands();
            string message = "";
            foreach (TELTAFENCommand command in commands)
            {
                command.SilentMode = true;
                // One message string is passed by ref to every command in turn, and an empty
                // ElementSet stands for the selection.
                command.Execute(Host.CommandData(doc), ref message, new ElementSet());
            }
            return commands;
        }

        [Fact]
        public void TheChecksAre25_SortedByTheNumberInTheirName()
        {
            List<TELTAFENCommand> commands = Host.Commands();

            Assert.Equal(25, commands.Count);
            // Each name must begin with a number followed by a dot; int.Parse throws on any name
            // that does not.
            List<int> numbers = commands.Select(c => int.Parse(c.Name.Split('.')[0])).ToList();
            Assert.Equal(numbers.OrderBy(n => n), numbers);
            // The tabs are distinct and sorted, so this checks that there are exactly three of
            // them and that no third tab exists.
            Assert.Equal(new[] { "1. Радиаторы отопления", "2. Кондиционеры", "4. Прочее" }, commands.Select(c => c.TabItemName).Distinct().OrderBy(t => t));
        }

        [Fact]
        public void TheCurrentViewChoice_KeepsWhatTheViewOfTheSameNameShows()
        {
            Document doc = Host.Collect("hvac.json");

            Host.CollectModels(doc, false);
            Assert.Equal(new[] { 101, 102 }, RoomModelCollector.Collection.SelectMany(r => r.WindowSystems).SelectMany(s => s.Windows).Select(w => w.Id.IntegerValue).OrderBy(i => i));
            Assert.Equal(new[] { 300, 301 }, RoomModelCollector.Collection.SelectMany(r => r.WindowSystems).SelectMany(s => s.Radiators).Select(w => w.Id.IntegerValue).OrderBy(i => i));

            // With the current-view option on, only window 101 and radiator 300 are left, what the
            // view of the same name shows; with it off, both pairs are found.
            Host.CollectModels(doc, true);
            Assert.Equal(new[] { 101 }, RoomModelCollector.Collection.SelectMany(r => r.WindowSystems).SelectMany(s => s.Windows).Select(w => w.Id.IntegerValue));
            Assert.Equal(new[] { 300 }, RoomModelCollector.Collection.SelectMany(r => r.WindowSystems).SelectMany(s => s.Radiators).Select(w => w.Id.IntegerValue));
        }

        [Fact]
        public void TheReport_HasASheetPerTabAndARowPerCheckLog()
        {
            Document doc = Host.Collect("hvac.json");
            // The collectors must be filled before RunAll, since the commands read them.
            Host.CollectModels(doc, false);
            List<TELTAFENCommand> commands = RunAll(doc);

            // A random name in the temp folder keeps separate runs from overwriting each other's
            // file.
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx"));
            Assert.True(ExcelHelperEPP.ExportCommandsResult(commands, doc, file));
            using (var package = new ExcelPackage(file))
            {
                Assert.Equal(new[] { "1. Радиаторы отопления", "2. Кондиционеры", "4. Прочее" }, package.Workbook.Worksheets.Select(w => w.Name));
                ExcelWorksheet sheet = package.Workbook.Worksheets["1. Радиаторы отопления"];
                // Reads the text of the first six columns, from row 1 to the last used row of the
                // radiator sheet.
                var rows = Enumerable.Range(1, sheet.Dimension.End.Row).Select(r => Enumerable.Range(1, 6).Select(c => sheet.Cells[r, c].Text).ToArray()).ToList();
                Assert.Equal("ПРОДУКТОВЫЕ ПРОВЕРКИ", rows[0][0]);
                string[] retail = rows.Single(r => r[1] == "Наличие радиатора отопления в ритейле.");
                // Columns 0, 2, 4 and 5 hold the number, the verdict, the log text with its
                // trailing newline, and a count pair.
                Assert.Equal(new[] { "1", "Не соответствует", "В помещении К.01.2 отсутствуют радиаторы\n", "1 / 2" }, new[] { retail[0], retail[2], retail[4], retail[5] });
                string[] staircase = rows.Single(r => r[1] == "Наличие радиатора отопления в ЛК");
                Assert.Equal(new[] { "1", "Соответствует", "1 / 1" }, new[] { staircase[0], staircase[2], staircase[5] });
                // Of the 25 checks, 15 rows in this sheet carry one of the two verdicts.
                Assert.Equal(15, rows.Count(r => r[2] == "Соответствует" || r[2] == "Не соответствует"));
            }
            file.Delete();
        }

        [Fact]
        public void TheJsonFiles_HoldTheModelsIds()
        {
            Document doc = Host.Collect("hvac.json");
            Host.CollectModels(doc, false);
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            // The saver names its files after this workbook name, so it sets the suffix tested
            // below.
            var file = new FileInfo(Path.Combine(Directory.CreateDirectory(dir).FullName, "Дом_ОВ_ПродуктовыеПроверки.xlsx"));

            JSONSaver.SaveJSON(RoomModelCollector.Collection, file, "Жилые радиаторы");
            JSONSaver.SaveJSON(PPAndRetailRoomModelCollector.CollectionPP, file, "МОП радиаторы");
            JSONSaver.SaveJSON(PPAndRetailRoomModelCollector.CollectionRetail, file, "Коммерция радиаторы");
            JSONSaver.SaveJSON(BasketModelCollector.Collection, file, "Жилые корзины");
            JSONSaver.SaveJSON(RetailBasketModelCollector.Collection, file, "Коммерция корзины");

            // Each saved file is named "<collection name>_Дом_ОВ_ПродуктовыеПроверки.json", made
            // from the workbook name with a .json extension.
            Assert.Equal(new[] { "Жилые корзины", "Жилые радиаторы", "Коммерция корзины", "Коммерция радиаторы", "МОП радиаторы" },
                Directory.GetFiles(dir).Select(Path.GetFileName).Select(n => n.Replace("_Дом_ОВ_ПродуктовыеПроверки.json", "")).OrderBy(n => n));
            JArray rooms = JArray.Parse(File.ReadAllText(Path.Combine(dir, "Жилые радиаторы_Дом_ОВ_ПродуктовыеПроверки.json")));
            // Windows are written as plain integer ids, not as objects, so they can be read back
            // with an int cast.
            Assert.Equal(new[] { 101, 102 }, rooms.SelectMany(r => r["WindowSystems"]).SelectMany(s => s["Windows"]).Select(w => (int)w).OrderBy(i => i));
            Assert.Equal(new[] { 200, 201 }, rooms.Select(r => (int)r["Room"]).OrderBy(i => i));
            // Removes the folder together with the five JSON files in it.
            Directory.Delete(dir, true);
        }
    }
}
