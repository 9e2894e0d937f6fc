namespace App.ViewModel
{
    /// <summary>
    /// The alarm list as the Android screens use it.
    /// </summary>
    public class AndroidAlarmListViewModel : AlarmListViewModel
    {
    }
}
