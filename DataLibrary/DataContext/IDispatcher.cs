/*
 * Runs actions synchronously or awaitably and lets callers await completion of dispatched work.
 */
using System;
using System.Threading.Tasks;

namespace DataLibrary.DataContext
{
    public interface IDispatcher
    {
        void Invoke(Action toExecute);
        Task InvokeAsync(Action toExecute);
        Task WaitForCompletion();
    }
}
