/*
 * Wraps one detected card behind four public operations: read, write, authenticate and reset keys.
 * Each one calls RfcomSetRfOff, waits 50 ms, connects to the card by its UID with one retry, runs
 * the matching abstract step a subclass supplies, and disconnects in a finally block. The logger,
 * reader and card are set once by the constructor and shared by every call. Uid and CardType read
 * from the held card and give null and NA when it is null.
 */
using Microsoft.Extensions.Logging;
using TorveRel.Native;
using System.Threading;

namespace TorveRel.Cards
{
    public abstract class CardWorker
    {
        #region protected (initialized) fields
        protected readonly ILogger _logger;
        protected readonly Reader _reader;
        #endregion

        #region private fields
        /// <summary>
        /// Source of Uid and CardType. It may be null, which both properties tolerate.
        /// </summary>
        private DetectedCard _card;
        #endregion

        #region properties
        public byte[] Uid
        {
            get
            {
                return _card?.Uid;
            }
        }
        public CardTypes CardType
        {
            get
            {
                return _card?.CardType ?? CardTypes.NA;
            }
        }
        #endregion

        protected CardWorker(ILogger logger, Reader reader, DetectedCard card)
        {
            this._logger = logger;
            this._reader = reader;
            this._card = card;
        }

        /// <summary>
        /// Called only after a successful connect, and its Status is passed back to the caller
        /// unchanged.
        /// </summary>
        protected abstract Status WriteDataInternal(object param);

        /// <summary>
        /// param is passed by ref so the subclass can hand the data it reads back through it.
        /// </summary>
        protected abstract Status ReadDataInternal(ref object param);

        /// <summary>
        /// TryAuth also returns null when the card cannot be connected, so callers cannot tell that
        /// case apart from a null returned here.
        /// </summary>
        protected abstract bool? TryAuthInternal(object param);
        protected abstract Status ResetKeysInternal(object param);

        #region public methods
        public Status ReadData(ref object param)
        {
            try
            {
                this._reader.RfcomSetRfOff();
                Thread.Sleep(50);
                // cardInfo is never used. A single retry follows, so at most two attempts are
                // made, and the second result decides the outcome.
                Status result = this._reader.CardConnect(out var cardInfo, Uid);
                if (result != Status.Ok)
                {
                    result = this._reader.CardConnect(out cardInfo, Uid);
                }
                if (result == Status.Ok)
                {
                    return ReadDataInternal(ref param);
                }
                else
                {
                    return result;
                }
            }
            finally
            {
                // Runs on every path, including a failed connect and an exception thrown by the
                // subclass step.
                this._reader.CardDisconnect();
            }
        }
        /// <summary>
        /// For a reference-typed object, in only stops the variable from being reassigned; the
        /// object it points to can still be changed.
        /// </summary>
        public Status WriteData(in object param)
        {
            try
            {
                this._reader.RfcomSetRfOff();
                Thread.Sleep(50);
                Status result = this._reader.CardConnect(out var cardInfo, Uid);
                if (result != Status.Ok)
                {
                    result = this._reader.CardConnect(out cardInfo, Uid);
                }
                if (result == Status.Ok)
                {
                    return WriteDataInternal(param);
                }
                else
                {
                    return result;
                }
            }
            finally
            {
                this._reader.CardDisconnect();
            }
        }

        public bool? TryAuth(in object param)
        {
            try
            {
                this._reader.RfcomSetRfOff();
                Thread.Sleep(50);
                Status result = this._reader.CardConnect(out var cardInfo, Uid);
                if (result != Status.Ok)
                {
                    result = this._reader.CardConnect(out cardInfo, Uid);
                }
                if (result == Status.Ok)
                {
                    return TryAuthInternal(param);
                }
                else
                {
                    // A connect failure becomes null here instead of a Status.
                    return null;
                }
            }
            finally
            {
                this._reader.CardDisconnect();
            }
        }
        public Status ResetKeys(in object param)
        {
            try
            {
                this._reader.RfcomSetRfOff();
                Thread.Sleep(50);
                Status result = this._reader.CardConnect(out var cardInfo, Uid);
                if (result != Status.Ok)
                {
                    result = this._reader.CardConnect(out cardInfo, Uid);
                }
                if (result == Status.Ok)
                {
                    return ResetKeysInternal(param);
                }
                else
                {
                    return result;
                }
            }
            finally
            {
                this._reader.CardDisconnect();
            }
        }
        #endregion
    }
}
