/*
 * Backs a WPF tab that edits an ELock7001 lock's configuration as text fields, reads that
 * configuration from a lock, and writes it back over the selected port. Each text property stores
 * the raw input and then validates it by parsing it into a numeric type, recording or clearing
 * errors under the property name. All three commands run through HandleAction, which opens the
 * port, runs the lock call on a worker thread, reports the outcome in a message box, and then
 * closes the port and clears IsBusy. Writing builds an ELock7001Config with the same parse
 * routine, so any field that shows an error also blocks the write.
 */
using Lock7001Api;
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using LockConfigurator.ViewModels.Navigation;
using LockConfigurator.Models;
using LockConfigurator.Properties;
using Util;

namespace LockConfigurator.ViewModels
{
    public partial class ELock7001ConfigureLockTab : BaseViewModel, INavigatable
    {
        private const Int32 SITE_KEY_LEN = 32;

        /// <summary>
        /// Device handle shared by all three commands. HandleAction opens it on SelectedPort before
        /// each action and closes it afterwards, so no connection stays open between commands.
        /// </summary>
        private readonly ELock7001 _eLock;

        /// <summary>
        /// True while a read or write runs. The commands' can-execute predicates return its
        /// negation, and HandleAction refuses to start a second action while it is set.
        /// </summary>
        private Boolean _isBusy;
        /// <summary>
        /// Port name passed to _eLock.Open. While it is null or empty, HandleAction returns without
        /// doing anything or showing a message.
        /// </summary>
        private String _selectedPort;

        private TimeContext _currentTime;

        /// <summary>
        /// Numeric settings are held as the user's text rather than as numbers, so invalid input
        /// stays visible next to its error. WriteSettings parses them again when writing.
        /// </summary>
        private String _lockNumber;
        private ELock7001WorkMode _workMode;
        private String _readRepetitions;
        private String _useCounterThreshold;
        private String _sectorNumber;

        private ELock7001KeyType _readKey;
        private ELock7001KeyType _writeKey;

        private String _masterCard1;
        private String _masterCard2;
        private String _masterCard3;

        private String _siteKey;

        /// <summary>
        /// SubFID is parsed as a decimal Byte, while FID02 to FID10 are parsed as hexadecimal
        /// UInt32 values.
        /// </summary>
        private String _subFID;
        private String _fid02;
        private String _fid03;
        private String _fid04;
        private String _fid05;
        private String _fid06;
        private String _fid07;
        private String _fid08;
        private String _fid09;
        private String _fid10;

        private ICommand _readSettingsCommand;
        private ICommand _writeSettingsCommand;
        private ICommand _writeAllCommand;

        #region Public Properties

        public Boolean IsBusy
        {
            get { return _isBusy; }
            set { _isBusy = value; OnPropertyChanged(nameof(IsBusy)); }
        }

        public String SelectedPort
        {
            get { return _selectedPort; }
            set { _selectedPort = value; OnPropertyChanged(nameof(SelectedPort)); }
        }

        public TimeContext CurrentTime
        {
            get { return _currentTime; }
            set { _currentTime = value; OnPropertyChanged(nameof(CurrentTime)); }
        }

        public String LockNumber 
        {
            get { return _lockNumber; }
            set
            {
                _lockNumber = value;

                // The parsed out value is thrown away; this call only refreshes the property's
                // error entry. The raw text is kept even when parsing fails. UInt16 allows 0 to
                // 65535.
                ValidateAndGetNumeric(nameof(LockNumber), _lockNumber, out ushort dummy);

                OnPropertyChanged(nameof(LockNumber));
            }
        }

        public ELock7001WorkMode WorkMode
        {
            get { return _workMode; }
            set { _workMode = value; OnPropertyChanged(nameof(WorkMode)); }
        }

        public String ReadRepetitions
        {
            get { return _readRepetitions; }
            set
            {
                _readRepetitions = value;

                // Byte range 0 to 255. For example, "300" keeps the text but records an overflow
                // error built from the NumericInfo<Byte> limits.
                ValidateAndGetNumeric(nameof(ReadRepetitions), _readRepetitions, out Byte dummy);

                OnPropertyChanged(nameof(ReadRepetitions));
            }
        }

        public String UseCounterThreshold
        {
            get { return _useCounterThreshold; }
            set
            {
                _useCounterThreshold = value;

                ValidateAndGetNumeric(nameof(UseCounterThreshold), _useCounterThreshold, out UInt16 dummy);

                OnPropertyChanged(nameof(UseCounterThreshold));
            }
        }

        public String SectorNumber
        {
            get { return _sectorNumber; }
            set
            {
                _sectorNumber = value;

                ValidateAndGetNumeric(nameof(SectorNumber), _sectorNumber, out Byte dummy);

                OnPropertyChanged(nameof(SectorNumber));
            }
        }

        public ELock7001KeyType ReadKey
        {
            get { return _readKey; }
            set { _readKey = value; OnPropertyChanged(nameof(ReadKey)); }
        }

        public ELock7001KeyType WriteKey
        {
            get { return _writeKey; }
            set { _writeKey = value; OnPropertyChanged(nameof(WriteKey)); }
        }

        public String MasterCard1
        {
            get { return _masterCard1; }
            set
            {
                _masterCard1 = value;

                // Parsed with NumberStyles.AllowHexSpecifier into a UInt64, so the default "00"
                // gives zero and the value must fit 64 bits.
                ValidateAndGetNumeric(nameof(MasterCard1), _masterCard1, out UInt64 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(MasterCard1));
            }
        }

        public String MasterCard2
        {
            get { return _masterCard2; }
            set
            {
                _masterCard2 = value;

                ValidateAndGetNumeric(nameof(MasterCard2), _masterCard2, out UInt64 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(MasterCard2));
            }
        }

        public String MasterCard3
        {
            get { return _masterCard3; }
            set
            {
                _masterCard3 = value;

                ValidateAndGetNumeric(nameof(MasterCard3), _masterCard3, out UInt64 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(MasterCard3));
            }
        }

        public String SiteKey
        {
            get { return _siteKey; }
            set
            {
                _siteKey = value;

                // Unlike the numeric fields, SiteKey gets only the emptiness and minimum-length
                // checks of ValidateSiteKey. Its content is converted with StringToByteArray only
                // when writing.
                ValidateSiteKey();

                OnPropertyChanged(nameof(SiteKey));
            }
        }

        public String SubFID
        {
            get { return _subFID; }
            set
            {
                _subFID = value;

                ValidateAndGetNumeric(nameof(SubFID), _subFID, out Byte dummy);

                OnPropertyChanged(nameof(SubFID));
            }
        }

        public String FID02
        {
            get { return _fid02; }
            set
            {
                _fid02 = value;

                ValidateAndGetNumeric(nameof(FID02), _fid02, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID02));
            }
        }

        public String FID03
        {
            get { return _fid03; }
            set
            {
                _fid03 = value;

                ValidateAndGetNumeric(nameof(FID03), _fid03, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID03));
            }
        }

        public String FID04
        {
            get { return _fid04; }
            set
            {
                _fid04 = value;

                ValidateAndGetNumeric(nameof(FID04), _fid04, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID04));
            }
        }
        public String FID05
        {
            get { return _fid05; }
            set
            {
                _fid05 = value;

                ValidateAndGetNumeric(nameof(FID05), _fid05, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID05));
            }
        }
        public String FID06
        {
            get { return _fid06; }
            set
            {
                _fid06 = value;

                ValidateAndGetNumeric(nameof(FID06), _fid06, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID06));
            }
        }

        public String FID07
        {
            get { return _fid07; }
            set
            {
                _fid07 = value;

                ValidateAndGetNumeric(nameof(FID07), _fid07, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID07));
            }
        }

        public String FID08
        {
            get { return _fid08; }
            set
            {
                _fid08 = value;

                ValidateAndGetNumeric(nameof(FID08), _fid08, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID08));
            }
        }

        public String FID09
        {
            get { return _fid09; }
            set
            {
                _fid09 = value;

                ValidateAndGetNumeric(nameof(FID09), _fid09, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID09));
            }
        }

        public String FID10
        {
            get { return _fid10; }
            set
            {
                _fid10 = value;

                ValidateAndGetNumeric(nameof(FID10), _fid10, out UInt32 dummy, NumberStyles.AllowHexSpecifier);

                OnPropertyChanged(nameof(FID10));
            }
        }

        public ICommand ReadSettingsCommand
        {
            get
            {
                // Created once on first access and then cached. Its predicate returns false while
                // IsBusy is set, so all three commands share one gate.
                return _readSettingsCommand ?? (
                    _readSettingsCommand = new RelayCommandAsync(OnReadSettings, (p) => { return !IsBusy; })
                );
            }
        }

        public ICommand WriteSettingsCommand
        {
            get
            {
                return _writeSettingsCommand ?? (
                    _writeSettingsCommand = new RelayCommandAsync(OnWriteSettings, (p) => { return !IsBusy; })
                );
            }
        }

        public ICommand WriteAllCommand
        {
            get
            {
                return _writeAllCommand ?? (
                    _writeAllCommand = new RelayCommandAsync(OnWriteAll, (p) => { return !IsBusy; })
                );
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Takes the lock handle used for all device access; nothing is opened here.
        /// </summary>
        public ELock7001ConfigureLockTab(ELock7001 eLock)
        {
            _eLock = eLock;

            CurrentTime = new TimeContext();

            // Defaults are assigned through the properties, so each one runs its validation once.
            // SiteKey = String.Empty therefore starts the tab with a field-empty error, and the
            // hex fields set to "00" parse to zero.
            LockNumber = (1).ToString();
            WorkMode = ELock7001WorkMode.FreeLocker;
            ReadRepetitions = (3).ToString();
            UseCounterThreshold = (36000).ToString();
            SectorNumber = (4).ToString();
            ReadKey = ELock7001KeyType.KeyA;
            WriteKey = ELock7001KeyType.KeyB;
            MasterCard1 = "00";
            MasterCard2 = "00";
            MasterCard3 = "00";
            SiteKey = String.Empty;
            SubFID = (0).ToString();
            FID02 = "00";
            FID03 = "00";
            FID04 = "00";
            FID05 = "00";
            FID06 = "00";
            FID07 = "00";
            FID08 = "00";
            FID09 = "00";
            FID10 = "00";
        }

        #endregion

        #region INavigatable

        /// <summary>
        /// Both navigation callbacks are empty, so these methods never reset the field values when
        /// the tab is left or entered.
        /// </summary>
        public void OnNavigatedFrom(Object parameter)
        {

        }

        public void OnNavigatedTo(Object parameter)
        {
           
        }

        #endregion

        /// <summary>
        /// Reads the lock's configuration and overwrites every field with it. If ReadConfig returns
        /// null, the fields keep their current text.
        /// </summary>
        private async Task OnReadSettings(object p, CancellationToken ct)
        {
            await HandleAction(async () => {
                // ReadConfig runs on a worker thread, and the assignments below run after the
                // await.
                var cfg = await Task.Run(() => _eLock.ReadConfig());
                if (cfg != null)
                {
                    // Each assignment goes through its property setter, so read values are
                    // validated again and their errors refreshed just like typed input.
                    CurrentTime = TimeContext.FromDateTime(((ELock7001Config)cfg).dateTime);
                    LockNumber = ((ELock7001Config)cfg).LockNumber.ToString();
                    WorkMode = ((ELock7001Config)cfg).WorkMode;
                    ReadRepetitions = ((ELock7001Config)cfg).ReadRepetitions.ToString();
                    UseCounterThreshold = ((ELock7001Config)cfg).UseCounterThreshold.ToString();
                    SectorNumber = ((ELock7001Config)cfg).SectorNumber.ToString();
                    ReadKey = ((ELock7001Config)cfg).ReadKey;
                    WriteKey = ((ELock7001Config)cfg).WriteKey;
                    // Master cards and FIDs are turned into text with IntToHex, and the setters
                    // parse that text back with AllowHexSpecifier.
                    MasterCard1 = ((ELock7001Config)cfg).MasterCard1.IntToHex();
                    MasterCard2 = ((ELock7001Config)cfg).MasterCard2.IntToHex();
                    MasterCard3 = ((ELock7001Config)cfg).MasterCard3.IntToHex();
                    SiteKey = ((ELock7001Config)cfg).SiteKey.ByteArrayToString();
                    SubFID = ((ELock7001Config)cfg).SubFID.ToString();
                    FID02 = Converters.IntToHex(((ELock7001Config)cfg).Fid02);
                    FID03 = Converters.IntToHex(((ELock7001Config)cfg).Fid03);
                    FID04 = Converters.IntToHex(((ELock7001Config)cfg).Fid04);
                    FID05 = Converters.IntToHex(((ELock7001Config)cfg).Fid05);
                    FID06 = Converters.IntToHex(((ELock7001Config)cfg).Fid06);
                    FID07 = Converters.IntToHex(((ELock7001Config)cfg).Fid07);
                    FID08 = Converters.IntToHex(((ELock7001Config)cfg).Fid08);
                    FID09 = Converters.IntToHex(((ELock7001Config)cfg).Fid09);
                    FID10 = Converters.IntToHex(((ELock7001Config)cfg).Fid10);
                }
            });
        }

        /// <summary>
        /// A single write with no follow-up callback, so LockNumber stays as typed.
        /// </summary>
        private async Task OnWriteSettings(object p, CancellationToken ct)
        {
            await WriteSettings(null);
        }

        /// <summary>
        /// Programs several locks in a row: writes the settings like OnWriteSettings and, once the
        /// write succeeded, steps LockNumber on by one for the next lock connected.
        /// </summary>
        private async Task OnWriteAll(object p, CancellationToken ct)
        {
            // The next number comes from cfg as returned by WriteConfig, not from the text field.
            // For example, writing lock 7 leaves LockNumber at "8". From 65535, the result 65536
            // fails the setter's UInt16 parse, and the field shows an overflow error.
            await WriteSettings(cfg => LockNumber = (cfg.LockNumber + 1).ToString());
        }

        /// <summary>
        /// Shared by both write commands. It validates every field into a fresh config, writes it,
        /// and then calls onWritten (null for a single write) before showing the success message.
        /// </summary>
        private async Task WriteSettings(Action<ELock7001Config> onWritten)
        {
            await HandleAction(async () => {
                ELock7001Config cfg = new ELock7001Config();

                // Each result is kept in its own variable, so every field is parsed and every
                // error is shown at once instead of stopping at the first failure. The out
                // argument writes straight into the matching cfg field, and T is inferred from
                // that field's type.
                var lockNumberValidation = ValidateAndGetNumeric(nameof(LockNumber), LockNumber, out cfg.LockNumber);
                var readRepetitionsValidation = ValidateAndGetNumeric(nameof(ReadRepetitions), ReadRepetitions, out cfg.ReadRepetitions);
                var useCounterThresholdValidation = ValidateAndGetNumeric(nameof(UseCounterThreshold), UseCounterThreshold, out cfg.UseCounterThreshold);
                var sectorNumberValidation = ValidateAndGetNumeric(nameof(SectorNumber), SectorNumber, out cfg.SectorNumber);
                var masterCard1Validation = ValidateAndGetNumeric(nameof(MasterCard1), MasterCard1, out cfg.MasterCard1, NumberStyles.AllowHexSpecifier);
                var masterCard2Validation = ValidateAndGetNumeric(nameof(MasterCard2), MasterCard2, out cfg.MasterCard2, NumberStyles.AllowHexSpecifier);
                var masterCard3Validation = ValidateAndGetNumeric(nameof(MasterCard3), MasterCard3, out cfg.MasterCard3, NumberStyles.AllowHexSpecifier);
                var siteKeyValidation = ValidateSiteKey();
                var subFIDValidation = ValidateAndGetNumeric(nameof(SubFID), SubFID, out cfg.SubFID);
                var fid02Validation = ValidateAndGetNumeric(nameof(FID02), FID02, out cfg.Fid02, NumberStyles.AllowHexSpecifier);
                var fid03Validation = ValidateAndGetNumeric(nameof(FID03), FID03, out cfg.Fid03, NumberStyles.AllowHexSpecifier);
                var fid04Validation = ValidateAndGetNumeric(nameof(FID04), FID04, out cfg.Fid04, NumberStyles.AllowHexSpecifier);
                var fid05Validation = ValidateAndGetNumeric(nameof(FID05), FID05, out cfg.Fid05, NumberStyles.AllowHexSpecifier);
                var fid06Validation = ValidateAndGetNumeric(nameof(FID06), FID06, out cfg.Fid06, NumberStyles.AllowHexSpecifier);
                var fid07Validation = ValidateAndGetNumeric(nameof(FID07), FID07, out cfg.Fid07, NumberStyles.AllowHexSpecifier);
                var fid08Validation = ValidateAndGetNumeric(nameof(FID08), FID08, out cfg.Fid08, NumberStyles.AllowHexSpecifier);
                var fid09Validation = ValidateAndGetNumeric(nameof(FID09), FID09, out cfg.Fid09, NumberStyles.AllowHexSpecifier);
                var fid10Validation = ValidateAndGetNumeric(nameof(FID10), FID10, out cfg.Fid10, NumberStyles.AllowHexSpecifier);

                // If any field fails, the device write is skipped and only the warning is shown.
                // HandleAction still opens and closes the port around this check.
                if (lockNumberValidation && readRepetitionsValidation && useCounterThresholdValidation && sectorNumberValidation
                    && masterCard1Validation && masterCard2Validation && masterCard3Validation && siteKeyValidation
                    && subFIDValidation && fid02Validation && fid03Validation && fid04Validation && fid05Validation && fid06Validation
                    && fid07Validation && fid08Validation && fid09Validation && fid10Validation)
                {
                    // Enum-backed settings come from fixed selections and are copied without
                    // validation. SiteKey has already passed ValidateSiteKey, so it is non-empty
                    // and at least SITE_KEY_LEN characters long.
                    cfg.WorkMode = WorkMode;
                    cfg.ReadKey = ReadKey;
                    cfg.WriteKey = WriteKey;
                    cfg.SiteKey = SiteKey.StringToByteArray();

                    // The lock's clock is written together with the settings, taken from the
                    // time shown on screen.
                    cfg.dateTime = CurrentTime.DateTime;

                    // WriteConfig takes cfg by ref, so the lock API may change the local config;
                    // only onWritten reads it back afterwards.
                    await Task.Run(() => _eLock.WriteConfig(ref cfg));
                    // Reached only when WriteConfig returns without throwing. An
                    // ELock7001Exception skips both this call and the success message, and
                    // HandleAction shows that exception instead.
                    onWritten?.Invoke(cfg);

                    MessageBox.Show(Resources.Message_ConfigWriteSuccess, Resources.WindowTitle_Success
                        , MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK);
                }
                else
                {
                    MessageBox.Show(Resources.ExMsg_CheckFieldsFill, Resources.WarningWindowTitle,
                        MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.OK);
                }
            });
        }

        /// <summary>
        /// Wraps every device action. It applies the port and busy guards, opens the lock, runs the
        /// action, reports failures, and always releases the port.
        /// </summary>
        private async Task HandleAction(Func<Task> action)
        {
            // With no port or with an action already running, it returns silently and leaves
            // IsBusy unchanged.
            if (String.IsNullOrEmpty(_selectedPort))
                return;

            if (IsBusy)
                return;

            // Set before the try block so the finally block always resets it, whatever the
            // outcome.
            IsBusy = true;

            try
            {
                // A false result from Open is reported as a connection failure, and the action is
                // not run.
                if (_eLock.Open(_selectedPort))
                {
                    // Awaited so that an exception from the action's worker-thread call reaches
                    // the catch below.
                    await action?.Invoke();
                }
                else
                {
                    MessageBox.Show(Resources.ExMsg_FailedLockConnection, Resources.ErrorWindowTitle
                        , MessageBoxButton.OK, MessageBoxImage.Error);
                }

            }
            catch (ELock7001Exception ex)
            {
                // Only ELock7001Exception is caught and shown. Other exceptions propagate to the
                // command after the finally block has run.
                MessageBox.Show(ex.Message, Resources.ErrorWindowTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                // Close runs even when Open failed or the action threw.
                _eLock.Close();
                IsBusy = false;
            }
        }

        /// <summary>
        /// Parses value into the numeric type T and records the outcome as the property's error
        /// state. Returns true with the parsed number, or false with default(T).
        /// </summary>
        private Boolean ValidateAndGetNumeric<T>(String propertyName, String value, out T resultValue, NumberStyles style = NumberStyles.Integer)
        {
            const Boolean FAILED_VALIDATION = false;
            const Boolean SUCCESS_VALIDATION = true;

            // The range message is built only when an overflow occurs, with @L@ and @R@ replaced
            // by T's limits, for example 0 and 255 for Byte.
            String OverflowMessage()
            {
                var minValue = NumericInfo<T>.MinValue;
                var maxValue = NumericInfo<T>.MaxValue;

                var message = Resources.ValidateError_OverflowValue;
                message = message.Replace("@L@", minValue.ToString());
                message = message.Replace("@R@", maxValue.ToString());

                return message;
            }
            
            // Old errors are cleared first, so a successful parse leaves the property without
            // errors.
            ClearErrors(propertyName);

            // The out parameter must be assigned on every path, and default is what callers
            // receive on failure.
            resultValue = default;

            Boolean validateResult = FAILED_VALIDATION;

            try
            {
                resultValue = NumericInfo<T>.Parse(value, style);
                validateResult = SUCCESS_VALIDATION;
            }
            catch (OverflowException)
            {
                AddError(propertyName, OverflowMessage());
            }
            catch (ArgumentNullException)
            {
                // Null input is reported the same way as an empty field.
                AddError(propertyName, Resources.ValidateError_FieldIsEmpty);
            }
            catch (FormatException ex)
            {
                // Empty text gets the field-empty message instead of the parser's format message.
                // Other bad text, such as "12x" in a decimal field, shows the exception's own
                // message.
                if (value.Length == 0)
                    AddError(propertyName, Resources.ValidateError_FieldIsEmpty);
                else
                    AddError(propertyName, ex.Message);
            }

            return validateResult;
        }

        /// <summary>
        /// Checks the current SiteKey property text for presence and length only; its characters
        /// are not inspected here.
        /// </summary>
        private Boolean ValidateSiteKey()
        {
            const Boolean FAILED_VALIDATION = false;
            const Boolean SUCCESS_VALIDATION = true;

            var invalidMinLengthMessage = Resources.ValidateError_InvalidMinLength.Replace("@L@", SITE_KEY_LEN.ToString());
            var propertyName = nameof(SiteKey);
            var validationResult = SUCCESS_VALIDATION;

            ClearErrors(propertyName);

            // Null or empty text yields the field-empty error. A 31-character key yields the
            // minimum-length message with @L@ replaced by 32.
            if (String.IsNullOrEmpty(SiteKey))
            {
                AddError(propertyName, Resources.ValidateError_FieldIsEmpty);
                validationResult = FAILED_VALIDATION;
            }
            else if (SiteKey.Length < SITE_KEY_LEN)
            {
                AddError(propertyName, invalidMinLengthMessage);
                validationResult = FAILED_VALIDATION;
            }

            return validationResult;
        }

    }
}
