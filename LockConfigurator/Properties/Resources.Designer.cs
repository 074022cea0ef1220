namespace LockConfigurator.Properties {
    /// <summary>
    ///   Класс ресурса со строгой типизацией для поиска локализованных строк и т.д.
    /// </summary>
    // Этот класс создан автоматически классом StronglyTypedResourceBuilder
    // с помощью такого средства, как ResGen или Visual Studio.
    // Чтобы добавить или удалить член, измените файл .ResX и снова запустите ResGen
    // с параметром /str или перестройте свой проект VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Возвращает кэшированный экземпляр ResourceManager, использованный этим классом.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LockConfigurator.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Перезаписывает свойство CurrentUICulture текущего потока для всех
        ///   обращений к ресурсу с помощью этого класса ресурса со строгой типизацией.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        public static string AddButtonText {
            get {
                return ResourceManager.GetString("AddButtonText", resourceCulture);
            }
        }
        
        public static string AdministratorCardText {
            get {
                return ResourceManager.GetString("AdministratorCardText", resourceCulture);
            }
        }
        
        public static string AppAlreadyRunning {
            get {
                return ResourceManager.GetString("AppAlreadyRunning", resourceCulture);
            }
        }
        
        public static string AssemblyCompanyNotFound {
            get {
                return ResourceManager.GetString("AssemblyCompanyNotFound", resourceCulture);
            }
        }
        
        public static string AssemblyTitleNotFound {
            get {
                return ResourceManager.GetString("AssemblyTitleNotFound", resourceCulture);
            }
        }
        
        public static string BeginValidationTimeText {
            get {
                return ResourceManager.GetString("BeginValidationTimeText", resourceCulture);
            }
        }
        
        public static string BlockNumText {
            get {
                return ResourceManager.GetString("BlockNumText", resourceCulture);
            }
        }
        
        public static string ButtonText_Clear {
            get {
                return ResourceManager.GetString("ButtonText_Clear", resourceCulture);
            }
        }
        
        public static string ButtonText_EncodingHistoryCard {
            get {
                return ResourceManager.GetString("ButtonText_EncodingHistoryCard", resourceCulture);
            }
        }
        
        public static string ButtonText_EncodingSettingsCard {
            get {
                return ResourceManager.GetString("ButtonText_EncodingSettingsCard", resourceCulture);
            }
        }
        
        public static string ButtonText_ReadHistory {
            get {
                return ResourceManager.GetString("ButtonText_ReadHistory", resourceCulture);
            }
        }
        
        public static string ButtonText_ReadLockInfo {
            get {
                return ResourceManager.GetString("ButtonText_ReadLockInfo", resourceCulture);
            }
        }
        
        public static string ButtonText_ReadSettings {
            get {
                return ResourceManager.GetString("ButtonText_ReadSettings", resourceCulture);
            }
        }
        
        public static string ButtonText_ReadSettingsCard {
            get {
                return ResourceManager.GetString("ButtonText_ReadSettingsCard", resourceCulture);
            }
        }
        
        public static string ButtonText_Reset {
            get {
                return ResourceManager.GetString("ButtonText_Reset", resourceCulture);
            }
        }
        
        public static string ButtonText_SaveAs {
            get {
                return ResourceManager.GetString("ButtonText_SaveAs", resourceCulture);
            }
        }
        
        public static string ButtonText_TestAnt {
            get {
                return ResourceManager.GetString("ButtonText_TestAnt", resourceCulture);
            }
        }
        
        public static string ButtonText_WriteSettings {
            get {
                return ResourceManager.GetString("ButtonText_WriteSettings", resourceCulture);
            }
        }
        
        public static string ButtonText_WriteSeveral {
            get {
                return ResourceManager.GetString("ButtonText_WriteSeveral", resourceCulture);
            }
        }
        
        public static string CardTypeStr_AdminCard {
            get {
                return ResourceManager.GetString("CardTypeStr_AdminCard", resourceCulture);
            }
        }
        
        public static string CardTypeStr_BattaryCard {
            get {
                return ResourceManager.GetString("CardTypeStr_BattaryCard", resourceCulture);
            }
        }
        
        public static string CardTypeStr_ClientCard {
            get {
                return ResourceManager.GetString("CardTypeStr_ClientCard", resourceCulture);
            }
        }
        
        public static string CardTypeStr_History {
            get {
                return ResourceManager.GetString("CardTypeStr_History", resourceCulture);
            }
        }
        
        public static string CardTypeStr_ProgrammingCard {
            get {
                return ResourceManager.GetString("CardTypeStr_ProgrammingCard", resourceCulture);
            }
        }
        
        public static string CardTypeStr_SettingsCard {
            get {
                return ResourceManager.GetString("CardTypeStr_SettingsCard", resourceCulture);
            }
        }
        
        public static string CardTypeStr_TimeCard {
            get {
                return ResourceManager.GetString("CardTypeStr_TimeCard", resourceCulture);
            }
        }
        
        public static string CardTypeStr_UndefinedCard {
            get {
                return ResourceManager.GetString("CardTypeStr_UndefinedCard", resourceCulture);
            }
        }
        
        public static string DateTimeText {
            get {
                return ResourceManager.GetString("DateTimeText", resourceCulture);
            }
        }
        
        public static string DeleteButtonText {
            get {
                return ResourceManager.GetString("DeleteButtonText", resourceCulture);
            }
        }
        
        public static string DetectedCardStatuses_BadCard {
            get {
                return ResourceManager.GetString("DetectedCardStatuses_BadCard", resourceCulture);
            }
        }
        
        public static string DetectedCardStatuses_CardNotFound {
            get {
                return ResourceManager.GetString("DetectedCardStatuses_CardNotFound", resourceCulture);
            }
        }
        
        public static string DetectedCardStatuses_GoodCard {
            get {
                return ResourceManager.GetString("DetectedCardStatuses_GoodCard", resourceCulture);
            }
        }
        
        public static string DeviceSearchTitle {
            get {
                return ResourceManager.GetString("DeviceSearchTitle", resourceCulture);
            }
        }
        
        public static string ELock7001KeyType_KeyA {
            get {
                return ResourceManager.GetString("ELock7001KeyType_KeyA", resourceCulture);
            }
        }
        
        public static string ELock7001KeyType_KeyB {
            get {
                return ResourceManager.GetString("ELock7001KeyType_KeyB", resourceCulture);
            }
        }
        
        public static string EncodingAdminCardButtonText {
            get {
                return ResourceManager.GetString("EncodingAdminCardButtonText", resourceCulture);
            }
        }
        
        public static string EncodingBattaryCardButtonText {
            get {
                return ResourceManager.GetString("EncodingBattaryCardButtonText", resourceCulture);
            }
        }
        
        public static string EncodingClientCardButtonText {
            get {
                return ResourceManager.GetString("EncodingClientCardButtonText", resourceCulture);
            }
        }
        
        public static string EncodingTimeCardButtonText {
            get {
                return ResourceManager.GetString("EncodingTimeCardButtonText", resourceCulture);
            }
        }
        
        public static string EndValidationTimeText {
            get {
                return ResourceManager.GetString("EndValidationTimeText", resourceCulture);
            }
        }
        
        public static string ErrorWindowTitle {
            get {
                return ResourceManager.GetString("ErrorWindowTitle", resourceCulture);
            }
        }
        
        public static string ExMsg_CardReadBreak {
            get {
                return ResourceManager.GetString("ExMsg_CardReadBreak", resourceCulture);
            }
        }
        
        public static string ExMsg_CardSuccessRead {
            get {
                return ResourceManager.GetString("ExMsg_CardSuccessRead", resourceCulture);
            }
        }
        
        public static string ExMsg_CardSuccessReset {
            get {
                return ResourceManager.GetString("ExMsg_CardSuccessReset", resourceCulture);
            }
        }
        
        public static string ExMsg_CardSuccessWritten {
            get {
                return ResourceManager.GetString("ExMsg_CardSuccessWritten", resourceCulture);
            }
        }
        
        public static string ExMsg_CheckFieldsFill {
            get {
                return ResourceManager.GetString("ExMsg_CheckFieldsFill", resourceCulture);
            }
        }
        
        public static string ExMsg_CheckFieldsValid {
            get {
                return ResourceManager.GetString("ExMsg_CheckFieldsValid", resourceCulture);
            }
        }
        
        public static string ExMsg_CrcError {
            get {
                return ResourceManager.GetString("ExMsg_CrcError", resourceCulture);
            }
        }
        
        public static string ExMsg_DoublicateCardUid {
            get {
                return ResourceManager.GetString("ExMsg_DoublicateCardUid", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingAlreadyEncode {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingAlreadyEncode", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingFreeKeyClient {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingFreeKeyClient", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingInvalidCardType {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingInvalidCardType", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingIsAdminCard {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingIsAdminCard", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingIsBattaryCard {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingIsBattaryCard", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingIsClientCard {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingIsClientCard", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingIsHistoryCard {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingIsHistoryCard", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingIsSettingsCard {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingIsSettingsCard", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingIsTimeCard {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingIsTimeCard", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingUidAsAdminCard {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingUidAsAdminCard", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedEncodingUidAsProgrammCard {
            get {
                return ResourceManager.GetString("ExMsg_FailedEncodingUidAsProgrammCard", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedLockConnection {
            get {
                return ResourceManager.GetString("ExMsg_FailedLockConnection", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedReadBlock {
            get {
                return ResourceManager.GetString("ExMsg_FailedReadBlock", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedToBlockAccess {
            get {
                return ResourceManager.GetString("ExMsg_FailedToBlockAccess", resourceCulture);
            }
        }
        
        public static string ExMsg_FailedWriteBlock {
            get {
                return ResourceManager.GetString("ExMsg_FailedWriteBlock", resourceCulture);
            }
        }
        
        public static string ExMsg_InvalidAccessKey {
            get {
                return ResourceManager.GetString("ExMsg_InvalidAccessKey", resourceCulture);
            }
        }
        
        public static string ExMsg_InvalidTimeDuration {
            get {
                return ResourceManager.GetString("ExMsg_InvalidTimeDuration", resourceCulture);
            }
        }
        
        public static string ExMsg_LocksAllreadyAdded {
            get {
                return ResourceManager.GetString("ExMsg_LocksAllreadyAdded", resourceCulture);
            }
        }
        
        public static string ExMsg_MaximalLocksAdded {
            get {
                return ResourceManager.GetString("ExMsg_MaximalLocksAdded", resourceCulture);
            }
        }
        
        public static string ExMsg_SettingsCardDetected {
            get {
                return ResourceManager.GetString("ExMsg_SettingsCardDetected", resourceCulture);
            }
        }
        
        public static string ExMsg_SettingsCardUidIsEq {
            get {
                return ResourceManager.GetString("ExMsg_SettingsCardUidIsEq", resourceCulture);
            }
        }
        
        public static string ExMsg_UnableCardType {
            get {
                return ResourceManager.GetString("ExMsg_UnableCardType", resourceCulture);
            }
        }
        
        public static string ExMsg_ZeroLockNumber {
            get {
                return ResourceManager.GetString("ExMsg_ZeroLockNumber", resourceCulture);
            }
        }
        
        public static string FailedCardUidMessage {
            get {
                return ResourceManager.GetString("FailedCardUidMessage", resourceCulture);
            }
        }
        
        public static string FailedDoublicateCardUidMessage {
            get {
                return ResourceManager.GetString("FailedDoublicateCardUidMessage", resourceCulture);
            }
        }
        
        public static string FailedHexStringMessage {
            get {
                return ResourceManager.GetString("FailedHexStringMessage", resourceCulture);
            }
        }
        
        public static string FailedLockList {
            get {
                return ResourceManager.GetString("FailedLockList", resourceCulture);
            }
        }
        
        public static string FailedPasswordStringLenMessage {
            get {
                return ResourceManager.GetString("FailedPasswordStringLenMessage", resourceCulture);
            }
        }
        
        public static string FailedZeroLockNumber {
            get {
                return ResourceManager.GetString("FailedZeroLockNumber", resourceCulture);
            }
        }
        
        public static string FromLockNumberText {
            get {
                return ResourceManager.GetString("FromLockNumberText", resourceCulture);
            }
        }
        
        public static string GetSettingsCardButtonText {
            get {
                return ResourceManager.GetString("GetSettingsCardButtonText", resourceCulture);
            }
        }
        
        public static string HistCardTypes_BattaryCard {
            get {
                return ResourceManager.GetString("HistCardTypes_BattaryCard", resourceCulture);
            }
        }
        
        public static string HistCardTypes_ProgrammCard {
            get {
                return ResourceManager.GetString("HistCardTypes_ProgrammCard", resourceCulture);
            }
        }
        
        public static string HistCardTypes_SettingsCard {
            get {
                return ResourceManager.GetString("HistCardTypes_SettingsCard", resourceCulture);
            }
        }
        
        public static string HistCardTypes_TimeCard {
            get {
                return ResourceManager.GetString("HistCardTypes_TimeCard", resourceCulture);
            }
        }
        
        public static string LockedBlinkText {
            get {
                return ResourceManager.GetString("LockedBlinkText", resourceCulture);
            }
        }
        
        public static string LockerText {
            get {
                return ResourceManager.GetString("LockerText", resourceCulture);
            }
        }
        
        public static string LockHistoryState_CloseByMaster {
            get {
                return ResourceManager.GetString("LockHistoryState_CloseByMaster", resourceCulture);
            }
        }
        
        public static string LockHistoryState_CloseByUser {
            get {
                return ResourceManager.GetString("LockHistoryState_CloseByUser", resourceCulture);
            }
        }
        
        public static string LockHistoryState_OpenByMaster {
            get {
                return ResourceManager.GetString("LockHistoryState_OpenByMaster", resourceCulture);
            }
        }
        
        public static string LockHistoryState_OpenByUser {
            get {
                return ResourceManager.GetString("LockHistoryState_OpenByUser", resourceCulture);
            }
        }
        
        public static string LockNumbersText {
            get {
                return ResourceManager.GetString("LockNumbersText", resourceCulture);
            }
        }
        
        public static string LockSelectTitle {
            get {
                return ResourceManager.GetString("LockSelectTitle", resourceCulture);
            }
        }
        
        public static string LockStateStr_Closed {
            get {
                return ResourceManager.GetString("LockStateStr_Closed", resourceCulture);
            }
        }
        
        public static string LockStateStr_Openned {
            get {
                return ResourceManager.GetString("LockStateStr_Openned", resourceCulture);
            }
        }
        
        public static string LockTypeText_EntercamELock7001 {
            get {
                return ResourceManager.GetString("LockTypeText_EntercamELock7001", resourceCulture);
            }
        }
        
        public static string LockTypeText_EntercamELock7019 {
            get {
                return ResourceManager.GetString("LockTypeText_EntercamELock7019", resourceCulture);
            }
        }
        
        public static string Message_ConfigWriteSuccess {
            get {
                return ResourceManager.GetString("Message_ConfigWriteSuccess", resourceCulture);
            }
        }
        
        public static string Message_NoHistRecords {
            get {
                return ResourceManager.GetString("Message_NoHistRecords", resourceCulture);
            }
        }
        
        public static string ParamText_ActionCount {
            get {
                return ResourceManager.GetString("ParamText_ActionCount", resourceCulture);
            }
        }
        
        public static string ParamText_BeforeTime {
            get {
                return ResourceManager.GetString("ParamText_BeforeTime", resourceCulture);
            }
        }
        
        public static string ParamText_BlockNumber {
            get {
                return ResourceManager.GetString("ParamText_BlockNumber", resourceCulture);
            }
        }
        
        public static string ParamText_LockNumber {
            get {
                return ResourceManager.GetString("ParamText_LockNumber", resourceCulture);
            }
        }
        
        public static string ParamText_UidAdd {
            get {
                return ResourceManager.GetString("ParamText_UidAdd", resourceCulture);
            }
        }
        
        public static string ParamText_UidDel {
            get {
                return ResourceManager.GetString("ParamText_UidDel", resourceCulture);
            }
        }
        
        public static string ParamText_UidDelAll {
            get {
                return ResourceManager.GetString("ParamText_UidDelAll", resourceCulture);
            }
        }
        
        public static string ParamText_Voltage {
            get {
                return ResourceManager.GetString("ParamText_Voltage", resourceCulture);
            }
        }
        
        public static string ParamText_WorkMode {
            get {
                return ResourceManager.GetString("ParamText_WorkMode", resourceCulture);
            }
        }
        
        public static string PkTabHdr_CheckCard {
            get {
                return ResourceManager.GetString("PkTabHdr_CheckCard", resourceCulture);
            }
        }
        
        public static string PkTabHdr_EncCard {
            get {
                return ResourceManager.GetString("PkTabHdr_EncCard", resourceCulture);
            }
        }
        
        public static string PkTabHdr_History {
            get {
                return ResourceManager.GetString("PkTabHdr_History", resourceCulture);
            }
        }
        
        public static string PkTabHdr_LockConf {
            get {
                return ResourceManager.GetString("PkTabHdr_LockConf", resourceCulture);
            }
        }
        
        public static string ProgrammingCardText {
            get {
                return ResourceManager.GetString("ProgrammingCardText", resourceCulture);
            }
        }
        
        public static string ReadCardButtonText {
            get {
                return ResourceManager.GetString("ReadCardButtonText", resourceCulture);
            }
        }
        
        public static string RegexDigit {
            get {
                return ResourceManager.GetString("RegexDigit", resourceCulture);
            }
        }

        public static string RegexHexChar {
            get {
                return ResourceManager.GetString("RegexHexChar", resourceCulture);
            }
        }
        
        public static string RegexHexString {
            get {
                return ResourceManager.GetString("RegexHexString", resourceCulture);
            }
        }
        
        public static string RegexNotDigit {
            get {
                return ResourceManager.GetString("RegexNotDigit", resourceCulture);
            }
        }
        
        public static string RegexNotHexChar {
            get {
                return ResourceManager.GetString("RegexNotHexChar", resourceCulture);
            }
        }
        
        public static string RegexNotHexString {
            get {
                return ResourceManager.GetString("RegexNotHexString", resourceCulture);
            }
        }
        
        public static string RegexNotOnlyDigits {
            get {
                return ResourceManager.GetString("RegexNotOnlyDigits", resourceCulture);
            }
        }
        
        public static string RegexOnlyDigits {
            get {
                return ResourceManager.GetString("RegexOnlyDigits", resourceCulture);
            }
        }
        
        public static string SafeText {
            get {
                return ResourceManager.GetString("SafeText", resourceCulture);
            }
        }
        
        public static string TabHdr_ELock7001_LockConf {
            get {
                return ResourceManager.GetString("TabHdr_ELock7001_LockConf", resourceCulture);
            }
        }
        
        public static string TabHdr_ELock7001_LockHistory {
            get {
                return ResourceManager.GetString("TabHdr_ELock7001_LockHistory", resourceCulture);
            }
        }
        
        public static string TabHdr_ELock7001_LockInfo {
            get {
                return ResourceManager.GetString("TabHdr_ELock7001_LockInfo", resourceCulture);
            }
        }
        
        public static string ToLockNumberText {
            get {
                return ResourceManager.GetString("ToLockNumberText", resourceCulture);
            }
        }
        
        public static string ValidateError_FieldIsEmpty {
            get {
                return ResourceManager.GetString("ValidateError_FieldIsEmpty", resourceCulture);
            }
        }
        
        public static string ValidateError_InvalidMinLength {
            get {
                return ResourceManager.GetString("ValidateError_InvalidMinLength", resourceCulture);
            }
        }
        
        public static string ValidateError_OverflowValue {
            get {
                return ResourceManager.GetString("ValidateError_OverflowValue", resourceCulture);
            }
        }
        
        public static string VerShortText {
            get {
                return ResourceManager.GetString("VerShortText", resourceCulture);
            }
        }
        
        public static string WarningWindowTitle {
            get {
                return ResourceManager.GetString("WarningWindowTitle", resourceCulture);
            }
        }
        
        public static string WindowText_AccessKey {
            get {
                return ResourceManager.GetString("WindowText_AccessKey", resourceCulture);
            }
        }
        
        public static string WindowText_CardApplied {
            get {
                return ResourceManager.GetString("WindowText_CardApplied", resourceCulture);
            }
        }
        
        public static string WindowText_CardType {
            get {
                return ResourceManager.GetString("WindowText_CardType", resourceCulture);
            }
        }
        
        public static string WindowText_COMPort {
            get {
                return ResourceManager.GetString("WindowText_COMPort", resourceCulture);
            }
        }
        
        public static string WindowText_CurrentTime {
            get {
                return ResourceManager.GetString("WindowText_CurrentTime", resourceCulture);
            }
        }
        
        public static string WindowText_DateTime {
            get {
                return ResourceManager.GetString("WindowText_DateTime", resourceCulture);
            }
        }
        
        public static string WindowText_FirmwareVersion {
            get {
                return ResourceManager.GetString("WindowText_FirmwareVersion", resourceCulture);
            }
        }
        
        public static string WindowText_LockActionCount {
            get {
                return ResourceManager.GetString("WindowText_LockActionCount", resourceCulture);
            }
        }
        
        public static string WindowText_LockHistoryCard {
            get {
                return ResourceManager.GetString("WindowText_LockHistoryCard", resourceCulture);
            }
        }
        
        public static string WindowText_LockHistoryState {
            get {
                return ResourceManager.GetString("WindowText_LockHistoryState", resourceCulture);
            }
        }
        
        public static string WindowText_LockHistoryTime {
            get {
                return ResourceManager.GetString("WindowText_LockHistoryTime", resourceCulture);
            }
        }
        
        public static string WindowText_LockNumber {
            get {
                return ResourceManager.GetString("WindowText_LockNumber", resourceCulture);
            }
        }
        
        public static string WindowText_MasterCard1 {
            get {
                return ResourceManager.GetString("WindowText_MasterCard1", resourceCulture);
            }
        }
        
        public static string WindowText_MasterCard2 {
            get {
                return ResourceManager.GetString("WindowText_MasterCard2", resourceCulture);
            }
        }
        
        public static string WindowText_MasterCard3 {
            get {
                return ResourceManager.GetString("WindowText_MasterCard3", resourceCulture);
            }
        }

        public static string WindowText_Parameters {
            get {
                return ResourceManager.GetString("WindowText_Parameters", resourceCulture);
            }
        }
        
        public static string WindowText_ReadKey {
            get {
                return ResourceManager.GetString("WindowText_ReadKey", resourceCulture);
            }
        }
        
        public static string WindowText_ReadRepetitions {
            get {
                return ResourceManager.GetString("WindowText_ReadRepetitions", resourceCulture);
            }
        }
        
        public static string WindowText_SectorNumber {
            get {
                return ResourceManager.GetString("WindowText_SectorNumber", resourceCulture);
            }
        }
        
        public static string WindowText_TochedCard {
            get {
                return ResourceManager.GetString("WindowText_TochedCard", resourceCulture);
            }
        }
        
        public static string WindowText_UseCounterThreshold {
            get {
                return ResourceManager.GetString("WindowText_UseCounterThreshold", resourceCulture);
            }
        }
        
        public static string WindowText_Voltage {
            get {
                return ResourceManager.GetString("WindowText_Voltage", resourceCulture);
            }
        }
        
        public static string WindowText_VoltageUnderLoad {
            get {
                return ResourceManager.GetString("WindowText_VoltageUnderLoad", resourceCulture);
            }
        }
        
        public static string WindowText_WorkMode {
            get {
                return ResourceManager.GetString("WindowText_WorkMode", resourceCulture);
            }
        }
        
        public static string WindowText_WriteKey {
            get {
                return ResourceManager.GetString("WindowText_WriteKey", resourceCulture);
            }
        }
        
        public static string WindowTitle_Success {
            get {
                return ResourceManager.GetString("WindowTitle_Success", resourceCulture);
            }
        }
        
        public static string WorkModeStr_BindNumber {
            get {
                return ResourceManager.GetString("WorkModeStr_BindNumber", resourceCulture);
            }
        }
        
        public static string WorkModeStr_FreeKey {
            get {
                return ResourceManager.GetString("WorkModeStr_FreeKey", resourceCulture);
            }
        }
        
        public static string WorkModeStr_Rent {
            get {
                return ResourceManager.GetString("WorkModeStr_Rent", resourceCulture);
            }
        }
        
        public static string WriteLockNumberText {
            get {
                return ResourceManager.GetString("WriteLockNumberText", resourceCulture);
            }
        }
    }
}
