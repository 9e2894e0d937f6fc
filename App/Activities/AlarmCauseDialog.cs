using System.Collections.Generic;
using Android.App;
using Android.OS;
using App.DataContext;
using App.ViewModel;
using CommonServiceLocator;
using DataLibrary.DataContext;

namespace App.Activities
{
    /// <summary>
    /// Lists the causes; the one picked is assigned to the selected alarms.
    /// </summary>
    public class AlarmCauseDialog : DialogFragment
    {
        private readonly AndroidAlarmListViewModel alarmListViewModel;

        public List<string> Causes { get; } = new List<string>();

        /// <summary>
        /// For Android, which recreates the dialog with this constructor: the alarm list's view model and the causes it lists.
        /// </summary>
        public AlarmCauseDialog() : this(App.Locator.AlarmListViewModel)
        {
            // Requires the registered IDataService to be AppData, or the cast yields null. These
            // causes are the untranslated strings, unlike the list AlarmFragment fills.
            Causes.AddRange((ServiceLocator.Current.GetInstance<IDataService>() as AppData).Causes);
        }

        public AlarmCauseDialog(AndroidAlarmListViewModel viewModel)
        {
            alarmListViewModel = viewModel;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            // args.Which indexes Causes, so the list must keep the order of the array shown. The
            // string assigned is the text as listed, which may be translated.
            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.selectCause)
                .SetItems(Causes.ToArray(), (sender, args) => alarmListViewModel.AssignCauseCommand.Execute(Causes[args.Which]))
                .Create();
        }
    }
}
