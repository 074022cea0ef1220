using System;

namespace Lock7001Api
{
    /// <summary>
    /// A failed exchange with the lock; the message is shown to the user as it is.
    /// </summary>
    public class ELock7001Exception : Exception
    {
        public ELock7001Exception(string message) : base(message)
        {
        }
    }
}
