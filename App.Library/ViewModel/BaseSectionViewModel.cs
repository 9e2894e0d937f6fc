using System.Threading.Tasks;
using DataModel.ViewModel;
using App.Navigation;

namespace App.ViewModel
{
    /// <summary>
    /// a view model for hub sections
    /// </summary>
    abstract public class BaseSectionViewModel : BaseViewModel, IHubSection
    {
        abstract public bool HasHeader { get; }
        /// <summary>
        /// Falls back to the runtime type name, so a section with a header should override this for
        /// readable text.
        /// </summary>
        virtual public string HeaderText { get { return GetType().Name; } }

        private bool _IsManipulationEnabled;
        public bool IsManipulationEnabled
        {
            get
            {
                return _IsManipulationEnabled;
            }
            set
            {
                Set(ref _IsManipulationEnabled, value);
            }
        }

        /// <summary>
        /// HubSection needs to prepare stuff when section is about to be displayed
        /// </summary>
        /// <returns></returns>
        public virtual Task<bool> PrepareBeingShowed() { return Task.FromResult(true); }

    }
}
