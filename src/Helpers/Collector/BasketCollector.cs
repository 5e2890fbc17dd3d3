/*
 * Finds the instances of one Generic Model family, matched by its exact family name, either in a
 * whole document or in one view, and gathers them across several documents. The overloads that
 * take several documents call the single-document Collect once per document and join the results
 * without removing duplicates.
 */
using Autodesk.Revit.DB;
using TELTAFEN.Interfaces;
using System.Collections.Generic;
using System.Linq;

namespace TELTAFEN.Helpers.Collector
{
    internal class BasketCollector : IElementCollector
    {
        public List<FamilyInstance> Collect(Document doc, View activeView = null)
        {
            // With a view, the collector is limited to elements visible in that view; without one,
            // it scans the whole document.
            var collector = activeView == null ? new FilteredElementCollector(doc) : new FilteredElementCollector(doc, activeView.Id);

            List<FamilyInstance> instances = collector
                .OfCategory(BuiltInCategory.OST_GenericModel)
                .WhereElementIsNotElementType()
                .OfType<FamilyInstance>()
                .Where(i => i.Symbol.get_Parameter(BuiltInParameter.SYMBOL_FAMILY_NAME_PARAM).AsString() == "Корзина под кондиционер")
                .ToList();

            return instances;
        }

        public List<FamilyInstance> Collect(IEnumerable<Document> docs)
        {
            List<FamilyInstance> instances = new List<FamilyInstance>();

            foreach (var doc in docs)
            {
                var coll = Collect(doc);
                instances.AddRange(coll);
            }

            return instances;
        }

        public List<FamilyInstance> Collect(IEnumerable<Document> docs, View activeView)
        {
            List<FamilyInstance> instances = new List<FamilyInstance>();

            foreach (var doc in docs)
            {
                // Views are matched by name because the given view's Id belongs to its own
                // document. The first view with that name is used, and documents without one are
                // skipped.
                var view = new FilteredElementCollector(doc)
                    .OfCategory(BuiltInCategory.OST_Views)
                    .WhereElementIsNotElementType()
                    .OfType<View>()
                    .FirstOrDefault(v => v.Name == activeView.Name);

                if (view == null) { continue; }

                var coll = Collect(doc, view);
                instances.AddRange(coll);
            }

            return instances;
        }
    }
}
