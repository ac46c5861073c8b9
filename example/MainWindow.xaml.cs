using System.Windows;

namespace EvmeVia.WpfTools.Example
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The host's part: each command only shows in the window that it ran.
            setting.OnCommand = new ReportCommand(status, "OnCommand ran.");
            setting.OffCommand = new ReportCommand(status, "OffCommand ran.");
            update.OpenReleaseNotesCommand = new ReportCommand(status, "OpenReleaseNotesCommand ran.");
        }
    }
}
