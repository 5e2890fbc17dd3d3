/*
 * Writes check results from a Revit document into an Excel workbook through EPPlus, as styled
 * report sheets. ExportCommandsResult builds one sheet per tab name, with a titled block per group
 * and one row per log entry. ExportValidationResult fills a single sheet with one block per
 * component. Both go through ReplaceSheet, so a rerun overwrites the same-named sheet, and through
 * AddDivider, which draws a band and returns the next free row. On success they save the package,
 * show a dialog and return true. If writing an entry throws, they show an error and return false
 * without saving.
 */
using TELTAFEN.Model;
using TELTAFEN.Validation;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TELTAFEN.Helpers.Excel
{
    /// <summary>
    /// Holds no state: each export opens the workbook from fileInfo and keeps its row cursor
    /// topLine in a local that it passes to AddDivider and takes back.
    /// </summary>
    internal static class ExcelHelperEPP
    {
        /// <summary>
        /// Генерация эксель файла для TELTAFEN скрипта
        /// </summary>
        public static bool ExportCommandsResult(IList<TELTAFENCommand> commands, Document doc, FileInfo fileInfo)
        {
            // generate EPP excel with commands
            using (var excelPackage = new ExcelPackage(fileInfo))
            {
                string docTitle;

                if (!(doc.Title.Length < 31)) { docTitle = doc.Title.Substring(0, 31); }
                else { docTitle = doc.Title; }

                // находим все уникальные листы имен табов
                var sheets = commands.Select(c => (c.TabItemName, c.GroupName)).Distinct().OrderBy(n => n.TabItemName).ToList();

                // sheets holds distinct (tab, group) pairs ordered by tab name, so a tab with
                // several groups is visited once per group. Each pass rebuilds the tab's whole
                // sheet from tabCommands, and ReplaceSheet drops the previous copy, so the sheet
                // left at the end still holds every group of that tab.
                foreach (var sheetTitle in sheets)
                {
                    // List commands for the tab
                    var tabCommands = commands.Where(c => c.TabItemName == sheetTitle.TabItemName).ToList();

                    // The new sheet is appended, so sheets for this report follow in tab-name
                    // order after any other sheets already in the file.
                    ExcelWorksheet worksheet = ReplaceSheet(excelPackage, sheetTitle.TabItemName);



                    // Установка заголовка таблицы
                    int topLine = 1;
                    var title = "ПРОДУКТОВЫЕ ПРОВЕРКИ";

                    // Row 1 holds the title across columns 1 to 6, row 2 the column headers, and
                    // group blocks start at row 3.
                    worksheet.Cells[topLine, 1].Value = title;

                    // Настройка шрифта цвета заливки и размера
                    worksheet.Cells[topLine, 1, topLine, 6].Style.Font.Name = "Helvetica Neue";
                    worksheet.Cells[topLine, 1, topLine, 6].Style.Font.Bold = true;
                    worksheet.Cells[topLine, 1, topLine, 6].Style.Font.Size = 16;
                    worksheet.Cells[topLine, 1, topLine, 6].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    worksheet.Cells[topLine, 1, topLine, 6].Style.Fill.BackgroundColor.SetColor(1, 217, 217, 217);
                    worksheet.Cells[topLine, 1, topLine, 6].Style.Font.Color.SetColor(1, 0, 0, 0);
                    worksheet.Cells[topLine, 1, topLine, 6].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    worksheet.Cells[topLine, 1, topLine, 6].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    worksheet.Cells[topLine, 1, topLine, 6].Merge = true;

                    // Выставляем настройки ширины и высоты для нескольких рядов
                    worksheet.Row(1).Height = 47.3;
                    worksheet.Column(1).Width = 9.2;
                    worksheet.Column(2).Width = 52;
                    worksheet.Column(3).Width = 17.5;
                    worksheet.Column(4).Width = 60;
                    worksheet.Column(5).Width = 34;
                    worksheet.Column(6).Width = 33;

                    // topLine is the row cursor from here on; every cell write goes to it and it
                    // only moves forward.
                    topLine++;
                    int col = 1;

                    // Устанавливаем начальный текст в первом ряду
                    // также ставим стиль и шрифты для всей выделенной области
                    worksheet.Cells[topLine, col++].Value = $"№ П/П";
                    worksheet.Cells[topLine, col++].Value = $"ПРЕДМЕТ ПРОВЕРКИ";
                    worksheet.Cells[topLine, col++].Value = $"СООТВЕТСТВИЕ";
                    worksheet.Cells[topLine, col++].Value = $"ОПИСАНИЕ ТРЕБОВАНИЯ";
                    worksheet.Cells[topLine, col++].Value = $"ЧТО НЕ ПРОШЛО ПРОВЕРКУ";
                    // col is not incremented after the last header, so it stays 6. It is reused
                    // below as the right edge of the header styling, the group-title styling and
                    // AddDivider's band.
                    worksheet.Cells[topLine, col].Value = $"ИТОГО ПРОШЕДШИХ ПРОВЕРКУ";

                    worksheet.Cells[topLine, 1, topLine, col].Style.Font.Name = "Helvetica Neue";
                    worksheet.Cells[topLine, 1, topLine, col].Style.Font.Bold = true;
                    worksheet.Cells[topLine, 1, topLine, col].Style.Font.Size = 11;
                    worksheet.Cells[topLine, 1, topLine, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    worksheet.Cells[topLine, 1, topLine, col].Style.Fill.BackgroundColor.SetColor(1, 239, 239, 239);
                    worksheet.Cells[topLine, 1, topLine, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                    worksheet.Cells[topLine, 1, topLine, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    worksheet.Row(2).Height = 19;

                    topLine++;

                    // Группируем команды по названию группы и перебираем их в цикле
                    var groups = tabCommands.GroupBy(cmd => cmd.GroupName).ToList();
                    // Groups keep the order in which their first command appears in tabCommands.
                    foreach (var group in groups)
                    {
                        // определяем заголовок группы в excel документе
                        string grpName = group.Key.Contains("Прочее") ? group.Key : $"{group.FirstOrDefault().TabItemName.Split()[1]}. {group.FirstOrDefault().GroupName}";

                        // Titles containing Прочее are written as they are. Any other title is the
                        // second space-separated word of the tab name, a dot and the group name;
                        // for example, tab "Tab 2" with group "Walls" gives "2. Walls".
                        worksheet.Cells[topLine, 1].Value = grpName;

                        worksheet.Cells[topLine, 1, topLine, 6].Merge = true;

                        worksheet.Cells[topLine, 1, topLine, col].Style.Font.Name = "Helvetica Neue";
                        worksheet.Cells[topLine, 1, topLine, col].Style.Font.Bold = true;
                        worksheet.Cells[topLine, 1, topLine, col].Style.Font.Size = 11;
                        worksheet.Cells[topLine, 1, topLine, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                        worksheet.Cells[topLine, 1, topLine, col].Style.Fill.BackgroundColor.SetColor(1, 255, 255, 255);
                        worksheet.Cells[topLine, 1, topLine, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                        worksheet.Cells[topLine, 1, topLine, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                        worksheet.Row(topLine).Height = 25;

                        // Добавляем разделитель группы
                        topLine = AddDivider(topLine, col, worksheet);

                        // AddDivider has put a band in the row below the group title and moved
                        // topLine past it. With the title in row 3, the band is row 4 and the
                        // first entry row is 5.
                        var sortedCommands = group.ToList();

                        foreach (var command in sortedCommands)
                        {
                            // The integer before the first dot of the name goes to column 1; for
                            // example, "12. Стены" gives 12. A name with no leading integer gets
                            // 666 there instead, and hasNumber also decides whether a prefix is
                            // cut from column 2.
                            bool hasNumber = int.TryParse(command.Name.Split('.')[0], out int number);
                            if (!hasNumber) number = 666;

                            // Записываем данные команды в строку
                            try
                            {
                                // Each log entry becomes its own row, repeating number, name,
                                // status, description and count and differing only in column 5. A
                                // command with no logs writes no row at all.
                                foreach (var result in command.Logs)
                                {
                                    worksheet.Row(topLine).Height = 80;
                                    worksheet.Cells[topLine, 1].Value = number;
                                    // Drops the number, the dot and the following space, e.g. "12.
                                    // Стены" loses 2 + 2 characters and leaves "Стены"; a name
                                    // without a number is written whole.
                                    worksheet.Cells[topLine, 2].Value = $"{command.Name.Remove(0, hasNumber ? number.ToString().Length + 2 : 0)}";
                                    worksheet.Cells[topLine, 3].Value = command.IsValid ? "Соответствует" : $"Не соответствует";
                                    worksheet.Cells[topLine, 4].Value = command.Description;
                                    worksheet.Cells[topLine, 5].Value = result.LogReport;
                                    // The count is total minus failed over total; for example, 10
                                    // checkable and 3 not valid gives "7 / 10".
                                    worksheet.Cells[topLine, 6].Value = $"{command.AllCheckableCount - command.NotValidCheckableCount} / {command.AllCheckableCount}";

                                    topLine++;
                                }
                            }
                            catch (Exception)
                            {

                                // Returns from inside the using block, so the package is disposed
                                // without SaveAs and this run writes nothing to the file.
                                TaskDialog.Show("Ошибка", $"Команда {command.Name} не была записана");
                                return false;
                            }


                        }
                    }

                    // выравниваем все записанные клетки, чтобы смотрелось красиво и аккуратно
                    worksheet.Cells[4, 1, Math.Max(topLine, 100), 100].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                    // Body styling covers rows 4 to at least 100 and columns 1 to 100, so entry
                    // rows and later group titles get wrapped, left-aligned gray text. Rows 1 to
                    // 3, including the first group title, keep the styling set above.
                    worksheet.Cells[4, 1, Math.Max(topLine, 100), 100].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    worksheet.Cells[4, 1, Math.Max(topLine, 100), 100].Style.WrapText = true;
                    worksheet.Cells[4, 1, Math.Max(topLine, 100), 100].Style.Font.Color.SetColor(1, 102, 102, 102);

                }

                // Writes to the same FileInfo the package was opened from, creating the file if it
                // did not exist.
                excelPackage.SaveAs(fileInfo);
            }

            TaskDialog.Show("Отчет", "Отчет сохранен");
            return true;
        }

        /// <summary>
        /// Generate excel file for validation script
        /// </summary>
        public static bool ExportValidationResult(IList<ValidationComponent> components, Document doc, FileInfo fileInfo)
        {
            // generate EPP excel with validation
            using (OfficeOpenXml.ExcelPackage excelPackage = new OfficeOpenXml.ExcelPackage(fileInfo))
            {
                // A window opened without a document saves without its title.
                string docTitle = doc?.Title ?? "";

                if (!(docTitle.Length < 31)) { docTitle = docTitle.Substring(0, 31); }

                //Создание заголовка в Excel документе
                var worksheet = ReplaceSheet(excelPackage, "Валидация");

                // Same layout as the commands report but seven columns wide, with column 7 listing
                // element IDs.
                int topLine = 1;
                var title = "ПРОДУКТОВАЯ ВАЛИДАЦИЯ";

                worksheet.Cells[topLine, 1].Value = title;

                // Настройка шрифта цвета заливки и размера
                worksheet.Cells[topLine, 1, topLine, 7].Style.Font.Name = "Helvetica Neue";
                worksheet.Cells[topLine, 1, topLine, 7].Style.Font.Bold = true;
                worksheet.Cells[topLine, 1, topLine, 7].Style.Font.Size = 16;
                worksheet.Cells[topLine, 1, topLine, 7].Style.Fill.PatternType = ExcelFillStyle.Solid;
                worksheet.Cells[topLine, 1, topLine, 7].Style.Fill.BackgroundColor.SetColor(1, 217, 217, 217);
                worksheet.Cells[topLine, 1, topLine, 7].Style.Font.Color.SetColor(1, 0, 0, 0);
                worksheet.Cells[topLine, 1, topLine, 7].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                worksheet.Cells[topLine, 1, topLine, 7].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                worksheet.Cells[topLine, 1, topLine, 7].Merge = true;

                // Выставляем настройки ширины и высоты для нескольких рядов
                worksheet.Row(1).Height = 47.3;
                worksheet.Column(1).Width = 5;
                worksheet.Column(2).Width = 52;
                worksheet.Column(3).Width = 17.5;
                worksheet.Column(4).Width = 60;
                worksheet.Column(5).Width = 34;
                worksheet.Column(6).Width = 33;
                worksheet.Column(7).Width = 14;

                topLine++;
                int col = 1;

                // Устанавливаем начальный текст в первом ряду
                // также ставим стиль и шрифты для всей выделенной области
                worksheet.Cells[topLine, col++].Value = $"№ П/П";
                worksheet.Cells[topLine, col++].Value = $"ПРЕДМЕТ ПРОВЕРКИ";
                worksheet.Cells[topLine, col++].Value = $"СООТВЕТСТВИЕ";
                worksheet.Cells[topLine, col++].Value = $"ОПИСАНИЕ ОШИБОК";
                worksheet.Cells[topLine, col++].Value = $"КОЛИЧЕСТВО РАСПОЗНАННЫХ ЭЛЕМЕНТОВ";
                worksheet.Cells[topLine, col++].Value = $"ОШИБКА В (ИМЯ ПАРАМЕТРА)";
                worksheet.Cells[topLine, col].Value = $"ID ЭЛЕМЕНТОВ";

                worksheet.Cells[topLine, 1, topLine, col].Style.WrapText = true;
                worksheet.Cells[topLine, 1, topLine, col].Style.Font.Name = "Helvetica Neue";
                worksheet.Cells[topLine, 1, topLine, col].Style.Font.Bold = true;
                worksheet.Cells[topLine, 1, topLine, col].Style.Font.Size = 11;
                worksheet.Cells[topLine, 1, topLine, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                worksheet.Cells[topLine, 1, topLine, col].Style.Fill.BackgroundColor.SetColor(1, 239, 239, 239);
                worksheet.Cells[topLine, 1, topLine, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                worksheet.Cells[topLine, 1, topLine, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                worksheet.Row(2).Height = 35;

                topLine++;
                // number counts components from 1 and is written as text, as is Count below.
                int number = 1;

                // Записываем все компоненты в эксель файл
                foreach (var component in components)
                {
                    // Добавляем разделитель каждого компонента
                    topLine = AddDivider(topLine, col, worksheet);

                    // The divider comes before each component, so row 3 stays empty, the first
                    // band is row 4, and the first component header is row 5, with its name merged
                    // over columns 2 to 6.
                    worksheet.Cells[topLine, 1].Value = $"{number++}";
                    worksheet.Cells[topLine, 2].Value = component.Name;
                    worksheet.Cells[topLine, 2, topLine, 6].Merge = true;

                    // Styling runs to column 7 although the merge stops at column 6, so the ID
                    // cell of the header row is styled too.
                    worksheet.Cells[topLine, 2, topLine, col].Style.Font.Name = "Helvetica Neue";
                    worksheet.Cells[topLine, 2, topLine, col].Style.Font.Bold = true;
                    worksheet.Cells[topLine, 2, topLine, col].Style.Font.Size = 11;
                    worksheet.Cells[topLine, 2, topLine, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                    worksheet.Cells[topLine, 2, topLine, col].Style.Fill.BackgroundColor.SetColor(1, 255, 255, 255);
                    worksheet.Cells[topLine, 2, topLine, col].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                    worksheet.Cells[topLine, 2, topLine, col].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    worksheet.Row(topLine).Height = 25;

                    topLine++;

                    // Записываем данные выбранного компонента
                    try
                    {
                        // Выставляем колонку, меняем соответственно результату в результат валидации
                        worksheet.Row(topLine).Height = 80;
                        // Description, result, log and count share the first data row, and
                        // parameter errors start on that same row in columns 6 and 7.
                        worksheet.Cells[topLine, 2].Value = component.Description;
                        worksheet.Cells[topLine, 3].Value = component.Result ? "Соответствует" : "Не соответствует";
                        worksheet.Cells[topLine, 4].Value = component.Log;
                        worksheet.Cells[topLine, 5].Value = component.Count.ToString();

                        // Записываем словарь (ошибка по парамету: ID Элемента(-ов) )
                        if (component.FuckUps.Count > 0)
                        {
                            // Each FuckUps key takes its own row, with its values joined by
                            // semicolons; for example, IDs 101 and 205 give "101;205". topLine
                            // moves down one row per key.
                            foreach (var fuck in component.FuckUps)
                            {
                                worksheet.Row(topLine).Height = 80;
                                worksheet.Cells[topLine, 6].Value = fuck.Key;
                                worksheet.Cells[topLine++, 7].Value = string.Join(";", fuck.Value);
                            }
                        }

                        // Moves past the block before the next divider. With no keys, data is on
                        // row 6, the divider on row 8 and the next header on row 9. With two keys
                        // on rows 6 and 7, the divider is on row 10 and the header on row 11.
                        topLine++;
                    }
                    catch (Exception)
                    {

                        // Returns before Save, so neither this component nor any later one reaches
                        // the file.
                        TaskDialog.Show("Ошибка", $"Компонент {component.Description} не был записан");
                        return false;
                    }
                }

                // выравниваем все записанные клетки, чтобы смотрелось красиво и аккуратно
                worksheet.Cells[4, 1, Math.Max(topLine, 100), 100].Style.HorizontalAlignment = ExcelHorizontalAlignment.Left;
                // Same body styling as the commands report, starting at row 4, the first divider,
                // down to at least row 100.
                worksheet.Cells[4, 1, Math.Max(topLine, 100), 100].Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                worksheet.Cells[4, 1, Math.Max(topLine, 100), 100].Style.WrapText = true;
                worksheet.Cells[4, 1, Math.Max(topLine, 100), 100].Style.Font.Color.SetColor(1, 102, 102, 102);

                // Save writes back to the file given to the package's constructor.
                excelPackage.Save();
            }

            TaskDialog.Show("Отчет", "Отчет сохранен");
            return true;
        }

        /// <summary>
        /// Adds a sheet of the given name. A sheet with this name from an earlier run in the same
        /// file is dropped first, so it is replaced, not added a second time.
        /// </summary>
        private static ExcelWorksheet ReplaceSheet(ExcelPackage excelPackage, string name)
        {
            var existingSheet = excelPackage.Workbook.Worksheets.Where(it => it.Name == name).FirstOrDefault();
            // The old sheet is deleted before Add because a workbook cannot hold two sheets of the
            // same name; the new sheet is appended after the remaining ones.
            if (existingSheet != null) excelPackage.Workbook.Worksheets.Delete(existingSheet);
            return excelPackage.Workbook.Worksheets.Add(name);
        }

        /// <summary>
        /// Fills the row after row with a gray band 3 high, merged over columns 1 to col, and
        /// returns the row after the band. For example, passing row 3 puts the band at row 4 and
        /// returns 5.
        /// </summary>
        private static int AddDivider(int row, int col, ExcelWorksheet worksheet)
        {
            row++;

            worksheet.Cells[row, 1, row, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
            worksheet.Cells[row, 1, row, col].Style.Fill.BackgroundColor.SetColor(1, 217, 217, 217);
            worksheet.Row(row).Height = 3;
            worksheet.Cells[row, 1, row, col].Merge = true;

            row++;
            return row;
        }

    }
}
