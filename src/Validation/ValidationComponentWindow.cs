using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Validation
{
    /// <summary>
    /// Компонент валидации по окнам
    /// </summary>
    internal class ValidationComponentWindow : ValidationComponent
    {
        /// <summary>
        /// Конструктор компонента проверки окон
        /// </summary>
        /// <param name="collection">Коллекция окон в проекте</param>
        public ValidationComponentWindow(List<Autodesk.Revit.DB.Element> collection) : base(collection)
        {
            Name = "Окно";
            Description = "Проверка корректности заполнения параметров окна:\n"
                        + $"- высоты: ({string.Join("; ", HeightParamNames)})\n"
                        + $"- ширины: ({string.Join("; ", WidthParamNames)})";
        }

        /// <summary>
        /// Проверка окон
        /// </summary>
        public override void Check()
        {
            // With no windows the check fails at once.
            if (Count == 0)
            {
                Log += "Отсутствуют окна в проекте";
                Result = false;
                return;
            }

            // Height and width are checked on separate passes over the collection, each with its
            // own name list.
            var containsSizeParams = Collection.Select(c => IsContainsAnyOfParameters(c as FamilyInstance, HeightParamNames)).ToList();
            var withoutAll = containsSizeParams.Where(i => !i.found);
            if (withoutAll.Any())
            {
                // The first failure needs no line break before it.
                Result = false;
                Log += "Не заполнен параметр высоты окна";
                FuckUps.Add(string.Join(";", HeightParamNames), withoutAll.Select(i => i.id).ToList());
            }

            // This list replaces the height results; only width is reported from here on.
            containsSizeParams = Collection.Select(c => IsContainsAnyOfParameters(c as FamilyInstance, WidthParamNames)).ToList();
            withoutAll = containsSizeParams.Where(i => !i.found);
            if (withoutAll.Any())
            {
                // After a height failure a line break is added. Otherwise this is the first
                // failure and it flips Result.
                if (!Result) Log += "\n"; else Result = false;
                Log += "Не заполнен параметр ширины окна";
                FuckUps.Add(string.Join(";", WidthParamNames), withoutAll.Select(i => i.id).ToList());
            }
        }

        /// <summary>
        /// Массив имен параметров размера
        /// </summary>
        private string[] HeightParamNames { get; } = new string[] { "Высота", "Примерная высота", "Высота проема", "BRU_ОкноВысота" };
        /// <summary>
        /// The width names follow the height names one for one, and are used the same way.
        /// </summary>
        private string[] WidthParamNames { get; } = new string[] { "Ширина", "Примерная ширина", "Ширина проема", "BRU_ОкноШирина" };

        /// <summary>
        /// Проверка на наличие заполненного параметра из указанного списка у окна и его типоразмера
        /// </summary>
        /// <param name="window">Окно</param>
        /// <param name="parameters">Имена проверяемых параметров</param>
        /// <returns></returns>
        private (bool found, double value, int id) IsContainsAnyOfParameters(FamilyInstance window, string[] parameters)
        {
            // Slots alternate between instance and type for each name. A missing parameter reads
            // as 0.
            double[] values = new double[parameters.Length * 2];
            for (int i = 0; i < parameters.Length; i++)
            {

                // AsDouble returns the value in Revit internal units, not in project display
                // units.
                values[i * 2] = window.LookupParameter(parameters[i])?.AsDouble() ?? 0;
                values[i * 2 + 1] = window.Symbol.LookupParameter(parameters[i])?.AsDouble() ?? 0;
            }

            // The largest value across all slots is taken. For values {0, 0, 1.2, 0.9}, it is 1.2
            // and found is true. A window counts as missing only when no value is positive.
            double value = values.Max();
            return (value > 0, value, window.Id.IntegerValue);
        }
    }
}
