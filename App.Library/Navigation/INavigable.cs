/*
 * Internal contract for an object that is activated with a parameter and later deactivated.
 */
namespace App.Navigation
{
    interface INavigable
    {
        void Activate(object parameter);

        void Deactivate();
    }
}
