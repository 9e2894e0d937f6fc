/*
 * Base class for hub pages that holds a collection of section view models and tracks the selected
 * one. A subclass's OnCurrentSectionChanged runs only when Set reports that CurrentSection
 * actually changed. Two commands send the user to the login settings and to the page registered as
 * "Settings". Activate and Deactivate are empty hooks for subclasses to override.
 */
using System.Collections.ObjectModel;
using DataModel.Model;
using DataModel.ViewModel;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;

namespace App.ViewModel
{
    public abstract class BaseHubViewModel : BaseViewModel, App.Navigation.INavigable
    {
        public ObservableCollection<BaseSectionViewModel> Sections { get; set; }

        private BaseSectionViewModel _CurrentSection;
        public BaseSectionViewModel CurrentSection
        {
            get { return _CurrentSection; }
            // Assigning the section that is already current does not call OnCurrentSectionChanged.
            set { if (Set(ref _CurrentSection, value)) { OnCurrentSectionChanged(); }; }
        }

        public RelayCommand OpenSettingsCommand { get; set; }

        public RelayCommand LoginCommand { get; set; }

        public BaseHubViewModel() : base()
        {
            Sections = new ObservableCollection<BaseSectionViewModel>();
            OpenSettingsCommand = new RelayCommand(OnOpenSettingsCommand);
            LoginCommand = new RelayCommand(OnLoginCommand);
        }

        private void OnLoginCommand()
        {
            App.DataContext.LoginService.HandleChangeLoginSettings();
        }

        private void OnOpenSettingsCommand()
        {
            // The navigation service is resolved from the locator each time the command runs, so
            // it must be registered by then.
            ServiceLocator.Current.GetInstance<GalaSoft.MvvmLight.Views.INavigationService>().NavigateTo("Settings");
        }

        /// <summary>
        /// called when activated
        /// </summary>
        public virtual void Activate(object parameter) { }

        /// <summary>
        /// called when deactivated
        /// </summary>
        public virtual void Deactivate() {}

        public abstract void OnCurrentSectionChanged();

        /// <summary>
        /// Returns true for any set of types, including an empty one.
        /// </summary>
        public bool IsSectionInView(params System.Type[] sections)
        {
            return true;
        }
    }
}
