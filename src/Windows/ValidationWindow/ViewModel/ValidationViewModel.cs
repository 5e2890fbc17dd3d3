/*
 * Passes the validation window's actions to ValidationModel: building it with or without a Revit
 * document, rerunning every check, opening a component's log by Description and saving results.
 * After a full run it raises PropertyChanged for Components.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TELTAFEN.Helpers.Excel;
using TELTAFEN.Validation;
using TELTAFEN.Windows.ValidationWindow.Model;
using Autodesk.Revit.UI;

namespace TELTAFEN.Windows.ValidationWindow.ViewModel
{
    class ValidationViewModel : INotifyPropertyChanged
    {
        private ValidationModel Model { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ValidationViewModel() => Model = new ValidationModel();

        public ObservableCollection<ValidationComponent> Components => Model.Components;

        public ValidationViewModel(IEnumerable<ValidationComponent> components)
        {
            Model = new ValidationModel(components);
            // No handler is attached yet inside the constructor, so this notification reaches no
            // one.
            OnPropertyChanged(nameof(Components));
        }

        public ValidationViewModel(IEnumerable<ValidationComponent> components, Autodesk.Revit.DB.Document doc)
        {
            Model = new ValidationModel(components, doc);
            OnPropertyChanged(nameof(Components));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RunFullCheck(object sender, RoutedEventArgs e)
        {
            Model.RunAll();
            // The collection object is unchanged by RunAll, so the view refreshes its list items
            // itself after calling this.
            OnPropertyChanged(nameof(Components));
        }

        public void ShowLog(object sender, RoutedEventArgs e)
        {
            // The sender must be a Button whose Tag holds a component's Description; otherwise
            // no log window opens.
            var desc = (sender as Button).Tag as string;
            var logWindow = Model.GetLogWindow(desc);
            logWindow?.Show();
        }

        /// <summary>
        /// The sender and event arguments are ignored; the model's dialog decides whether anything
        /// is saved.
        /// </summary>
        public void SaveResults(object sender, RoutedEventArgs e) => Model.SaveResults();
    }
}
