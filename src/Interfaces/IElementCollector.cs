/*
 * Gathers family instances from one document or several, with overloads that also accept a view.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace TELTAFEN.Interfaces
{
    interface IElementCollector
    {
        List<FamilyInstance> Collect(Document doc, View activeView = null);
        List<FamilyInstance> Collect(IEnumerable<Document> docs);
        List<FamilyInstance> Collect(IEnumerable<Document> docs, View activeView);
    }
}
