/*
 * Lets code ask an object to raise its CanExecuteChanged notification on demand.
 */
namespace EvmeVia.WpfTools
{
    public interface ICanRaiseCanExecuteChanged
    {
        void RaiseCanExecuteChanged();
    }
}
