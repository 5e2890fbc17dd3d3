/*
 * Carries a Revit element of type T together with the section and level strings it belongs to.
 */
using Autodesk.Revit.DB;

namespace TELTAFEN.Model
{
    internal class TypeTransferObject<T> where T : Element
    {
        private string section;
        private string level;
        private T item;
        public string Section => section;
        public string Level => level;

        public T Item => item;


        public TypeTransferObject() { }
        public TypeTransferObject(string section,string level,T item)
        {
            this.section = section;
            this.level = level;
            this.item = item;
        }

        public override string ToString()
        {
            // Formats as section _ level _ element id, so Item must not be null.
            return $"{section} _ {level} _ {item.Id}";
        }

    }
}
