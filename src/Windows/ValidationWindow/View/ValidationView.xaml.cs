/*
 * WPF window for the validation components: each data constructor builds a ValidationViewModel,
 * sets it as DataContext and checks every component at once. Buttons call into the view model to
 * rerun all checks, open a component's log or save results, and OK closes the window.
 */
using TELTAFEN.Validation;
using TELTAFEN.Windows.LogWindow;
using TELTAFEN.Windows.ValidationWindow.View;
using TELTAFEN.Windows.ValidationWindow.ViewModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using Keys = System.Windows.Forms.Keys;

namespace TELTAFEN.Windows.ValidationWindow.View
{
    /// <summary>
    /// Логика взаимодействия для ValidationView.xaml
    /// </summary>
    public partial class ValidationView
    {
        private ExternalCommandData _commandData;
        private string _message;
        private ElementSet _elements;

        private ValidationViewModel _dataContext;

        public ValidationView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Without a document the saved file's proposed name has no title part.
        /// </summary>
        public ValidationView(IEnumerable<ValidationComponent> validationComponents)
        {
            InitializeComponent();
            _dataContext = new ValidationViewModel(validationComponents);
            DataContext = _dataContext;
            AddCheckPoints();
        }

        public ValidationView(IEnumerable<ValidationComponent> validationComponents, Document doc)
        {
            InitializeComponent();
            _dataContext = new ValidationViewModel(validationComponents, doc);
            DataContext = _dataContext;
            AddCheckPoints();
        }

        private void AddCheckPoints()
        {
            // Check runs here without Reset; base construction already resets each component.
            foreach (var vc in _dataContext.Components)
                vc.Check();
        }

        public void RunFullCheck(object sender, RoutedEventArgs e)
        {
            _dataContext.RunFullCheck(sender, e);
            // The components are the same objects, so their rows are rebuilt to show the new results.
            ComponentsList.Items.Refresh();
            // Activate brings the window back to the front after the check.
            Activate();
        }

        public void ShowLog(object sender, RoutedEventArgs e) => _dataContext.ShowLog(sender, e);

        /// <summary>
        /// Saving opens the file dialog, which may end with nothing exported.
        /// </summary>
        private void SaveResults(object sender, RoutedEventArgs e) => _dataContext.SaveResults(sender, e);

        private void OkButtonClick(object sender, RoutedEventArgs e) => Close();
    }


}
