using System.Windows;
using System.Windows.Controls;

namespace EvmeVia.WpfTools
{
    /// <summary>
    /// Interaction logic for EvmeViaLogo.xaml
    /// </summary>
    public partial class EvmeViaLogo : UserControl
    {
        /// <summary>
        /// Loads the vector paths declared in the markup. The class has no behaviour beyond that.
        /// </summary>
        public EvmeViaLogo()
        {
            InitializeComponent();
        }
    }
}
