// The example that does Revit's part, and no more: it reads the add-in's .addin manifest as Revit
// does, loads the add-in's assembly and calls its application's OnStartup, then opens the model file
// given on the command line as the active document, creates the command class named on the command
// line, calls its Execute and prints the Result and the message.
//
//   mono host.exe <manifest.addin> <model.json> <command class>
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace Host
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: host.exe <manifest.addin> <model.json> <command class>");
                return 2;
            }
            string manifest = Path.GetFullPath(args[0]);
            XElement addIn = XDocument.Load(manifest).Descendants("AddIn").First(a => (string)a.Attribute("Type") == "Application");
            string assemblyPath = Path.Combine(Path.GetDirectoryName(manifest), (string)addIn.Element("Assembly"));
            Assembly addInAssembly = Assembly.LoadFrom(assemblyPath);

            var app = (IExternalApplication)Activator.CreateInstance(addInAssembly.GetType((string)addIn.Element("FullClassName"), true));
            var ui = new UIControlledApplication();
            Console.WriteLine($"OnStartup: {Run(() => app.OnStartup(ui))}");
            foreach (string tab in ui.Tabs)
                foreach (RibbonPanel panel in ui.GetRibbonPanels(tab))
                    foreach (RibbonItem item in panel.GetItems())
                    {
                        Console.WriteLine($"{tab} / {panel.Name} / {item.ItemText}");
                        foreach (PushButton button in (item as PulldownButton)?.GetItems() ?? new PushButton[0])
                            Console.WriteLine($"    {button.ItemText} -> {button.ClassName}");
                    }

            Document doc = Document.Open(args[1]);
            var commandData = new ExternalCommandData(new UIApplication(new UIDocument(doc)));
            var command = (IExternalCommand)Activator.CreateInstance(addInAssembly.GetType(args[2], true), true);
            string message = "";
            Console.WriteLine($"{args[2]} on {doc.Title}: {Run(() => command.Execute(commandData, ref message, new ElementSet()))}");
            Console.WriteLine($"message: {message}");
            return 0;
        }

        /// <summary>Revit reports a command that throws as failed; so does the example, with the reason.</summary>
        private static string Run(Func<Result> call)
        {
            try
            {
                return call().ToString();
            }
            catch (Exception e)
            {
                return $"{Result.Failed} ({e.GetType().Name}: {e.Message})";
            }
        }
    }
}
