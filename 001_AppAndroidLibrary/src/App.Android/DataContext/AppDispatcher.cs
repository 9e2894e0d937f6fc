using DataLibrary.DataContext;
using GalaSoft.MvvmLight.Threading;
using System;
using System.Threading.Tasks;

namespace App.DataContext
{
    public class AppDispatcher : IDispatcher
    {
        public void Invoke(Action toExecute)
        {
            DispatcherHelper.CheckBeginInvokeOnUI(toExecute);
        }

        public async Task InvokeAsync(Action toExecute)
        {
            await Task.Run(toExecute);
        }


        /*
         * http://stackoverflow.com/questions/1387624/waiting-until-action-is-done-in-ui-thread
         */
        public Task WaitForCompletion()
        {
            var tcs = new TaskCompletionSource<bool>();

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                tcs.TrySetResult(true);
            });

            return tcs.Task;
        }

    }
}
