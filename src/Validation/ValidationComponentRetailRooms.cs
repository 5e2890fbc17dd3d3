using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace TELTAFEN.Validation
{
    /// <summary>
    /// Компонент валидации по помещениям общественного назначения
    /// </summary>
    internal class ValidationComponentRetailRooms : ValidationComponent
    {
        /// <summary>
        /// Конструктор компонента проверки помещений общественного назначения
        /// </summary>
        /// <param name="collection">Коллекция помещений общественного назначения в проекте</param>
        public ValidationComponentRetailRooms(List<Autodesk.Revit.DB.Element> collection) : base(collection)
        {
            // Description is built from RoomParamNames, so adding a name here changes the text
            // shown to the user.
            Name = "Помещения. Коммерция";
            Description = "Проверка корректности заполнения параметров помещения:\n"
                        + $"{string.Join("; ", RoomParamNames)})";
        }

        /// <summary>
        /// Проверка помещений общественного назначения
        /// </summary>
        public override void Check()
        {
            // With no commercial rooms the check fails at once.
            if (Count == 0)
            {
                Log += "Отсутствуют коммерческие помещения в проекте";
                Result = false;
                return;
            }

            foreach (string paramName in RoomParamNames)
            {
                // The query is deferred. It runs again for Any and for the id list, so
                // LookupParameter is called twice per room.
                var invalids = Collection.Where(i => !IsParameterFill(i as Room, paramName));
                if (invalids.Any())
                {
                    // A false Result means a message is already logged and needs a line break.
                    // Otherwise this first failure flips Result.
                    if (!Result) Log += "\n"; else Result = false;
                    Log += $"Проверьте заполнение параметра \"{paramName}\"";
                    FuckUps.Add(paramName, invalids.Select(i => i.Id.IntegerValue).ToList());
                }
            }
        }

        /// <summary>
        /// Массив имен проверяемых параметров
        /// </summary>
        private string[] RoomParamNames { get; } = new string[] { "ADSK_Номер квартиры", "ADSK_Тип квартиры" };

        /// <summary>
        /// Проверка, заполнен ли указанный параметр
        /// </summary>
        /// <param name="instance">Элемент помещения, где проверяются параметры</param>
        /// <param name="parameter">Имя параметра</param>
        /// <returns></returns>
        private bool IsParameterFill(Room instance, string parameter)
        {
            var p = instance.LookupParameter(parameter);
            // Text first, then the formatted value. A missing parameter counts as not filled.
            string val = p?.AsString() ?? p?.AsValueString() ?? "";
            return val != "";
        }
    }
}
