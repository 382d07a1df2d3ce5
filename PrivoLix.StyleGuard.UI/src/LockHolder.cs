using System;
using System.Threading;

namespace PrivoLix.StyleGuard.UI
{
    /// <summary>
    /// Takes the lock on the handle for at most the given milliseconds; Dispose releases it when it was taken.
    /// </summary>
    public class LockHolder<T> : IDisposable where T : class
    {
        private readonly T _handle;

        public bool LockSuccessful { get; private set; }

        public LockHolder(T handle, int milliSecondTimeout)
        {
            _handle = handle;
            LockSuccessful = Monitor.TryEnter(_handle, milliSecondTimeout);
        }

        public void Dispose()
        {
            if (LockSuccessful)
            {
                Monitor.Exit(_handle);
                LockSuccessful = false;
            }
        }
    }
}
