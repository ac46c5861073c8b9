using System.Windows;
using System.Windows.Controls;

namespace EvmeVia.WpfTools
{
    /// <summary>
    /// Interaction logic for EvmeViaLogoBW.xaml
    /// </summary>
    public partial class EvmeViaLogoBW : UserControl
    {
        /// <summary>
        /// Loads the vector paths declared in the markup. The class has no behaviour beyond that.
        /// </summary>
        public EvmeViaLogoBW()
        {
            InitializeComponent();
        }
    }
}
