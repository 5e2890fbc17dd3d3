/*
 * Counts radiators that have a thermal head among their dependent elements. It replaces Count with
 * that number and sets Result true only when every radiator has one. Radiators without one are
 * listed. There is no empty-collection branch, so an empty collection gives Count 0 equal to 0 and
 * passes.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using System.Linq;
using TELTAFEN.Extensions;

namespace TELTAFEN.Validation
{
    /// <summary>
    /// Компонент валидации по термоголовкам радиаторов
    /// </summary>
    internal class ValidationComponentThermalHead : ValidationComponent
    {
        public ValidationComponentThermalHead(List<Element> collection) : base(collection)
        {
            Name = "Термоголовка";
            Description = "Подсчёт количества термоголовок радиаторов в проекте";
        }

        /// <summary>
        /// Проверка радиаторов
        /// </summary>
        public override void Check()
        {
            var thermalheads = Collection
                .Select(r => (id: r.Id.IntegerValue, fine: IsContainsThermalHead(r as FamilyInstance))).ToList();

            // Count is overwritten here, changing from the collection size to the number of
            // radiators that passed.
            Count = thermalheads.Count(t=>t.fine);
            Result = Count == Collection.Count;
            if (!Result)
            {
                // Assigned rather than appended, so this replaces any earlier Log text.
                Log = "Не найдены термоголовки у радиаторов в модели";
                List<int> fuckUps = new List<int>();
                thermalheads.ForEach(t => { if (!t.fine) fuckUps.Add(t.id); });
                FuckUps.Add("Отсутсвуют термоголовки у радиаторов", fuckUps);
            }
        }

        /// <summary>
        /// Проверка, существует-ли термоголовка у указанного радиатора
        /// </summary>
        /// <param name="radiator">Радиатор, в котором требуется проверить наличие термоголовки</param>
        /// <returns>true - найдены термо головки, false - не найдены</returns>
        private bool IsContainsThermalHead(FamilyInstance radiator)
        {
            var validCategories = new List<BuiltInCategory>()
            {
                BuiltInCategory.OST_PipeAccessory,
                BuiltInCategory.OST_MechanicalEquipment
            };
            var filter = new ElementMulticategoryFilter(validCategories);
            // A thermal head is a dependent pipe accessory or mechanical equipment element with a
            // point location. Its point must differ from the radiator's own point beyond a
            // tolerance of 5. Its name, family-and-type name or ADSK_Наименование value must
            // contain "термо", compared in lower case.
            var head = radiator.GetDependentElements(filter)
                               .Select(i => radiator.Document.GetElement(i))
                               .Where(e=>e.Location is LocationPoint)
                               .Where(e=> !(e.Location as LocationPoint).Point.IsEqual((radiator.Location as LocationPoint).Point, 5))
                               .Any(e => e.Name.ToLower().Contains("термо") ||
                                         (e as FamilyInstance).Symbol.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_AND_TYPE_NAMES_PARAM).AsString()?.ToLower()?.Contains("термо") == true ||
                                         (e as FamilyInstance).Symbol.LookupParameter("ADSK_Наименование")?.AsString()?.ToLower()?.Contains("термо") == true);
            return head;
        }
    }
}
