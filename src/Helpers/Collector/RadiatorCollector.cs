/*
 * Finds radiator family instances: mechanical-equipment instances whose type passes the same
 * two-value filter in every overload. One overload searches a single document, either whole or
 * only the elements visible in a given view. The other two search a sequence of documents and
 * concatenate the results in the order the documents are enumerated. Of those two, one searches
 * each document whole and the other limits each document to a view matched by name. No state is
 * kept between calls.
 */
using TELTAFEN.Interfaces;
using Autodesk.Revit.DB;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace TELTAFEN.Helpers.Collector {
    class RadiatorCollector : IElementCollector {
        public List<FamilyInstance> Collect(Document doc, View activeView = null) {
            // With activeView null the whole document is searched; otherwise only elements that
            // the view-scoped collector returns.
            var collector = activeView == null ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, activeView.Id);
            // Both the type's BRU_Тип and its family name must hold one of the two accepted values;
            // an instance missing either is left out.
            var result = (collector.OfCategory(BuiltInCategory.OST_MechanicalEquipment).
                WhereElementIsNotElementType().OfType<FamilyInstance>().
                Where(i => new Parameter[] { i.Symbol.LookupParameter("BRU_Тип"), i.Symbol.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM) }.
                All(p => p?.AsString() =="Радиатор" || p?.AsString() == "Отопительный прибор"))).ToList();
            return result;
        }

        /// <summary>
        /// Each document is filtered in full, ignoring views; an empty sequence gives an empty
        /// list.
        /// </summary>
        public List<FamilyInstance> Collect(IEnumerable<Document> docs) {
            var result = new List<FamilyInstance>();
            foreach(var doc in docs) {
                var cRadiators = (new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_MechanicalEquipment).
                WhereElementIsNotElementType().OfType<FamilyInstance>().
                Where(i => new Parameter[] { i.Symbol.LookupParameter("BRU_Тип"), i.Symbol.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM) }.
                All(p => p?.AsString() == "Радиатор" || p?.AsString() == "Отопительный прибор"))).ToList();
                result.AddRange(cRadiators);
            }
            return result;
        }

        public List<FamilyInstance> Collect(IEnumerable<Document> docs, View activeView) {
            var collection = new List<FamilyInstance>();
            foreach(var doc in docs) {
                // A view in another document is matched to the active view by Name alone, taking
                // the first match, because the active view's Id belongs to its own document.
                var parentView = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Views).
                    WhereElementIsNotElementType().OfType<View>().FirstOrDefault(v => v.Name == activeView.Name);
                // A document with no view of that name adds no radiators rather than being
                // searched in full.
                if(parentView == null) continue;
                var radiators = new FilteredElementCollector(doc, parentView.Id).OfCategory(BuiltInCategory.OST_MechanicalEquipment).
                WhereElementIsNotElementType().OfType<FamilyInstance>().
                Where(i => new Parameter[] { i.Symbol.LookupParameter("BRU_Тип"), i.Symbol.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM) }.
                All(p => p?.AsString() == "Радиатор" || p?.AsString() == "Отопительный прибор")).ToList();
                collection.AddRange(radiators);
            }
            return collection;
        }
    }
}
