/*
 * Builds the check window's tabs from the view model's commands and recolours them after a full
 * run. The Revit constructor creates the view model, subscribes to its PropertyChanged and sets it
 * as DataContext before AddCheckPoints, which reads the commands back from DataContext. Each
 * command gets a name label, an info button with its Description as tooltip, and a result button
 * named after the command's class. After RunFullCheck the view model raises PropertyChanged, and
 * the handler finds each result button by that class name to colour it and updates the summary
 * label.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using TELTAFEN.Extensions;
using TELTAFEN.Windows.CheckWindow.ViewModel;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Button = System.Windows.Controls.Button;
using TabControl = System.Windows.Controls.TabControl;
using Color = System.Windows.Media.Color;

namespace TELTAFEN.Windows.CheckWindow.View
{
    /// <summary>
    /// Логика взаимодействия для TELTAFENMainWindow.xaml
    /// </summary>
    public partial class TELTAFENMainWindow
    {
        private ExternalCommandData _commandData;
        private string _message;
        private ElementSet _elements;

        private TELTAFENMainWindowViewModel _dataContext;
        /// <summary>
        /// This constructor only loads the XAML; there is no data context and no tabs are built.
        /// </summary>
        internal TELTAFENMainWindow(IList<TELTAFENCommand> allCmds)
        {
            InitializeComponent();
        }

        public TELTAFENMainWindow(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            InitializeComponent();
            _dataContext = new TELTAFENMainWindowViewModel(commandData, ref message, elements);
            // The view model raises PropertyChanged once inside its own constructor, before this
            // subscription, so the handler first runs after a full check.
            _dataContext.PropertyChanged += DataContext_ModelChanged;
            DataContext = _dataContext;
            AddCheckPoints();
            
        }

        private void DataContext_ModelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any property change recolours every result button and rewrites the score, whatever
            // the property name.
            var commands = (DataContext as TELTAFENMainWindowViewModel).Commands;

            foreach (var c in commands)
                ColorResButton(c);
            ShowResOnWindow((DataContext as TELTAFENMainWindowViewModel).Commands);
        }
        private void AddCheckPoints()
        {
            TabControl tc = Concept;
            var tabItems = new List<TabItem>();

            // Tabs follow the alphabetical order of TabItemName; GroupBy keeps the order in which
            // keys first appear, so the groups come out sorted.
            var listGroup = (DataContext as TELTAFENMainWindowViewModel).Commands
                                                               .OrderBy(it => it.TabItemName)
                                                               .GroupBy(x => x.TabItemName)
                                                               .ToList();
            foreach (var groupTabByVolume in listGroup)
            {
                var key = groupTabByVolume.Key;
                var tabItem = new TabItem();
                tabItem.Header = key;
                tabItems.Add(tabItem);

                var scrollViewer = new ScrollViewer()
                                       {
                                           VerticalScrollBarVisibility = ScrollBarVisibility.Visible
                                       };
                tabItem.Content = scrollViewer;

                var panel = new StackPanel();
                scrollViewer.Content = panel;

                var listCommands = groupTabByVolume.ToList();

                // Groups inside a tab appear in the order of their first command, and commands
                // keep the numeric order from CollectAll because OrderBy is stable.
                var listGroupTeltafenTypedCommands = listCommands.GroupBy(x => x.GroupName)
                                                                .ToList();

                foreach (var groupCmds in listGroupTeltafenTypedCommands)
                {
                    var stackPanel = new StackPanel();
                    panel.Children.Add(stackPanel);
                    var groupName = groupCmds.Key;

                    var labelofgroup = new Label()
                    {
                        Style = FindResource("labelOfPoints") as Style,
                        Content = groupName
                    };
                    stackPanel.Children.Add(labelofgroup);
                    var cmds = groupCmds.ToList();
                    foreach (var cmd in cmds)

                    {
                        var dp = new DockPanel()
                                     {
                                         Style = FindResource("dpCheckPoint") as Style,
                                     };
                        stackPanel.Children.Add(dp);
                        var lb = new Label()
                                     {
                                         Style = FindResource("checkPointNameLabel") as Style,
                                         Content = cmd.Name,
                                     };
                        dp.Children.Add(lb);

                        var dpTwoButts = new DockPanel()
                                             {
                                                 Style = FindResource("dpTwoButtons") as Style,
                                             };
                        dp.Children.Add(dpTwoButts);

                        var butInfo = new Button()
                                          {
                                              Style = FindResource("infoButton") as Style,
                                              Content = "i",
                                              ToolTip = cmd.Description
                                          };
                        dpTwoButts.Children.Add(butInfo);

                        var buttonRes = new Button()
                                            {
                                                Style = FindResource("resButton") as Style,
                                            };
                        // The class name is the key that GetLogWindow and ColorResButton use to
                        // find this command again.
                        buttonRes.Name = cmd.GetType().Name;
                        // Clicking opens the log window of the command whose class name matches
                        // this button's Name.
                        buttonRes.Click += _dataContext.ShowLog;
                        dpTwoButts.Children.Add(buttonRes);
                    }
                }
            }

            // Tabs go in through ItemsSource, which ColorResButton reads back to search each tab's
            // content.
            tc.ItemsSource = tabItems;
        }

        private void ShowResOnWindow(IList<TELTAFENCommand> listSOLMEREN)
        {
            var checkedCount = listSOLMEREN.Where(it => it.IsValid).Count();
            // A share above 0.75 is blue, otherwise red; e.g. 8 of 10 gives 0.8 and blue, 3 of 4
            // gives exactly 0.75 and red. With no commands 0/0 is NaN, which is not above 0.75, so
            // the label shows red "Результат 0/0".
            double per = (double)checkedCount / listSOLMEREN.Count;
            if (per > 0.75)
            {
                Result.Foreground = new SolidColorBrush(Color.FromRgb(0, 102, 185));
            }
            else
            {
                Result.Foreground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
            }

            Result.Visibility = Visibility.Visible;
            Result.Content = $"Результат {checkedCount}/{listSOLMEREN.Count}";
            
        }

        private void ColorResButton(TELTAFENCommand solmeren)
        {
            var isValid = solmeren.IsValid;
            var listLogTxt = solmeren.Logs;
            var nameType = solmeren.GetType().Name;

            Button button = null;
            // The tab control is looked up by its name Concept among the window's descendants.
            var listParent = this.FindChildren<DependencyObject>().ToList().Where(d => d is System.Windows.Controls.TabControl &&
                                                                                 (d as System.Windows.Controls.TabControl).Name == "Concept"
                                                                              ).ToList();
            var itemSouce = (listParent.FirstOrDefault() as System.Windows.Controls.TabControl).ItemsSource;
            // Every tab is searched; tabs without the button are skipped, and a tab holding it
            // gets green for a valid command or red otherwise.
            foreach (TabItem item in itemSouce)
            {

                button = (item.Content as System.Windows.DependencyObject).FindChildren<System.Windows.Controls.Button>()
                                                          ?.Where(b => b.Name == nameType)
                                                           .FirstOrDefault();
                if (button is null)
                    continue;
                if (solmeren.IsValid)
                {
                    button.Background = new SolidColorBrush(Color.FromRgb(139, 253, 185));
                }
                else
                {
                    button.Background = new SolidColorBrush(Color.FromRgb(253, 139, 139));
                }
                   
            }
        }

        public void RunFullCheck(object sender, RoutedEventArgs e)
        {
            _dataContext.RunFullCheck(sender, e);
            // Activate brings the window back to the front after the dialogs that RunAll opens.
            Activate();
        }

        public void ShowLog(object sender, RoutedEventArgs e) => _dataContext.ShowLog(sender, e);
    }
}
