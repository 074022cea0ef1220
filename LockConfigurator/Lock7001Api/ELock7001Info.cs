using System;

namespace Lock7001Api
{
    /// <summary>
    /// Reply to GET_INFO.
    /// </summary>
    public struct ELock7001Info
    {
        public string FirmwareVersion;
        public DateTime DateTime;

        /// <summary>
        /// Battery voltage under load, volts.
        /// </summary>
        public double VoltageUnder;
    }
}
