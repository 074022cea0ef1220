using System;
using System.Threading;

namespace TorveRel
{
    internal class ReaderMutex : IDisposable
    {
        public Guid InstanceId { get; } = Guid.NewGuid();
        private bool _createdNew = false;
        private bool _disposed = false;
        private Mutex _mutex = null;

        public ReaderMutex()
        {
            // Named system mutex; the name comes from a new Guid for each instance.
            _mutex = new Mutex(false, InstanceId.ToString(), out _createdNew);

            if (!_createdNew)
            {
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
