/*
 * Builds each validation component from elements that StartCollector gathers out of the host and
 * linked model, calls Check, then compares Result, Log, Count and the FuckUps map, which ties a
 * message or parameter key to element ids. Later tests run ValidationModel.RunAll twice and export
 * through ExcelHelperEPP. Rows reads the "Валидация" sheet back so the tests can check the title,
 * the component names and individual cells. The last test closes every dialog on Application.Idle
 * and captures console output, so that SaveResults is cancelled.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using OfficeOpenXml;
using TELTAFEN.Helpers.Collector;
using TELTAFEN.Helpers.Excel;
using TELTAFEN.Validation;
using TELTAFEN.Windows.ValidationWindow.Model;
using Xunit;
using Forms = System.Windows.Forms;

namespace TELTAFEN.Tests
{
    /// <summary>The seven components as Validator builds them, on the host model and its linked model.</summary>
    public class ValidationTests
    {
        /// <summary>
        /// Host.Collect fills StartCollector's shared Documents and Transforms; xUnit makes a new
        /// instance per test, so each test reloads the models before using that static state.
        /// </summary>
        private readonly Document _doc = Host.Collect("hvac.json");

        /// <summary>
        /// Upcasts typed collector results to the List&lt;Element&gt; that every component
        /// constructor takes.
        /// </summary>
        private static List<Element> Elements<T>(IEnumerable<T> items) where T : Element => items.Select(r => (Element)r).ToList();
        private static List<Element> Radiators() => Elements(StartCollector.CollectRadiators(StartCollector.Documents));

        /// <summary>
        /// Result, Log and FuckUps are only read after Check has run.
        /// </summary>
        private static ValidationComponent Checked(ValidationComponent component)
        {
            component.Check();
            return component;
        }

        [Fact]
        public void Radiators_ReportsASizeThatIsNotThreeNumbers()
        {
            var component = Checked(new ValidationComponentRadiators(Radiators()));

            Assert.False(component.Result);
            Assert.Equal("Неправильно заполнен параметр размера радиатора", component.Log);
            // Of the six radiators, only 301 has a size value that fails the three-number rule.
            Assert.Equal(new[] { 301 }, component.FuckUps["Значение параметра"]);
        }

        [Fact]
        public void ThermalHead_ReportsTheRadiatorWithoutANestedHead()
        {
            var component = Checked(new ValidationComponentThermalHead(Radiators()));

            Assert.False(component.Result);
            // Count is 2 although four ids are listed, so Count is not the number of reported
            // elements.
            Assert.Equal(2, component.Count);
            Assert.Equal(new[] { 301, 320, 322, 323 }, component.FuckUps["Отсутсвуют термоголовки у радиаторов"].OrderBy(i => i));
        }

        [Fact]
        public void Window_ReportsMissingHeightAndWidth()
        {
            var component = Checked(new ValidationComponentWindow(Elements(StartCollector.CollectWindows(StartCollector.Documents))));

            Assert.False(component.Result);
            Assert.Equal("Не заполнен параметр высоты окна\nНе заполнен параметр ширины окна", component.Log);
            // The key joins every accepted parameter name with semicolons; window 102 has none of
            // them filled.
            Assert.Equal(new[] { 102 }, component.FuckUps["Высота;Примерная высота;Высота проема;BRU_ОкноВысота"]);
            Assert.Equal(new[] { 102 }, component.FuckUps["Ширина;Примерная ширина;Ширина проема;BRU_ОкноШирина"]);
        }

        [Fact]
        public void ExternalWalls_PassWithTheLinkedWallAndFailInAModelWithout()
        {
            // The only masonry wall, 100, lives in the linked model, so searching the host alone
            // finds none and fails.
            Assert.True(Checked(new ValidationComponentExternalWalls(Elements(StartCollector.CollectExternalWalls(StartCollector.Documents)))).Result);

            var without = Checked(new ValidationComponentExternalWalls(Elements(StartCollector.CollectExternalWalls(new[] { _doc }))));
            Assert.False(without.Result);
            Assert.Equal("Не найдены стены с группой модели \"Внешняя стена. Кладка\"", without.Log);
        }

        [Fact]
        public void LivingRooms_ReportTheEmptyParameter()
        {
            var component = Checked(new ValidationComponentLivingRooms(Elements(StartCollector.CollectLivingRooms(StartCollector.Documents))));

            Assert.False(component.Result);
            Assert.Equal("Проверьте заполнение параметра \"ADSK_Номер помещения квартиры\"", component.Log);
            Assert.Equal(new[] { "ADSK_Номер помещения квартиры" }, component.FuckUps.Keys);
            Assert.Equal(new[] { 201 }, component.FuckUps["ADSK_Номер помещения квартиры"]);
        }

        [Fact]
        public void RetailRooms_ReportTheEmptyParameter()
        {
            var component = Checked(new ValidationComponentRetailRooms(Elements(StartCollector.CollectRetailRooms(StartCollector.Documents))));

            Assert.False(component.Result);
            Assert.Equal(new[] { 220 }, component.FuckUps["ADSK_Тип квартиры"]);
        }

        [Fact]
        public void PPRooms_ReportTheEmptyParameter_AndNoRoomsFail()
        {
            var component = Checked(new ValidationComponentPPRooms(Elements(StartCollector.CollectPPRooms(StartCollector.Documents))));

            Assert.False(component.Result);
            Assert.Equal("Проверьте заполнение параметра \"ADSK_Этаж\"", component.Log);
            Assert.Equal(new[] { 210 }, component.FuckUps["ADSK_Этаж"]);

            // An empty room list is a failure with its own message, not a vacuous pass.
            var none = Checked(new ValidationComponentPPRooms(new List<Element>()));
            Assert.False(none.Result);
            Assert.Equal("Отсутствуют МОПы в проекте", none.Log);
        }

        [Fact]
        public void RunAll_ChecksAgainWithTheSameResult_AndTheWorkbookHoldsEveryComponent()
        {
            var components = new List<ValidationComponent>
            {
                new ValidationComponentRadiators(Radiators()),
                new ValidationComponentWindow(Elements(StartCollector.CollectWindows(StartCollector.Documents))),
                new ValidationComponentExternalWalls(Elements(StartCollector.CollectExternalWalls(StartCollector.Documents)))
            };
            var model = new ValidationModel(components, _doc);
            model.RunAll();
            // A second RunAll must leave Log holding the single message, not a repeated one.
            model.RunAll();
            Assert.Equal("Неправильно заполнен параметр размера радиатора", components[0].Log);

            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx"));
            Assert.True(ExcelHelperEPP.ExportValidationResult(components, _doc, file));
            var rows = Rows(file);
            Assert.Equal("ПРОДУКТОВАЯ ВАЛИДАЦИЯ", rows[0][0]);
            Assert.Equal(new[] { "Радиаторы", "Окно", "Внешние стены" }, ComponentNames(rows));
            // Columns read as: 2 status, 3 log, 4 count, 5 key, 6 element id.
            Assert.Contains(rows, r => r[2] == "Не соответствует" && r[5] == "Значение параметра" && r[6] == "301");
            Assert.Contains(rows, r => r[5] == "Ширина;Примерная ширина;Ширина проема;BRU_ОкноШирина" && r[6] == "102");
            Assert.Contains(rows, r => r[1].StartsWith("Подсчёт количества элементов внешних стен") && r[2] == "Соответствует" && r[4] == "1");
            file.Delete();
        }

        [Fact]
        public void SaveAgain_OverTheSameWorkbook_WritesTheNewResults()
        {
            var file = new FileInfo(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx"));
            // The first export writes radiators; the second writes walls with a null document to
            // the same path, and only walls must remain.
            Assert.True(ExcelHelperEPP.ExportValidationResult(new[] { Checked(new ValidationComponentRadiators(Radiators())) }, _doc, file));

            var walls = Checked(new ValidationComponentExternalWalls(Elements(StartCollector.CollectExternalWalls(new[] { _doc }))));
            // As a window opened without a document saves it.
            Assert.True(ExcelHelperEPP.ExportValidationResult(new[] { walls }, null, file));

            var rows = Rows(file);
            Assert.Equal(new[] { "Внешние стены" }, ComponentNames(rows));
            Assert.Contains(rows, r => r[2] == "Не соответствует" && r[3] == "Не найдены стены с группой модели \"Внешняя стена. Кладка\"");
            file.Delete();
        }

        [Fact]
        public void SaveResults_CancelledInTheDialog_ExportsNothing_WithOrWithoutADocument()
        {
            var model = new ValidationModel(new[] { Checked(new ValidationComponentRadiators(Radiators())) }, _doc);
            var output = new StringWriter();
            var console = System.Console.Out;
            // Idle fires while the save dialog pumps messages, so CloseDialogs cancels it; stdout
            // is redirected to catch any save confirmation.
            Forms.Application.Idle += CloseDialogs;
            System.Console.SetOut(output);
            // The second model is built without a document, covering the path where a window opens
            // with no model.
            try { model.SaveResults(); new ValidationModel(model.Components).SaveResults(); }
            finally { System.Console.SetOut(console); Forms.Application.Idle -= CloseDialogs; }

            Assert.DoesNotContain("Отчет сохранен", output.ToString());
            // A report file name is built from the document title and checked relative to the
            // current directory.
            Assert.False(File.Exists(_doc.Title + "_Валидация.xlsx"));
        }

        private static void CloseDialogs(object sender, System.EventArgs e)
        {
            // OpenForms is copied first because closing a form removes it from that collection
            // during enumeration.
            foreach (var form in Forms.Application.OpenForms.Cast<Forms.Form>().ToList())
                form.Close();
        }

        private static List<string[]> Rows(FileInfo file)
        {
            using (var package = new ExcelPackage(file))
            {
                ExcelWorksheet sheet = package.Workbook.Worksheets["Валидация"];
                // Dimension.End.Row is the last used row; rows and columns are 1-based, and Text
                // gives each cell's displayed string, seven columns wide.
                return Enumerable.Range(1, sheet.Dimension.End.Row)
                    .Select(r => Enumerable.Range(1, 7).Select(c => sheet.Cells[r, c].Text).ToArray()).ToList();
            }
        }

        /// <summary>
        /// Component rows are those whose first cell starts with a digit; the component name sits
        /// in the second column.
        /// </summary>
        private static IEnumerable<string> ComponentNames(List<string[]> rows) => rows.Where(r => r[0] != "" && char.IsDigit(r[0][0])).Select(r => r[1]);
    }
}
