using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TELTAFEN.Helpers.Collector;

// The collectors keep static state, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TELTAFEN.Tests
{
    /// <summary>Does Revit's part for a test: opens a model of Models/ and hands it to the add-in.</summary>
    internal static class Host
    {
        public static Document Open(string name) =>
            Document.Open(Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "Models", name));

        public static ExternalCommandData CommandData(Document doc) =>
            new ExternalCommandData(new UIApplication(new UIDocument(doc)));

        /// <summary>Opens the model and collects its documents the way Runner does before the checks.</summary>
        public static Document Collect(string name)
        {
            Document doc = Open(name);
            StartCollector.CollectAll(doc);
            return doc;
        }
    }
}
