namespace TorveRel
{
    /// <summary>
    /// Error reasons for reader and card operations, from setup of the reader through
    /// authentication, security-level switching and block reads or writes.
    /// </summary>
    public enum ReaderErrors
    {
        None,
        AllreadyAttached,         // the reader is alresdy attached to the application although the DLL has no information about it
        /// <summary>
        /// Raised when the reader cannot be put into HF2 mode.
        /// </summary>
        BasicInitializationError, // Something went wrong when the software tried to send the reader into HF2 mode, "RefreshReaderFirmware"
        BlockAuthFailed,          // KeyA or B is wrong
        CardNotFound,             //no card found at the reader
        CardWriteError,           //the card cannot be written
        ChipError,                //something is wrong with the card
        /// <summary>
        /// The card cannot be raised to Level3, which may mean it is new and still needs setup.
        /// </summary>
        GetAccessFailed,          //the card cannot be switched into Level3, the user might be asked, whether the card is new
        InvalidAuthKey,           //the given key is wrong
        InvalidCardType,          //the given card type is unknown
        /// <summary>
        /// Key B is authenticated but is not allowed to read this block.
        /// </summary>
        KeyBAccessWrong,          //KeyB is not allowed to perform this operation - reading
        MasterCardAuthError,      //AccessError during authentication
        MasterCardConfigError,    //something went wrong when writing master card data or configuration
        MasterCardReadDataError,  //the system card cannot read all it's data
        MasterCardWriteDataError, //the system card cannot write it's data
        MifarePlusKeyLengthIsWrong,//the card uses another key size
        NoResponseAfterBasicInitialization, //no response at Level3 mode from card after "BasicInitialization"
        NoResponseAfterSL3,       //no response at SL3 mode to for the next command
        NullableKey,              //the key is not set
        /// <summary>
        /// Shared code for any access failure on read when no more specific value fits.
        /// </summary>
        ReadAccessWrongError,     //generic comment for all access exceptions during read operations
        ReaderDllFaild,           //something deep in the dll goes wrong
        SwitchSL3Error,           //an error occured, during the card is switched to SL3
        UnexpectedResponseAfterSL3,//this response was not expected, when sending a command in SL3 mode
        UsbFlushConfigError,      //the ConfigBlock had unexpected data
        /// <summary>
        /// The all-FF default keys of a Mifare Classic card could not be read or written.
        /// </summary>
        UsbMifareClassicError,    //the ALL FF Keys could not be read/written in MifareClassic
        UsbMifarePlusError,       //the ALL FF Keys could not be read/written in Security or SL3 or MifarePlus
        UsbReadHf4Error,          //the data is not readable
        UsbReadHf7Error,          //the data is not readable
        UsbReadLfError,           //the data is not readable
        UsbReadSecurityError,     //the data is not readable
        UsbReadSoundColorError,   //the data is not readable
        /// <summary>
        /// An unexpected reply came back while writing block 255.
        /// </summary>
        UsbResetConfigError,      //there was an unexpected response during writing the block 255
        UsbWriteHf4Error,         //the data cannot be written
        UsbWriteHf7Error,         //the data cannot be written
        UsbWriteLfError,          //the data cannot be written
        UsbWriteSecurityError,    //the data cannot be written
        UsbWriteSoundColorError,  //the data cannot be written
        WriteAccessWrongError,    //the key authenticated is not allowed to write data on the card
        /// <summary>
        /// Only part of the data reached the card.
        /// </summary>
        WrittenDataError          //not all data could have been written
    }
}
