using LockConfigurator.ViewModels;
using System;

namespace Lock7001Api
{
    /// <summary>
    /// Lock settings, the 90-byte config record of READ_CONFIG / WRITE_CONFIG. Public fields, so
    /// the configure tab can parse straight into them with out.
    /// </summary>
    public struct ELock7001Config
    {
        public ushort LockNumber;
        public ELock7001WorkMode WorkMode;
        public byte ReadRepetitions;
        public ushort UseCounterThreshold;
        public byte SectorNumber;
        public ELock7001KeyType ReadKey;
        public ELock7001KeyType WriteKey;
        public ulong MasterCard1;
        public ulong MasterCard2;
        public ulong MasterCard3;

        /// <summary>
        /// Only the first 16 bytes go to the lock; a shorter key is padded with zeros.
        /// </summary>
        public byte[] SiteKey;
        public byte SubFID;
        public uint Fid02;
        public uint Fid03;
        public uint Fid04;
        public uint Fid05;
        public uint Fid06;
        public uint Fid07;
        public uint Fid08;
        public uint Fid09;
        public uint Fid10;

        /// <summary>
        /// The lock's clock: read from it, and set on it by WriteConfig.
        /// </summary>
        public DateTime dateTime;
    }
}
