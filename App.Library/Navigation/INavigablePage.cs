/*
 * Public contract through which a page is told it has been activated with a parameter or
 * deactivated.
 */
namespace App.Navigation
{
    public interface INavigablePage
    {
        void SetActivated(object parameter);

        void SetDeactivated();
    }
}
