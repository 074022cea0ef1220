/*
 * Exception carrying a ReaderErrors code. The one-argument constructor looks up its message under
 * "ReaderErrors_" plus the enum name, for example ReaderErrors_CardNotFound.
 */
using System;
using System.Text;

namespace TorveRel
{
    public class ReaderException : Exception
    {
        public ReaderErrors Error { get; private set; }
        public ReaderException(ReaderErrors error) :
            this(error, Properties.Resources.ResourceManager.GetString("ReaderErrors_" + error.ToString())) { }

        public ReaderException(ReaderErrors error, string message) : base(message)
        {
            Error = error;
        }
    }
}
