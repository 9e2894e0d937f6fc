/*
 * Implements IDispatcher by queueing actions on the UI thread through MVVM Light's
 * DispatcherHelper, which runs them at once when the caller is already on the UI thread.
 */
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

        public Task InvokeAsync(Action toExecute)
        {
            // Continuations run asynchronously, so code awaiting this task does not resume inside
            // the UI callback; an exception from the action faults the task instead of escaping on
            // the UI thread.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                try
                {
                    toExecute();
                    tcs.TrySetResult(true);
                }
                catch (Exception e)
                {
                    tcs.TrySetException(e);
                }
            });

            return tcs.Task;
        }


        /*
         * http://stackoverflow.com/questions/1387624/waiting-until-action-is-done-in-ui-thread
         */
        public Task WaitForCompletion()
        {
            // Queues a no-op, so completion means UI work queued earlier has already run.
            var tcs = new TaskCompletionSource<bool>();

            DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                tcs.TrySetResult(true);
            });

            return tcs.Task;
        }

    }
}
