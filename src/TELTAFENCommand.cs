using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using TELTAFEN.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TELTAFEN
{
    abstract class TELTAFENCommand : IExternalCommand
    {
        private UIApplication _uiApp;
        private UIDocument _uiDoc;
        private Document _doc;
        private Autodesk.Revit.DB.View _view;

        private int _allCheckableCount;
        private int _notValidCheckableCount;
        private double _validPercent;

        private bool _isValid;
        private double _workTime;
        private bool _silentMode;

        private string _name;
        private string _groupName;
        private string _tabItemName;
        private string _description;

        private List<LogModel> _logs;
        private List<Document> _docs;
        private List<ElementId> _failureIds;

        public int AllCheckableCount { get => _allCheckableCount; protected set => _allCheckableCount = value; }
        public int NotValidCheckableCount { get => _notValidCheckableCount; protected set => _notValidCheckableCount = value; }
        public double ValidPercent { get => _validPercent; }
        public bool IsValid { get => _isValid; }

        public string Name { get => _name; }
        public string GroupName { get => _groupName; }
        public string TabItemName { get => _tabItemName; }
        public string Description { get => _description; }
        public List<LogModel> Logs { get => _logs; }
        protected List<Document> Docs { get => _docs; }
        protected List<ElementId> FailureIds { get => _failureIds; }
        protected UIDocument UIDoc { get => _uiDoc; }
        protected double WorkTime { get => _workTime; }
        public bool SilentMode { get => _silentMode; set => _silentMode = value; }

        protected TELTAFENCommand(string name, string groupName, string tabItemName, string description)
        {
            _name = name;
            _groupName = groupName;
            _tabItemName = tabItemName;
            _description = description;
            _allCheckableCount = 0;
            _notValidCheckableCount = 0;
            CreateNewLists();
        }
        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Start();

                _uiApp = commandData.Application;
                _uiDoc = _uiApp.ActiveUIDocument;
                _doc = _uiDoc.Document;
                _view = _doc.ActiveView;

                CreateNewLists();

                _isValid = Exec(_uiDoc, _doc);

                stopWatch.Stop();

                if (!_silentMode) UserDialog(stopWatch);
            }
            catch (Exception e)
            {
                message = e.Message;
                return Result.Failed;
            }

            return Result.Succeeded;
        }

        protected abstract bool Exec(UIDocument uiDoc, Document doc);
        protected virtual void UserDialog(Stopwatch stopW)
        {
#if  Release2X || Release2024
            TaskDialog dlg;
            string time = $"Время работы - {stopW.ElapsedMilliseconds} мс.\n";
            if (IsValid)
            {
                dlg = new TaskDialog("Успех");
                if (Logs.Last().LogReport != "")
                {
                    dlg.ExpandedContent = Logs.Last().LogReport;
                    dlg.MainInstruction = time + Logs.Last().LogReport;
                }
                else dlg.MainInstruction = time + Logs.Last().LogReport;
            }
            else
            {
                dlg = new TaskDialog("Неудача");
                dlg.ExpandedContent = Logs.Last().LogReport;
                dlg.MainInstruction = time + Logs.Last().LogReport;
            }
            if (Logs.Last().LogReport != "")
            {
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Скопировать id элементов через ;");
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Скопировать лог в буфер обмена.");
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink3, "Сохранить лог в файл.");
                dlg.AddCommandLink(TaskDialogCommandLinkId.CommandLink4, "Выделить проблемные элементы.");
            }
            switch (dlg.Show())
            {
                case TaskDialogResult.CommandLink1:
                    SaveIdsToClipboard();
                    break;
                case TaskDialogResult.CommandLink2:
                    System.Windows.Clipboard.SetText(string.Join("\n", Logs.Select(l => l.LogProject)));
                    break;
                case TaskDialogResult.CommandLink3:
                    SaveFileDialog dlgSaveFile = new SaveFileDialog();
                    dlgSaveFile.Filter = "Text Files | *.txt";
                    dlgSaveFile.DefaultExt = "txt";
                    dlgSaveFile.FileName = "log";
                    dlgSaveFile.InitialDirectory = @"C:\Users\" + System.Environment.UserName + @"\Desktop";
                    if (dlgSaveFile.ShowDialog() == DialogResult.OK)
                    {
                        using (System.IO.FileStream fs =
                            new System.IO.FileStream(
                                dlgSaveFile.FileName,
                                System.IO.FileMode.Create,
                                System.IO.FileAccess.Write)
                            )
                        {
                            using (System.IO.StreamWriter sw = new System.IO.StreamWriter(fs))
                            {
                                sw.WriteLine(Logs.Last().LogReport);
                            }
                        }
                    }
                    break;
                case TaskDialogResult.CommandLink4:
                    UIDoc.Selection.SetElementIds(FailureIds);
                    break;
            }
#endif
        }

        protected void AddLogs(IEnumerable<LogModel> logs) => _logs = logs.ToList();

        protected void AddLog(LogModel log) => _logs.Add(log);

        protected bool AddFailureId(ElementId elementId)
        {
            if (_failureIds.Select(e => e.IntegerValue).Contains(elementId.IntegerValue)) return false;
            _failureIds.Add(elementId);
            return true;
        }

        public string GetLogProject() => string.Join("\n", Logs.Select(l => l.LogProject));

        public string GetLogReport() => string.Join("\n", Logs.Select(l => l.LogReport));

        protected void SaveIdsToClipboard() => System.Windows.Forms.Clipboard.SetText(string.Join(";", _failureIds.Select(i => i.IntegerValue)));

        private void CreateNewLists()
        {
            _logs = new List<LogModel>();
            _docs = new List<Document>();
            _failureIds = new List<ElementId>();
        }
    }
}
