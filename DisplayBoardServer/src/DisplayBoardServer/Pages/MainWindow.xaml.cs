using System.Windows;

namespace DisplayBoardServer.Pages
{
    /// <summary>
    /// Shows the application log and the unhandled exceptions.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            Log.AddLogSource(((App) Application.Current).AppLog);
        }
    }
}
