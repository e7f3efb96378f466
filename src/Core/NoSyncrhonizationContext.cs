/*
 * Clears the thread's SynchronizationContext on construction and restores the captured one on
 * Dispose, so awaits inside a using block resume on thread-pool threads.
 */
using System;
using System.Threading;

namespace SELBEVAN.Integration.JsonApiServices.Core
{
    public sealed class NoSyncrhonizationContext : IDisposable
    {
        private readonly SynchronizationContext previousSyncrhonizationContext;

        public NoSyncrhonizationContext()
        {
            previousSyncrhonizationContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
        }

        public void Dispose()
        {
            SynchronizationContext.SetSynchronizationContext(previousSyncrhonizationContext);
        }
    }
}
