using System;
using System.Threading;

namespace TorveRel
{
    internal class ReaderMutex : IDisposable
    {
        public Guid InstanceId { get; } = new Guid("5d0c8f3e-7a41-4b9e-9c2d-1f6a3e8b7c50");
        private bool _createdNew = false;
        private bool _disposed = false;
        private Mutex _mutex = null;

        public ReaderMutex()
        {
            // Named system mutex; every instance takes the same fixed name, so a second one, in
            // this process or another, finds the first.
            _mutex = new Mutex(false, InstanceId.ToString(), out _createdNew);

            if (!_createdNew)
            {
                // Close this handle on the first one's mutex, so the mutex goes when that one is disposed.
                _mutex.Dispose();
                throw new ReaderException(ReaderErrors.AllreadyAttached);
            }
        }

        ~ReaderMutex()
        {
            Dispose();
        }

        /// <summary>
        /// Safe to call more than once. The mutex is released and disposed only by the instance
        /// that created it; releasing throws ApplicationException when the current thread does not
        /// own it, and that exception is swallowed here.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            if (_mutex != null)
            {
                if (_createdNew)
                {
                    try
                    {
                        _mutex?.ReleaseMutex();
                    }
                    catch (ApplicationException) { }

                    _mutex.Dispose();
                }
            }
            _disposed = true;
            GC.SuppressFinalize(this);
        }
    }
}
