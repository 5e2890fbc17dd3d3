// Stand-in for the Revit host's UI API (Autodesk.Revit.UI, .UI.Selection, .Attributes), written from
// the add-in's calls. Revit is a CAD host that is not rebuilt here: a TaskDialog talks on the console
// (it writes its texts and numbered command links, and reads the chosen number from standard input;
// at the end of input it answers as a dialog that was closed), and the ribbon is recorded so that it
// can be listed.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1, ReadOnly = 2 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> _ids = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() => _ids.ToList();
        public void SetElementIds(ICollection<ElementId> ids) => _ids = ids.ToList();
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
        public View ActiveView => Document.ActiveView;
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument) { ActiveUIDocument = activeUIDocument; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
        public View View => Application.ActiveUIDocument.ActiveView;
    }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public class TaskDialog
    {
        private readonly List<(TaskDialogCommandLinkId Id, string Text)> _links = new List<(TaskDialogCommandLinkId, string)>();

        public TaskDialog(string title) { Title = title; }
        public string Title { get; }
        public string MainInstruction { get; set; } = "";
        public string MainContent { get; set; } = "";
        public string ExpandedContent { get; set; } = "";
        public string FooterText { get; set; } = "";
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => _links.Add((id, mainContent));

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        /// <summary>
        /// Unlike Revit's modal window, this stub never shows the CommonButtons and ignores
        /// DefaultButton. It only returns a command link's result, or Close when there are no links
        /// or input ends. Any other line is asked for again.
        /// </summary>
        public TaskDialogResult Show()
        {
            Console.WriteLine($"[{Title}]");
            foreach (string text in new[] { MainInstruction, MainContent, ExpandedContent, FooterText }.Where(t => !string.IsNullOrEmpty(t)))
                Console.WriteLine(text);
            if (_links.Count == 0) return TaskDialogResult.Close;
            for (int i = 0; i < _links.Count; i++) Console.WriteLine($"  {i + 1}. {_links[i].Text}");
            while (true)
            {
                Console.Write("> ");
                string line = Console.In.ReadLine();
                if (line == null) return TaskDialogResult.Close;
                if (int.TryParse(line.Trim(), out int n) && n >= 1 && n <= _links.Count) return (TaskDialogResult)(int)_links[n - 1].Id;
            }
        }
    }

    public enum ContextualHelpType { Url = 1, ChmFile = 2, HelpTopic = 3 }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType type, string helpPath) { HelpType = type; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name, string text) { Name = name; Text = text; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
        public object Image { get; set; }
        public ContextualHelp ContextualHelp { get; private set; }
        public void SetContextualHelp(ContextualHelp help) => ContextualHelp = help;
    }

    public class PushButtonData : RibbonItemData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class PulldownButtonData : RibbonItemData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    public abstract class RibbonItem
    {
        /// <summary>
        /// Only LargeImage is carried over from the data. Image and the contextual help set on the
        /// data are dropped, whereas the button Revit creates keeps them.
        /// </summary>
        protected RibbonItem(RibbonItemData data) { Name = data.Name; ItemText = data.Text; ToolTip = data.ToolTip; LargeImage = data.LargeImage; }
        public string Name { get; }
        public string ItemText { get; set; }
        public string ToolTip { get; set; }
        public object LargeImage { get; set; }
        public object Image { get; set; }
    }

    public class PushButton : RibbonItem
    {
        public PushButton(PushButtonData data) : base(data) { AssemblyName = data.AssemblyName; ClassName = data.ClassName; }
        public string AssemblyName { get; }
        public string ClassName { get; }
    }

    public class PulldownButton : RibbonItem
    {
        private readonly List<PushButton> _items = new List<PushButton>();
        public PulldownButton(PulldownButtonData data) : base(data) { }
        public PushButton AddPushButton(PushButtonData data)
        {
            var button = new PushButton(data);
            _items.Add(button);
            return button;
        }
        public IList<PushButton> GetItems() => _items.ToList();
    }

    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        public RibbonPanel(string tabName, string name) { TabName = tabName; Name = name; }
        public string Name { get; }
        public string TabName { get; }
        public RibbonItem AddItem(RibbonItemData data)
        {
            RibbonItem item = data is PulldownButtonData pd ? new PulldownButton(pd) : (RibbonItem)new PushButton((PushButtonData)data);
            _items.Add(item);
            return item;
        }
        public IList<RibbonItem> GetItems() => _items.ToList();
    }

    public class UIControlledApplication
    {
        private readonly List<string> _tabs = new List<string>();
        private readonly List<RibbonPanel> _panels = new List<RibbonPanel>();

        public IList<string> Tabs => _tabs.ToList();

        public void CreateRibbonTab(string tabName)
        {
            if (_tabs.Contains(tabName)) throw new Exceptions.ArgumentException("A tab with this name already exists.");
            _tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            // Revit also throws when the tab already holds a panel of the same name, but this stub
            // accepts duplicate panel names.
            if (!_tabs.Contains(tabName)) throw new Exceptions.ArgumentException("No tab with this name exists.");
            var panel = new RibbonPanel(tabName, panelName);
            _panels.Add(panel);
            return panel;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName)
        {
            if (!_tabs.Contains(tabName)) throw new Exceptions.ArgumentException("No tab with this name exists.");
            return _panels.Where(p => p.TabName == tabName).ToList();
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : ApplicationException
    {
        public ArgumentException(string message) : base(message) { }
    }
}
