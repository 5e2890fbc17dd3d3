using TELTAFEN.Extensions;
using Autodesk.Revit.DB.Architecture;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Validation
{
    /// <summary>
    /// Компонент валидации по жилым помещениям
    /// </summary>
    internal class ValidationComponentLivingRooms : ValidationComponent
    {
        /// <summary>
        /// Конструктор компонента проверки жилых помещений
        /// </summary>
        /// <param name="collection">Коллекция жилых помещений в проекте</param>
        public ValidationComponentLivingRooms(List<Autodesk.Revit.DB.Element> collection) : base(collection)
        {
            // Name is the label of this check; Description lists every parameter it checks, so it
            // stays in step with RoomParamNames.
            Name = "Помещения. Жилье";
            Description = "Проверка заполненности параметров помещения:\n"
                        + $"{string.Join("; ", RoomParamNames)})";
        }

        /// <summary>
        /// Проверка жилых помещений
        /// </summary>
        public override void Check()
        {
            // An empty collection fails the check outright instead of passing with nothing to
            // test.
            if (Count == 0)
            {
                Log += "Отсутствуют жилые помещения в проекте";
                Result = false;
                return;
            }

            // Each parameter is checked across all rooms, so a room missing several parameters
            // appears under each of their names.
            foreach (string paramName in RoomParamNames)
            {
                // Collection items are treated as Room; an element of another type gives a null
                // Room here.
                List<int> invalids = Collection.Where(e => !IsParameterFill(e as Room, paramName))
                                               .Select(e => e.Id.IntegerValue)
                                               .ToList();
                if (invalids.Any())
                {
                    // Keyed by parameter name; RoomParamNames has no duplicates, so each key is
                    // added once.
                    FuckUps.Add(paramName, invalids);
                    // A false Result means an earlier message is already in Log, so a line break
                    // separates the next one.
                    if (!Result) Log += "\n";
                    Log += $"Проверьте заполнение параметра \"{paramName}\"";
                    Result = false;
                }
            }
        }

        /// <summary>
        /// Массив имен проверяемых параметров
        /// </summary>
        private string[] RoomParamNames { get; } = new string[] {
            "ADSK_Номер помещения квартиры", "ADSK_Номер секции", "BRU_Этаж_Число", "Имя"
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
            // A text value comes first; otherwise the formatted value is used. A missing parameter
            // or no value both count as empty.
            string val = p?.AsString() ?? p?.AsValueString() ?? "";
            return val != "";
        }
    }
}
