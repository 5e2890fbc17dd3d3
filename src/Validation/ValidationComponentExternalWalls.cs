/*
 * Fails the check when the element collection it was given is empty, and logs that no walls of the
 * external masonry model group were found; otherwise the true Result set by Reset stands.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace TELTAFEN.Validation
{
    internal class ValidationComponentExternalWalls : ValidationComponent
    {
        public ValidationComponentExternalWalls(List<Element> collection) : base(collection)
        {
            Name = "Внешние стены";
            Description = "Подсчёт количества элементов внешних стен.";
        }

        public override void Check()
        {
            if (Count == 0)
            {
                Log = @"Не найдены стены с группой модели ""Внешняя стена. Кладка""";
                Result = false;
            }
        }
    }
}
