/*
 * Builds the app's dependency container: the constructor makes SimpleIoc the CommonServiceLocator
 * provider and registers each service and view-model, and the properties resolve instances from
 * ServiceLocator.Current. The locator must therefore be constructed before any of its properties
 * is read. Android classes are bound to the shared interfaces, so view-models in shared code get
 * the platform services through their constructors.
 */
using App.DataContext;
using App.Services;
using CommonServiceLocator;
using DataLibrary.DataContext;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Views;
using SelreRex.Messaging;
using SelreRex.ViewModel;
using SelreRex.YPClient;

namespace App.ViewModel
{
    /// <summary>
    /// The composition root: registers the services and view-models the app resolves, one instance per key.
    /// </summary>
    public class ViewModelLocator
    {
        public ViewModelLocator()
        {
            // Set first: every property reads ServiceLocator.Current, which has no container until
            // this provider is set.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            SimpleIoc.Default.Register<WebContext>();
            SimpleIoc.Default.Register<NotificationWrapper>();
            // Interface-to-class registrations: asking for the first type yields an instance of
            // the second.
            SimpleIoc.Default.Register<IDataService, AppData>();
            SimpleIoc.Default.Register<IDispatcher, AppDispatcher>();
            SimpleIoc.Default.Register<MessageRouter>();
            SimpleIoc.Default.Register<LoginService>();
            SimpleIoc.Default.Register<IStatusBarService, AndroidStatusBarService>();
            SimpleIoc.Default.Register<ISelectCauseDialogService, AndroidSelectCauseDialogService>();
            SimpleIoc.Default.Register<ILoginDialogService, AndroidLoginDialogService>();
            SimpleIoc.Default.Register<INavigationService, AndroidNavigationService>();

            SimpleIoc.Default.Register<LoginViewModel>();
            SimpleIoc.Default.Register<AlarmViewModel>();
            SimpleIoc.Default.Register<AndroidAlarmListViewModel>();
            // A request for the base AlarmListViewModel is answered with the Android subclass.
            SimpleIoc.Default.Register<AlarmListViewModel, AndroidAlarmListViewModel>();
            SimpleIoc.Default.Register<LocationListViewModel>();
            SimpleIoc.Default.Register<LocationViewModel>();
            SimpleIoc.Default.Register<LocationImageViewModel>();
            SimpleIoc.Default.Register<LocationInfoViewModel>();
            SimpleIoc.Default.Register<YPScreenViewModel>();
            SimpleIoc.Default.Register<YPImageViewModel>();
        }

        public LoginService LogService => ServiceLocator.Current.GetInstance<LoginService>();

        public LoginViewModel Login => ServiceLocator.Current.GetInstance<LoginViewModel>();

        public AndroidAlarmListViewModel AlarmListViewModel => ServiceLocator.Current.GetInstance<AndroidAlarmListViewModel>();

        public LocationListViewModel LocationListViewModel => ServiceLocator.Current.GetInstance<LocationListViewModel>();
    }
}
