/*
 * Code-behind for a WPF user control whose constructor only loads its XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvmeVia.WpfTools
{
    public partial class UpdateAvailableButton : UserControl
    {

        public UpdateAvailableButton()
        {
            InitializeComponent();
        }
    }
}
