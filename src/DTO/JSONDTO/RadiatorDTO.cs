/*
 * Holds a radiator's element id and its size text for JSON output, taking the size from the first
 * of several instance or type parameters that exists.
 */
using Autodesk.Revit.DB;

namespace TELTAFEN.DTO.JSONDTO
{
    internal class RadiatorDTO
    {
        public int ID;
        public string BRU_Gab;

        public RadiatorDTO(FamilyInstance radiator)
        {
            this.ID = radiator.Id.IntegerValue;
            this.BRU_Gab = GetBRU_Gab(radiator);
        }

        /// <summary>
        /// The search order is instance BRU_Габарит элемента, then the type's, then instance
        /// Размер, then the type's. The first parameter found is used even if its string value is
        /// null, and an empty string is returned only when none of them exists.
        /// </summary>
        private string GetBRU_Gab(FamilyInstance radiator)
        {
            var size_instance = radiator.LookupParameter("BRU_Габарит элемента");
            if (size_instance == null)
            {
                size_instance = radiator.Symbol.LookupParameter("BRU_Габарит элемента");
            }
            if (size_instance == null)
            {
                size_instance = radiator.LookupParameter("Размер");
            }
            if (size_instance == null)
            {
                size_instance = radiator.Symbol.LookupParameter("Размер");
            }

            if (size_instance == null) return "";

            return size_instance.AsString();
        }
    }
}
