/*
 * Validates radiator size data in two passes over one shared lookup. First, each radiator must
 * have a non-empty value in one of three size parameters, on the instance or its type. Second,
 * that value must contain three digit groups joined by "-", "x" or "х" in either case. Each
 * failing pass sets Result false, adds a Log line and records the ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;

namespace TELTAFEN.Validation
{
    /// <summary>
    /// Компонент валидации по радиаторам
    /// </summary>
    internal class ValidationComponentRadiators : ValidationComponent
    {
        /// <summary>
        /// Конструктор компонента проверки радиаторов
        /// </summary>
        /// <param name="collection">Коллекция радиаторов в проекте</param>
        public ValidationComponentRadiators(List<Autodesk.Revit.DB.Element> collection) : base(collection)
        {
            Name = "Радиаторы";
            Description = "Проверка корректности заполнения параметров размера радиатора:\n"
                        + $"{string.Join("; ", SizeParamNames)})";
        }

        /// <summary>
        /// Проверка радиаторов
        /// </summary>
        public override void Check()
        {
            if (Count == 0)
            {
                Log += "Отсутствуют радиаторы в проекте";
                Result = false;
                return;
            }

            // Computed once and reused by both passes.
            var containsSizeParams = Collection.Select(c => IsContainsAnyOfParameters(c as FamilyInstance)).ToList();

            var withoutAll = containsSizeParams.Where(i => !i.found);
            if (withoutAll.Any())
            {
                Result = false;
                Log += "Не заполнен параметр размера радиатора";
                FuckUps.Add(string.Join(";", SizeParamNames), withoutAll.Select(i => i.id).ToList());
            }

            // Unanchored, so the pattern may occur anywhere in the text: "R 500х600х100" matches,
            // "500x600" does not. A radiator with no value has text "", so it fails here as well
            // as in the first pass.
            var reg = new Regex(@"\d+[-xXхХ]\d+[-xXхХ]\d+");
            var invalidNaming = containsSizeParams
                .Where(i => !reg.IsMatch(i.text));
            if (invalidNaming.Any())
            {
                // A newline is added only after an earlier message, and Result is cleared only on
                // the first failure.
                if (!Result) Log += "\n"; else Result = false;
                Log += "Неправильно заполнен параметр размера радиатора";
                FuckUps.Add("Значение параметра", invalidNaming.Select(i => i.id).ToList());
            }
        }

        /// <summary>
        /// Массив имен параметров размера
        /// </summary>
        private string[] SizeParamNames { get; } = new string[] { "BRU_Марка", "BRU_Габарит элемента", "Размер" };

        /// <summary>
        /// Проверка на наличие параметра "BRU_Марка"/"BRU_Габарит элемента"/"Размер" у радиатора и его типоразмера
        /// </summary>
        /// <param name="instance">Радиатор</param>
        /// <returns></returns>
        private (bool found, string text, int id) IsContainsAnyOfParameters(FamilyInstance instance)
        {
            // Slots alternate instance and type per name: slot 0 instance BRU_Марка, slot 1 type
            // BRU_Марка, slot 2 instance BRU_Габарит элемента, and so on.
            string[] values = new string[SizeParamNames.Length * 2];

            for (int i = 0; i < SizeParamNames.Length; i++)
            {
                values[i * 2] = instance.LookupParameter(SizeParamNames[i])?.AsString() ?? "";
                values[i * 2 + 1] = instance.Symbol.LookupParameter(SizeParamNames[i])?.AsString() ?? "";
            }

            // The first non-empty slot wins, so an instance value beats its type's value, and
            // earlier names beat later ones.
            string key = values.FirstOrDefault(s => s != "") ?? "";
            return (key != "", key, instance.Id.IntegerValue);
        }
    }
}
