/*
 * Finds every TELTAFENCommand subclass by reflection, runs them against the Revit command context
 * and exports their results. CollectAll fills the command list once, in the Revit constructor.
 * RunAll asks whether to show logs, executes every command in list order, then asks for an Excel
 * path and passes it to the Excel export and to five JSON saves of radiator and basket
 * collections. Run looks a single command up by its Name and GetLogWindow by its class name.
 */
using TELTAFEN.Extensions;
using TELTAFEN.Helpers.Excel;
using TELTAFEN.Helpers.Savers;
using TELTAFEN.Interfaces;
using TELTAFEN.Windows.LogWindow;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Forms = System.Windows.Forms;

namespace TELTAFEN.Windows.CheckWindow.Model
{
    class TELTAFENMainModel : ICommandCollector, ICommandRunner
    {

        private ObservableCollection<TELTAFENCommand> _commands;

        private ExternalCommandData _commandData;
        private string _message;
        private ElementSet _elements;

        public ObservableCollection<TELTAFENCommand> Commands => _commands;

        /// <summary>
        /// With this constructor no commands are collected, so Commands stays null.
        /// </summary>
        public TELTAFENMainModel()
        {
        }

        public TELTAFENMainModel(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _commandData = commandData;
            // Only the current text is kept; commands that change the message through ref _message
            // change this field, not the caller's variable.
            _message = message;
            _elements = elements;
            _commands = new ObservableCollection<TELTAFENCommand>(CollectAll());
        }

        /// <summary>
        /// Creates one instance of every subclass of TELTAFENCommand in the same assembly. Each
        /// subclass must be concrete and have a public parameterless constructor, or the invoke
        /// fails.
        /// </summary>
        public List<TELTAFENCommand> CollectAll()
        {
            var baseType = typeof(TELTAFENCommand);
            var types = Assembly.GetAssembly(baseType).GetTypes()
                .Where(t => t.IsSubclassOf(baseType))
                .ToList();
            var result = new List<TELTAFENCommand>();

            foreach (var type in types)
            {
                result.Add(type.GetConstructor(new Type[0]).Invoke(null) as TELTAFENCommand);
            }

            // Commands are ordered by the integer before the first dot of their Name, e.g.
            // "12.Walls" sorts as 12 and after "3.Roof"; a Name without such a prefix makes
            // int.Parse throw.
            return result.OrderBy(c=>int.Parse(c.Name.Split('.')[0])).ToList();
        }

        public void RunAll()
        {
            var td = new TaskDialog("Вывод лога");
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Показывать лог команд");
            td.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "Не показывать лог команд");
            // The answer sets SilentMode on all commands at once; closing the dialog any other way
            // counts as not showing the log.
            if (td.Show() == TaskDialogResult.CommandLink1)
                _commands.ToList().ForEach(c => c.SilentMode = false);
            else
                _commands.ToList().ForEach(c => c.SilentMode = true);


            foreach (var command in _commands)
            {
                command.Execute(_commandData, ref _message, _elements);
            }
            // The save path is asked for only after every command has run; cancelling the dialog
            // skips both the Excel and the JSON output.
            var pathInfo = ChoosePath(_commandData.Application.ActiveUIDocument.Document);
            if (pathInfo != null)
            {
                ExcelHelperEPP.ExportCommandsResult(_commands,
                _commandData.Application.ActiveUIDocument.Document,
                pathInfo);

                JSONSaver.SaveJSON(Helpers.Collector.RoomModelCollector.Collection, pathInfo, "Жилые радиаторы");
                JSONSaver.SaveJSON(Helpers.Collector.PPAndRetailRoomModelCollector.CollectionPP, pathInfo, "МОП радиаторы");
                JSONSaver.SaveJSON(Helpers.Collector.PPAndRetailRoomModelCollector.CollectionRetail, pathInfo, "Коммерция радиаторы");
                JSONSaver.SaveJSON(Helpers.Collector.BasketModelCollector.Collection, pathInfo, "Жилые корзины");
                JSONSaver.SaveJSON(Helpers.Collector.RetailBasketModelCollector.Collection, pathInfo, "Коммерция корзины");
            }
        }

        private FileInfo ChoosePath(Document doc)
        {
            // Any of these answers means the user declined to save, and null is returned.
            Forms.DialogResult[] noSaveResults = { Forms.DialogResult.Cancel, Forms.DialogResult.No, Forms.DialogResult.Abort };

            var docName = doc.Title;
            var saveDialog = new Forms.SaveFileDialog();
            saveDialog.Filter = @"Файлы эксель(*.xlsx)|*.xlsx";
            // The proposed file name is the document title plus a suffix, e.g. House becomes
            // House_ПродуктовыеПроверки.
            saveDialog.FileName = docName + "_ПродуктовыеПроверки";
            var result = saveDialog.ShowDialog();
            if (noSaveResults.Contains(result))
                return null;
            var path = Path.GetFullPath(saveDialog.FileName);
            var fileInfo = new FileInfo(path);
            return fileInfo;
        }

        public void Run(string nameCommand)
        {
            // An unknown name does nothing, since the null-conditional call skips Execute.
            _commands.FirstOrDefault(c => c.Name == nameCommand)?.Execute(_commandData, ref _message, _elements);
        }

        public LogWindow.LogWindow GetLogWindow(string commandName)
        {
            // Matched by class name, not by Name, because the window's result buttons carry the
            // command's class name.
            var command = _commands.FirstOrDefault(c => c.GetType().Name == commandName);

            return command == null ? null : new LogWindow.LogWindow(command.GetLogProject(), command.Name);
        }


    }
}
