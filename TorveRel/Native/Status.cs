/*
 * Result codes from the reader layer. Negative values are failures, Ok is zero, small positive
 * values are MIFARE Plus errors, and the large values are ISO 7816 status words.
 */
namespace TorveRel.Native
{
    public enum Status
    {
        NotAllowedError = -255,
        ParameterError = -3,
        ReaderError = -2,
        Error = -1,

        Ok = 0,

        MfrPlusAuthError = 6,
        MfrPlusOverflow = 7,
        MfrPlusInvalidMac = 8,
        MfrPlusInvalidBlockNumber = 9,
        MfrPlusBlockNotExisting = 10,
        MfrPlusConditionsNotSatisfied = 11,
        MfrPlusLengthError = 12,
        MfrPlusGeneralError = 15,

        IsoSwFileDeactivated = 0x6283,
        IsoSwCmdLenError = 0x6700,
        IsoSwNoCurrentEf = 0x6986,
        IsoSwFileNotFound = 0x6A82,
        IsoSwParamInvalid = 0x6B00
    }
}
