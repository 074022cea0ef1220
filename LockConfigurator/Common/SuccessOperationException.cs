/*
 * Exception type that carries only a message and adds nothing to Exception.
 */
using System;

namespace LockConfigurator.Common
{
    public class SuccessOperationException : Exception
    {
        public SuccessOperationException(string message) : base(message)
        {
        }
    }
}
