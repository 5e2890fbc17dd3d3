using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Newtonsoft.Json.Linq;
using Autodesk.Revit.UI;
using TELTAFEN.Helpers.Collector;

// The collectors keep static state, so the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TELTAFEN.Tests
{
    /// <summary>Does Revit's part for a test: opens a model of Models/ and hands it to the add-in.</summary>
    internal static class Host
    {
        /// <summary>The shared models' folder beside the test assembly.</summary>
        private static readonly string Models = Path.Combine(Path.GetDirectoryName(typeof(Host).Assembly.Location), "Models");

        public static Document Open(string name) => Document.Open(Path.Combine(Models, name));

        public static ExternalCommandData CommandData(Document doc) =>
            new ExternalCommandData(new UIApplication(new UIDocument(doc)));

        /// <summary>
        /// A variation of a shared model: its JSON changed by the test, written beside it (so that its
        /// links still resolve) and returned as the name to open.
        /// </summary>
        public static string Variant(string name, Action<JObject> change)
        {
            JObject model = JObject.Parse(File.ReadAllText(Path.Combine(Models, name)));
            change(model);
            string variant = Path.GetFileNameWithoutExtension(name) + "." + Guid.NewGuid().ToString("N") + ".json";
            File.WriteAllText(Path.Combine(Models, variant), model.ToString());
            return variant;
        }

        /// <summary>An element of a model's JSON, by id.</summary>
        public static JToken Element(JObject model, int id) => model["elements"].First(e => (int)e["id"] == id);

        /// <summary>A variation of hvac.json that links the given model in place of arch.json, with the given change.</summary>
        public static string Linking(string model, Action<JObject> change = null) =>
            Variant("hvac.json", m => { Element(m, 50)["path"] = model; change?.Invoke(m); });

        /// <summary>hvac.json's elements and its link turned together a quarter about the origin, the whole project turned on its site.</summary>
        public static void Turned(JObject hvac)
        {
            Element(hvac, 50)["rotation"] = 90;
            foreach (JToken e in hvac["elements"])
                foreach (JArray v in new[] { "point", "origin", "facing", "hand" }.Select(k => e[k]).OfType<JArray>())
                {
                    double x = (double)v[0];
                    v[0] = -(double)v[1]; v[1] = x;
                }
        }

        /// <summary>Removes the elements of the given ids from a model's JSON.</summary>
        public static Action<JObject> Without(params int[] ids) =>
            model => { foreach (JToken e in model["elements"].Where(e => ids.Contains((int)e["id"])).ToList()) e.Remove(); };

        /// <summary>Opens the model and collects its documents the way Runner does before the checks.</summary>
        public static Document Collect(string name)
        {
            Document doc = Open(name);
            StartCollector.CollectAll(doc);
            return doc;
        }

        /// <summary>
        /// The 25 checks, made and sorted as TELTAFENMainModel.CollectAll makes them. Under Mono the
        /// add-in's GetTypes can't load its WPF windows, so the loadable types are taken from its exception.
        /// </summary>
        public static List<TELTAFENCommand> Commands()
        {
            Type[] types;
            try { types = typeof(TELTAFENCommand).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
            return types.Where(t => t.IsSubclassOf(typeof(TELTAFENCommand)))
                .Select(t => (TELTAFENCommand)Activator.CreateInstance(t))
                .OrderBy(c => int.Parse(c.Name.Split('.')[0])).ToList();
        }

        /// <summary>Builds the four model collections as Runner does on the choice "current view" (true) or "whole document".</summary>
        public static void CollectModels(Document doc, bool onlyActiveView)
        {
            RoomModelCollector.CollectRoomModelCollection(doc, onlyActiveView);
            PPAndRetailRoomModelCollector.CollectRoomModelCollection(doc, onlyActiveView);
            BasketModelCollector.CollectBasketModelCollection(doc, onlyActiveView);
            RetailBasketModelCollector.CollectBasketModelCollection(doc, onlyActiveView);
        }
    }
}
