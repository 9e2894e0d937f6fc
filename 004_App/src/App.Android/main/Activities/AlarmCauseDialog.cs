using System.Collections.Generic;
using Android.App;
using Android.OS;
using App.ViewModel;

namespace App.Activities
{
    /// <summary>
    /// Lists the causes; the one picked is assigned to the selected alarms.
    /// </summary>
    public class AlarmCauseDialog : DialogFragment
    {
        private readonly AndroidAlarmListViewModel alarmListViewModel;

        public List<string> Causes { get; } = new List<string>();

        public AlarmCauseDialog(AndroidAlarmListViewModel viewModel)
        {
            alarmListViewModel = viewModel;
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            return new AlertDialog.Builder(Activity)
                .SetTitle(Resource.String.selectCause)
                .SetItems(Causes.ToArray(), (sender, args) => alarmListViewModel.AssignCauseCommand.Execute(Causes[args.Which]))
                .Create();
        }
    }
}
