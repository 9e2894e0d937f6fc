/*
 * Runs each action at once on the calling thread and returns completed tasks, so nothing is
 * marshalled to a UI thread.
 */
using DataLibrary.DataContext;
using System;
using System.Threading.Tasks;

namespace App.DesignContext
{
    public class DesignDispatcher : IDispatcher
    {
        public void Invoke(Action toExecute)
        {
            toExecute();
        }

        public Task InvokeAsync(Action toExecute)
        {
            toExecute();
            return Task.Delay(0);
        }

        public Task WaitForCompletion()
        {
            return Task.Delay(0);
        }
    }
}
