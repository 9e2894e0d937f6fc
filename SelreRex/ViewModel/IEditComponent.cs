/*
 * Exposes a changed flag, its reset, and the current value.
 */
using DataModel.Model;
namespace TorvoLia.ViewModel
{
    public interface IEditComponent
    {
        bool EditChanged { get; set; }
        void ClearChanged();
        YPAddressValue GetValue();
    }
}
