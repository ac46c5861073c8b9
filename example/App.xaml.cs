using System.Windows;

namespace EvmeVia.WpfTools.Example
{
    public partial class App : Application
    {
    }
}
