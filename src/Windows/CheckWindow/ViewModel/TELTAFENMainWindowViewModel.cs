/*
 * Connects the check window to TELTAFENMainModel: it exposes the model's commands, forwards
 * full-check and log requests, and raises PropertyChanged for Commands after each full run so the
 * window can recolour.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using TELTAFEN.Windows.CheckWindow.Model;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace TELTAFEN.Windows.CheckWindow.ViewModel
{
    class TELTAFENMainWindowViewModel : INotifyPropertyChanged
    {
        private TELTAFENMainModel _model;

        public event PropertyChangedEventHandler PropertyChanged;

        public TELTAFENMainWindowViewModel() => _model = new TELTAFENMainModel();

        public ObservableCollection<TELTAFENCommand> Commands => _model.Commands;

        public TELTAFENMainWindowViewModel(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            _model = new TELTAFENMainModel(commandData, ref message, elements);
            // No handler can be attached yet inside the constructor, so this notification reaches
            // no one.
            OnPropertyChanged(nameof(Commands));
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RunFullCheck(object sender, RoutedEventArgs e)
        {
            _model.RunAll();
            OnPropertyChanged(nameof(Commands));
        }

        public void ShowLog(object sender, RoutedEventArgs e)
        {
            // The button's Name holds a command class name, which the model matches to find the
            // log; no match opens nothing.
            var commandTypeName = (sender as Button).Name;
            var logWindow = _model.GetLogWindow(commandTypeName);
            logWindow?.Show();
        }
    }
}
