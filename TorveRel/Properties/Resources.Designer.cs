namespace TorveRel.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal Resources() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TorveRel.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ExceptionMessage_DIRegError {
            get {
                return ResourceManager.GetString("ExceptionMessage_DIRegError", resourceCulture);
            }
        }
        
        internal static string ExceptionMessage_InvalidCardMetadataType {
            get {
                return ResourceManager.GetString("ExceptionMessage_InvalidCardMetadataType", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_AllreadyAttached {
            get {
                return ResourceManager.GetString("ReaderErrors_AllreadyAttached", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_BasicInitializationError {
            get {
                return ResourceManager.GetString("ReaderErrors_BasicInitializationError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_BlockAuthFailed {
            get {
                return ResourceManager.GetString("ReaderErrors_BlockAuthFailed", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_CardNotFound {
            get {
                return ResourceManager.GetString("ReaderErrors_CardNotFound", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_CardWriteError {
            get {
                return ResourceManager.GetString("ReaderErrors_CardWriteError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_ChipError {
            get {
                return ResourceManager.GetString("ReaderErrors_ChipError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_GetAccessFailed {
            get {
                return ResourceManager.GetString("ReaderErrors_GetAccessFailed", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_InvalidAuthKey {
            get {
                return ResourceManager.GetString("ReaderErrors_InvalidAuthKey", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_InvalidCardType {
            get {
                return ResourceManager.GetString("ReaderErrors_InvalidCardType", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_KeyBAccessWrong {
            get {
                return ResourceManager.GetString("ReaderErrors_KeyBAccessWrong", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_MasterCardAuthError {
            get {
                return ResourceManager.GetString("ReaderErrors_MasterCardAuthError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_MasterCardConfigError {
            get {
                return ResourceManager.GetString("ReaderErrors_MasterCardConfigError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_MasterCardReadDataError {
            get {
                return ResourceManager.GetString("ReaderErrors_MasterCardReadDataError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_MasterCardWriteDataError {
            get {
                return ResourceManager.GetString("ReaderErrors_MasterCardWriteDataError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_MifarePlusKeyLengthIsWrong {
            get {
                return ResourceManager.GetString("ReaderErrors_MifarePlusKeyLengthIsWrong", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_NoResponseAfterBasicInitialization {
            get {
                return ResourceManager.GetString("ReaderErrors_NoResponseAfterBasicInitialization", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_NoResponseAfterSL3 {
            get {
                return ResourceManager.GetString("ReaderErrors_NoResponseAfterSL3", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_NullableKey {
            get {
                return ResourceManager.GetString("ReaderErrors_NullableKey", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_ReadAccessWrongError {
            get {
                return ResourceManager.GetString("ReaderErrors_ReadAccessWrongError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_ReaderDllFaild {
            get {
                return ResourceManager.GetString("ReaderErrors_ReaderDllFaild", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_SwitchSL3Error {
            get {
                return ResourceManager.GetString("ReaderErrors_SwitchSL3Error", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UnexpectedResponseAfterSL3 {
            get {
                return ResourceManager.GetString("ReaderErrors_UnexpectedResponseAfterSL3", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbFlushConfigError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbFlushConfigError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbMifareClassicError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbMifareClassicError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbMifarePlusError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbMifarePlusError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbReadHf4Error {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbReadHf4Error", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbReadHf7Error {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbReadHf7Error", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbReadLfError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbReadLfError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbReadSecurityError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbReadSecurityError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbReadSoundColorError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbReadSoundColorError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbResetConfigError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbResetConfigError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbWriteHf4Error {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbWriteHf4Error", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbWriteHf7Error {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbWriteHf7Error", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbWriteLfError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbWriteLfError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbWriteSecurityError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbWriteSecurityError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_UsbWriteSoundColorError {
            get {
                return ResourceManager.GetString("ReaderErrors_UsbWriteSoundColorError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_WriteAccessWrongError {
            get {
                return ResourceManager.GetString("ReaderErrors_WriteAccessWrongError", resourceCulture);
            }
        }
        
        internal static string ReaderErrors_WrittenDataError {
            get {
                return ResourceManager.GetString("ReaderErrors_WrittenDataError", resourceCulture);
            }
        }
    }
}
