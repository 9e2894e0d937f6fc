/*
 * Runs message handlers on a dedicated long-running task fed by a blocking queue. Subclasses
 * supply HandleMessage and Close, and DispatchedWorker simply forwards each message to a given
 * delegate.
 */
using DataModel.Model;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace DataModel.Routing
{
    public class DispatchedWorker<T> : Worker<T> where T : IMessage
    {
        Func<T, Task> DispatchedAction;
        public DispatchedWorker(Router<T> router, Func<T, Task> dispatchedAction) : base(router, true)
        {
            DispatchedAction = dispatchedAction;
        }

        protected override Task HandleMessage(T message)
        {
            return DispatchedAction.Invoke(message);
        }

        protected override void Close()
        {

        }

    }
    public abstract class Worker<T> : Base, IDisposable where T : IMessage
    {
        protected Router<T> Router;
        BlockingCollection<T> WorkerQueue;
        bool DebugInfo;
        Task WorkTask;

        public Worker(Router<T> router, bool debugInfo = true)
        {
            Router = router;
            DebugInfo = debugInfo;
            WorkerQueue = new BlockingCollection<T>();
            WorkTask = null;
            // The task starts in the constructor, so the worker consumes messages as soon as it
            // exists.
            WorkTask = new Task(HandleWorkTask, null, TaskCreationOptions.LongRunning);
            WorkTask.Start();
        }

        protected abstract Task HandleMessage(T message);
        protected abstract void Close();

        void HandleWorkTask(object obj)
        {
            foreach (var message in WorkerQueue.GetConsumingEnumerable())
            {
                try
                {
                    // Waiting on each handler processes messages one at a time in queue order; a
                    // thrown exception skips only that message.
                    HandleMessage(message).Wait();
                }
                catch (Exception) { }
            }
        }

        public virtual bool QueueMessage(T message)
        {
            if (!WorkerQueue.IsAddingCompleted)
            {
                WorkerQueue.Add(message);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Close runs first, then the queue stops taking messages. The call then blocks until the
        /// messages already queued are handled and the loop ends.
        /// </summary>
        public void Dispose()
        {
            Close();
            WorkerQueue.CompleteAdding();
            WorkTask.Wait();
        }


    }
}
