/*
 * Checks that every room in the collection has each of seven parameters filled. For each parameter
 * that is empty on some rooms, it records those room ids under the parameter name and adds one
 * line to Log. Any such finding sets Result to false. An empty collection fails at once with its
 * own message.
 */
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Validation
{
    /// <summary>
    /// Компонент валидации по помещениям МОП
    /// </summary>
    internal class ValidationComponentPPRooms : ValidationComponent
    {
        /// <summary>
        /// Конструктор компонента проверки МОП-ов
        /// </summary>
        /// <param name="collection">Коллекция МОП-ов в проекте</param>
        public ValidationComponentPPRooms(List<Autodesk.Revit.DB.Element> collection) : base(collection)
        {
            Name = "Помещения. МОП";
            Description = "Проверка корректности заполнения параметров помещения:\n"
                        + $"{string.Join("; ", RoomParamNames)})";
        }

        /// <summary>
        /// Проверка МОП-ов
        /// </summary>
        public override void Check()
        {
            // With no rooms there is nothing to check, and the missing rooms themselves are
            // reported as a failure.
            if (Count == 0)
            {
                Log += "Отсутствуют МОПы в проекте";
                Result = false;
                return;
            }

            foreach (string paramName in RoomParamNames)
            {
                // Collects the ids of rooms where this parameter is empty. One pass per name means
                // a room can appear under several names.
                List<int> invalids = Collection.Where(e => !IsParameterFill(e as Room, paramName))
                                               .Select(e => e.Id.IntegerValue)
                                               .ToList();
                if (invalids.Any())
                {
                    FuckUps.Add(paramName, invalids);
                    // Result still true means this is the first finding: Result is cleared and no
                    // separator is needed. Otherwise an earlier line exists and a newline goes
                    // between them.
                    if (!Result)
                        Log += "\n";
                    else
                        Result = false;
                    Log += $"Проверьте заполнение параметра \"{paramName}\"";
                }
            }
        }

        /// <summary>
        /// Массив имен проверяемых параметров
        /// </summary>
        private string[] RoomParamNames { get; } = new string[] {
            "ADSK_Номер помещения квартиры", "ADSK_Тип квартиры", "BRU_Секция_Число", "ADSK_Номер секции",
            "BRU_Этаж_Число", "ADSK_Этаж", "Имя"
        };

        /// <summary>
        /// Проверка, заполнен ли указанный параметр
        /// </summary>
        /// <param name="instance">Элемент помещения, где проверяются параметры</param>
        /// <param name="parameter">Имя параметра</param>
        /// <returns></returns>
        private bool IsParameterFill(Room instance, string parameter)
        {
            var p = instance.LookupParameter(parameter);
            // AsString gives text-stored values; for other storage types it yields null, so
            // AsValueString supplies the formatted value. A missing parameter gives "" and counts
            // as empty.
            string val = p?.AsString() ?? p?.AsValueString() ?? "";
            return val != "";
        }
    }
}
