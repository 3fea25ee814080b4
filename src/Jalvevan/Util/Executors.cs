using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace Jalvevan.Util
{
    /// <summary>
    /// Runs tasks off the calling thread.
    /// </summary>
    public static class Executors
    {
        public interface ICallable<T>
        {
            T Call();
        }

        public enum ShutdownMode
        {
            /// <summary>Tasks already queued still run after Shutdown.</summary>
            FinishAll
        }

        public interface IExecutor
        {
            /// <summary>
            /// Queues the task; the returned task completes with its result.
            /// </summary>
            Task<T> Submit<T>(ICallable<T> callable);

            /// <summary>
            /// Tasks queued and not yet started.
            /// </summary>
            int GetQueueSize();

            /// <summary>
            /// Accepts no more tasks; the thread ends once the queued ones have run.
            /// </summary>
            void Shutdown();
        }

        /// <summary>
        /// Runs the tasks one at a time, in the order submitted, on its own background thread. A
        /// task that throws is logged and the next one runs.
        /// </summary>
        public class SingleThreadExecutor : IExecutor
        {
            private readonly Queue<Action> queue = new Queue<Action>();
            private bool isShutdown;

            public SingleThreadExecutor(ShutdownMode mode)
            {
                var thread = new Thread(run);
                thread.IsBackground = true;
                thread.Name = "SingleThreadExecutor";
                thread.Start();
            }

            public Task<T> Submit<T>(ICallable<T> callable)
            {
                var completion = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
                lock (queue)
                {
                    if (isShutdown)
                    {
                        Debug.LogWarning("Executor is shut down; task dropped");
                        completion.SetCanceled();
                        return completion.Task;
                    }
                    queue.Enqueue(() =>
                    {
                        try
                        {
                            completion.SetResult(callable.Call());
                        }
                        catch (Exception e)
                        {
                            Debug.LogException(e);
                            completion.SetException(e);
                        }
                    });
                    Monitor.Pulse(queue);
                }
                return completion.Task;
            }

            public int GetQueueSize()
            {
                lock (queue)
                {
                    return queue.Count;
                }
            }

            public void Shutdown()
            {
                lock (queue)
                {
                    isShutdown = true;
                    Monitor.Pulse(queue);
                }
            }

            private void run()
            {
                while (true)
                {
                    Action next;
                    lock (queue)
                    {
                        while (queue.Count == 0 && !isShutdown)
                        {
                            Monitor.Wait(queue);
                        }
                        if (queue.Count == 0)
                        {
                            return;
                        }
                        next = queue.Dequeue();
                    }
                    next();
                }
            }
        }
    }
}
