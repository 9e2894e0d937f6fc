/*
 * Implements the cause-selection, login and status-bar services with no user interface: the cause
 * dialog echoes the alarm text back as the chosen cause, the login dialog always reports success,
 * and the loading and message methods do nothing.
 */
using App.Services;
using System;
using System.Threading.Tasks;

namespace App.DesignContext
{
    public class DesignDialogService : ISelectCauseDialogService,ILoginDialogService, IStatusBarService
    {
        public Task<string> ShowCauseRequestDialog(string alarmText)
        {
            return Task.FromResult(alarmText);
        }

        public Task<bool> ShowLoginDialog()
        {
            // Always true, so HandleChangeLoginSettings navigates to the startup page whenever
            // this service is in use.
            return Task.FromResult(true);
        }

        public void ShowLoadingAfter(TimeSpan span)
        {
            
        }

        public void ShowLoading()
        {
            
        }

        public void HideLoading()
        {
            
        }


        public void ShowLoadingMessage(string text)
        {
            
        }

        public void ShowMessage(string text)
        {
            
        }

        public void ShowMessageFor(string text, TimeSpan span)
        {
            
        }

        public void HideMessage()
        {
            
        }
    }
}
