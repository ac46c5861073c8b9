/*
 * Code-behind for a user control whose whole content comes from its XAML; the constructor only
 * loads that markup through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;


namespace EvmeVia.WpfTools
{
    /// <summary>
    /// Interaction logic for AccessLevelManagerTitleBarElement.xaml
    /// </summary>
    public partial class AccessLevelManagerTitleBarElement : UserControl
    {
        public AccessLevelManagerTitleBarElement()
        {
            InitializeComponent();
        }
    }
}
