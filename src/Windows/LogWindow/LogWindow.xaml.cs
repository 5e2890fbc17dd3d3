/*
 * Window that shows a text log, putting the text into the Log control and the given title into the
 * caption.
 */
using System.Windows;

namespace TELTAFEN.Windows.LogWindow
{
    /// <summary>
    /// Логика взаимодействия для LogWindow.xaml
    /// </summary>
    public partial class LogWindow
    {
        public LogWindow(string textLog, string title)
        {
            InitializeComponent();
            Log.Text = textLog;
            Title = title;
        }
    }
}
