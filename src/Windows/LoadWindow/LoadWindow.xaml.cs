/*
 * ShowAsync calls Show synchronously and awaits nothing, so the task it returns is already
 * complete when the window appears.
 */
using System.Threading.Tasks;

namespace TELTAFEN.Windows.LoadWindow
{
    /// <summary>
    /// Логика взаимодействия для LoadWindow.xaml
    /// </summary>
    public partial class LoadWindow
    {
        public LoadWindow()
        {
            InitializeComponent();
        }
        
        public async Task ShowAsync()
        {
            Show();
        }
    }
}
