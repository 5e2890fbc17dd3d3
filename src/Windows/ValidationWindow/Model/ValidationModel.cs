/*
 * Holds the validation components and an optional Revit document, and runs, looks up and exports
 * them. RunAll and Run reset a component before checking it, so Result and Log describe only the
 * latest check. Components are found by their Description, which both Run and the log window
 * lookup use as key, and SaveResults sends all components with the document to the Excel export.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using TELTAFEN.Extensions;
using TELTAFEN.Helpers.Excel;
using TELTAFEN.Windows.LogWindow;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TELTAFEN.Validation;

namespace TELTAFEN.Windows.ValidationWindow.Model
{
    class ValidationModel
    {
        public ObservableCollection<ValidationComponent> Components { get; private set; }

        /// <summary>
        /// Null when built without a document; ChoosePath then proposes a name without a title.
        /// </summary>
        Document Doc { get; }

        private ExternalCommandData CommandData { get; set; }
        private string Message { get; set; }
        private ElementSet Elements { get; set; }

        /// <summary>
        /// This constructor leaves Components null.
        /// </summary>
        public ValidationModel()
        {
        }

        public ValidationModel(IEnumerable<ValidationComponent> components)
        {
            // Components is a new collection over the given sequence; the component objects
            // themselves are shared with the caller.
            Components = new ObservableCollection<ValidationComponent>(components);
        }

        public ValidationModel(IEnumerable<ValidationComponent> components, Document doc)
        {
            Components = new ObservableCollection<ValidationComponent>(components);
            Doc = doc;
        }

        public void RunAll()
        {
            foreach (var component in Components)
            {
                // Reset restores a true Result, an empty log and a new FuckUps dictionary, so a
                // Check that only writes on failure does not carry over an earlier failure.
                component.Reset();
                component.Check();
            }
        }

        /// <summary>
        /// Returns null when the dialog is cancelled, answered No or aborted; otherwise the full
        /// path of the chosen file. The default name comes from Doc's title, e.g. House gives
        /// House_Валидация, or is _Валидация without a Doc.
        /// </summary>
        private FileInfo ChoosePath()
        {
            DialogResult[] noSaveResults = { DialogResult.Cancel, DialogResult.No, DialogResult.Abort };

            var docName = Doc?.Title;
            var saveDialog = new SaveFileDialog();
            saveDialog.Filter = @"Файлы эксель(*.xlsx)|*.xlsx";
            saveDialog.FileName = docName + "_Валидация";
            var result = saveDialog.ShowDialog();
            if (noSaveResults.Contains(result))
                return null;
            var path = Path.GetFullPath(saveDialog.FileName);
            var fileInfo = new FileInfo(path);
            return fileInfo;
        }

        public void Run(string componentDescription)
        {
            // With duplicate descriptions only the first component is checked; an unknown
            // description does nothing.
            var component = Components.FirstOrDefault(c => c.Description == componentDescription);
            component?.Reset();
            component?.Check();
        }

        public LogWindow.LogWindow GetLogWindow(string description)
        {
            var component = Components.FirstOrDefault(c => c.Description == description);
            // The log window shows the component's Log, titled with its Description.
            return component == null ? null : new LogWindow.LogWindow(component.Log, component.Description);
        }
        
        /// <summary>
        /// The dialog opens on every save; when it is cancelled nothing is exported.
        /// </summary>
        public void SaveResults()
        {
            var pathInfo = ChoosePath();
            if (pathInfo != null)
                ExcelHelperEPP.ExportValidationResult(Components, Doc, pathInfo);
        }
    }
}
