/*
 * Drives a lock-configuration tab that polls a card reader, encodes or reads a settings card,
 * encodes a battery card and captures card UIDs into the programming and two admin ID fields. One
 * _state value keeps these jobs apart: a one-second detection timer probes the card only while the
 * tab is free, the read/write commands hold the reader alone, and a 100 ms capture timer polls for
 * a UID until one arrives or its toggle is cleared. Most settings live in CardWorkerHelper and the
 * properties pass through to it. The hex string fields are kept here, checked through the base
 * class error store, and turned into bytes only once valid. Detection runs only between
 * OnNavigatedTo and OnNavigatedFrom.
 */
namespace LockConfigurator.ViewModels;

using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Microsoft.Extensions.Logging;
using Navigation;
using LockConfigurator.Common;
using LockConfigurator.Models;
using LockConfigurator.Properties;
using TorveRel.Cards;
using Util;

public class ELock7019ConfigureLockTab : BaseViewModel, INavigatable
{
    #region Constants
    /// <summary>
    /// Used only as the period of the card-detection timer; the capture timer polls every 100 ms
    /// and has no time limit.
    /// </summary>
    const short CAPTURE_TIMEOUT_MSECS = 1000;
    /// <summary>
    /// A card ID string must be exactly 8 or exactly 14 characters long; a 10-character ID fails
    /// ValidateUidLen.
    /// </summary>
    const int CARD_UID_MIN_CHAR_LEN = 8;
    const int CARD_UID_MAX_CHAR_LEN = 14;
    #endregion

    /// <summary>
    /// The numeric order matters because commands compare states with &gt; and &gt;=. Free and
    /// Detect allow every command, Capture allows only the capture commands, and Rw blocks them
    /// all. A value added out of order would change which commands are enabled.
    /// </summary>
    private enum TabStates : int
    {
        FreeState = 0,
        DetectState = 1,
        CaptureState = 2,
        RwState = 3
    }

    #region Logger
    private readonly ILogger<ELock7019ConfigureLockTab> _logger;
    #endregion

    #region Private fields
    private readonly AsyncTimer _detectCardTimer;
    private DispatcherTimer _captureTimer;
    /// <summary>
    /// Set by HandleCardCapture and cleared by StopCaptureUid; the capture tick passes it the UID
    /// string, and it writes the chosen card ID property.
    /// </summary>
    private Action<string> _captureResultAction;
    /// <summary>
    /// Unchecks the toggle of the field being captured; StopCaptureUid runs it once when the
    /// capture stops.
    /// </summary>
    private Action _captureFinishedAction;
    /// <summary>
    /// Written by the detection tick, the commands and StopCaptureUid, and set back to FreeState on
    /// each of their exit paths.
    /// </summary>
    private TabStates _state;
    private bool _isProgrammCapture;
    private bool _isAdmin2Capture;
    private bool _isAdmin1Capture;
    private string _adminCardId2;
    private string _adminCardId1;
    private string _programmingCardId;
    private string _accessKeyString;
    private CardStatus _detectedCardStatus;
    /// <summary>
    /// Kept here as well as in CardWorkerHelper, so reading a card can refresh it without the
    /// setter pushing it back.
    /// </summary>
    private byte[] _settingsCardUid;

    private ICommand _encodingSettingsCardCommand;
    private ICommand _readSettingsCardCommand;
    private ICommand _captureProgrammCardCommand;
    private ICommand _captureAdmin1CardCommand;
    private ICommand _captureAdmin2CardCommand;
    private ICommand _encodingBattaryCardCommand;
    private ICommand _clearCommand;
    /// <summary>
    /// Holds most of the configuration, and every reader call in this class goes through it.
    /// </summary>
    private CardWorkerHelper CardWorkerHelper { get; }
    #endregion

    public bool IsProgrammCapture
    {
        get => _isProgrammCapture;
        set
        {
            _isProgrammCapture = value;
            OnPropertyChanged(nameof(IsProgrammCapture));
        }
    }
    public bool IsAdmin1Capture
    {
        get => _isAdmin1Capture;
        set
        {
            _isAdmin1Capture = value;
            OnPropertyChanged(nameof(IsAdmin1Capture));
        }
    }
    public bool IsAdmin2Capture
    {
        get => _isAdmin2Capture;
        set
        {
            _isAdmin2Capture = value;
            OnPropertyChanged(nameof(IsAdmin2Capture));
        }
    }
    public int FromLockNumber
    {
        get => CardWorkerHelper.FromLockNumber;
        set
        {
            // The value is stored even when it is zero; the check only adds a binding error and
            // does not refuse the assignment.
            CardWorkerHelper.FromLockNumber = value;
            ValidateLockNumber(nameof(FromLockNumber), CardWorkerHelper.FromLockNumber);
            OnPropertyChanged(nameof(FromLockNumber));
        }
    }
    public int ToLockNumber
    {
        get => CardWorkerHelper.ToLockNumber;
        set
        {
            CardWorkerHelper.ToLockNumber = value;
            ValidateLockNumber(nameof(ToLockNumber), CardWorkerHelper.ToLockNumber);
            OnPropertyChanged(nameof(ToLockNumber));
        }
    }
    public CardStatus DetectedCardStatus
    {
        get => _detectedCardStatus;
        set
        {
            _detectedCardStatus = value;
            OnPropertyChanged(nameof(DetectedCardStatus));
            OnPropertyChanged(nameof(DetectedCardStatusStr));
        }
    }
    /// <summary>
    /// Any status other than the three handled here shows as an empty string.
    /// </summary>
    public string DetectedCardStatusStr => DetectedCardStatus switch
    {
        CardStatus.CardNotFound => Resources.DetectedCardStatuses_CardNotFound,
        CardStatus.BadCard => Resources.DetectedCardStatuses_BadCard,
        CardStatus.GoodCard => Resources.DetectedCardStatuses_GoodCard,
        _ => ""
    };
    public WorkMode WorkingMode
    {
        get => CardWorkerHelper.WorkingMode;
        set
        {
            CardWorkerHelper.WorkingMode = value;
            OnPropertyChanged(nameof(WorkingMode));
            OnPropertyChanged(nameof(IsFreeKeyOrBindNumber));
        }
    }
    /// <summary>
    /// True for FreeKey and BindNumber; the WorkingMode setter raises its change notification so
    /// bindings refresh.
    /// </summary>
    public bool IsFreeKeyOrBindNumber => (WorkMode.FreeKey == WorkingMode || WorkMode.BindNumber == WorkingMode);
    public short BlockNumber
    {
        get => CardWorkerHelper.BlockNumber;
        set
        {
            CardWorkerHelper.BlockNumber = value;
            OnPropertyChanged(nameof(BlockNumber));
        }
    }
    public string AccessKeyString
    {
        get => _accessKeyString;
        set
        {
            _accessKeyString = value;
            // Only a key that passes ValidateAccessKey replaces the bytes in CardWorkerHelper; an
            // invalid or empty string leaves the previous AccessKey there while the text box shows
            // the error.
            if (ValidateAccessKey())
            {
                AccessKey = Converters.StringToByteArray(_accessKeyString);
            }
            OnPropertyChanged(nameof(AccessKeyString));
        }
    }
    public byte[] AccessKey
    {
        get => CardWorkerHelper.AccessKey;
        set
        {
            CardWorkerHelper.AccessKey = value;
            OnPropertyChanged(nameof(AccessKey));
        }
    }
    public string ProgrammingCardId
    {
        get => _programmingCardId;
        set
        {
            _programmingCardId = value;
            ValidateCardUid();
            OnPropertyChanged(nameof(ProgrammingCardId));
        }
    }
    public string AdminCardId1
    {
        get => _adminCardId1;
        set
        {
            _adminCardId1 = value;
            ValidateCardUid();
            OnPropertyChanged(nameof(AdminCardId1));
        }
    }
    public string AdminCardId2
    {
        get => _adminCardId2;
        set
        {
            _adminCardId2 = value;
            ValidateCardUid();
            OnPropertyChanged(nameof(AdminCardId2));
        }
    }
    public TimeContext CurrentTime
    {
        // If the helper has no time yet, the getter creates one and stores it in the helper, so
        // the first read changes state.
        get => CardWorkerHelper.CurrentTime ??= new TimeContext();
        set
        {
            CardWorkerHelper.CurrentTime = value;
            OnPropertyChanged(nameof(CurrentTime));
        }
    }
    public byte[] SettingsCardUid
    {
        get => _settingsCardUid;
        set
        {
            _settingsCardUid = value;
            CardWorkerHelper.SettingsCardUid = _settingsCardUid;
            OnPropertyChanged(nameof(SettingsCardUid));
        }
    }

    /// <summary>
    /// Each command is built once, on first access. Read, write, battery and clear are enabled only
    /// in Free or Detect. The capture commands stay enabled during a capture, so the same toggle
    /// can end it or another field can take it over.
    /// </summary>
    public ICommand EncodingSettingsCardCommand => _encodingSettingsCardCommand ??=
        new RelayCommandAsync(OnEncodingSettingsCard, p => (TabStates.CaptureState > _state));
    public ICommand ReadSettingsCardCommand => _readSettingsCardCommand ??=
        new RelayCommandAsync(OnReadSettingsCard, p => (TabStates.CaptureState > _state));
    public ICommand CaptureProgrammCardCommand => _captureProgrammCardCommand ??=
        new RelayCommandAsync(OnCaptureProgrammCard, p => (TabStates.RwState > _state));
    public ICommand CaptureAdmin1CardCommand => _captureAdmin1CardCommand ??=
        new RelayCommandAsync(OnCaptureAdmin1Card, p => (TabStates.RwState > _state));
    public ICommand CaptureAdmin2CardCommand => _captureAdmin2CardCommand ??= 
        new RelayCommandAsync(OnCaptureAdmin2Card, p => (TabStates.RwState > _state));
    public ICommand EncodingBattaryCardCommand => _encodingBattaryCardCommand ??= 
        new RelayCommandAsync(OnEncodingBattaryCard, p => (TabStates.CaptureState > _state));
    public ICommand ClearCommand => _clearCommand ??=
        new RelayCommand(OnClear, p => (TabStates.CaptureState > _state));

    public ELock7019ConfigureLockTab(ILogger<ELock7019ConfigureLockTab> logger, CardWorkerHelper cwHelper)
    {
        _logger = logger;
        CardWorkerHelper = cwHelper;
        // Runs before the timers exist and touches only properties and validation. It fills the
        // fields with defaults and leaves empty-field errors on the key and card ID boxes.
        OnClear();

        _detectCardTimer = new AsyncTimer() { Interval = TimeSpan.FromMilliseconds(CAPTURE_TIMEOUT_MSECS) };
        _captureTimer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(100) };
        // Each tick asks the reader for a UID, and null means no card yet, so polling goes on.
        // When a UID arrives, the result action gets its string from Converters.ByteArrayToString
        // first, and only then is capture stopped. The target property is therefore set while the
        // state is still CaptureState. Exceptions are logged and the timer keeps running.
        _captureTimer.Tick += (s, ev) =>
        {
            try
            {
                var uid = CardWorkerHelper.GetCardUid();
                if (uid != null)
                {
                    _captureResultAction?.Invoke(Converters.ByteArrayToString(uid!));
                    StopCaptureUid();
                }
            }   
            catch (Exception e)
            {
                _logger?.LogError(e, e.Message);
            }
        };
    }
    public void OnNavigatedTo(object? parameter)
    {
        // Subscribing here and unsubscribing in OnNavigatedFrom keeps probing to the time the tab
        // is shown; NavigationService calls the two in that order when it switches views.
        _detectCardTimer.TickAsync += OnDetectCardTimeoutAsync;
        _detectCardTimer.Start();
    }
    public void OnNavigatedFrom(object? parameter)
    {
        _detectCardTimer.TickAsync -= OnDetectCardTimeoutAsync;
        _detectCardTimer.Stop();
    }

    /// <summary>
    /// Only zero is rejected, so negative numbers and a From larger than To pass. Errors are
    /// cleared first so that a corrected value drops its old error.
    /// </summary>
    bool ValidateLockNumber(string prop, int value)
    {
        ClearErrors(prop);
        if (value == 0)
        {
            AddError(prop, Resources.FailedZeroLockNumber);
            return false;
        }
        return true;
    }
    private bool ValidateAccessKey()
    {
        // Empty or non-hex input fails first. After that at least 12 characters are needed: 11
        // fails, while 12 or more pass, since no upper bound is checked here.
        ClearErrors(nameof(AccessKeyString));
        if (!ValidateHexString(nameof(AccessKeyString), AccessKeyString))
        {
            return false;
        }
        if (12 > AccessKeyString!.Length)
        {
            AddError(nameof(AccessKeyString), Resources.FailedPasswordStringLenMessage);
            return false;
        }
        return true;
    }
    bool ValidateHexString(string prop, string? value)
    {
        // Adds errors but never clears them; each caller clears the property's errors before
        // calling.
        if (string.IsNullOrWhiteSpace(value))
        {
            AddError(prop, Resources.ValidateError_FieldIsEmpty);
            return false;
        }
        // The resource pattern describes a non-hex string, so a match is the failure case.
        if (Regex.IsMatch(value!, Resources.RegexNotHexString))
        {
            AddError(prop, Resources.FailedHexStringMessage);
            return false;
        }
        return true;
    }
    bool ValidateUidLen(string prop, string? value)
    {
        // Other property names pass unchecked. The null-forgiving access holds because callers
        // reach this only after ValidateHexString has rejected null or blank values.
        if (prop == nameof(ProgrammingCardId) || prop == nameof(AdminCardId1) || prop == nameof(AdminCardId2))
        {
            if (value!.Length != CARD_UID_MIN_CHAR_LEN && value.Length != CARD_UID_MAX_CHAR_LEN)
            {
                AddError(prop, Resources.FailedCardUidMessage);
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Checks the three card IDs for duplicates and format together, since any one setter can make
    /// another field valid or invalid; once all three are valid they are all stored.
    /// </summary>
    bool ValidateCardUid()
    {
        bool valid = true;
        ClearErrors(nameof(ProgrammingCardId));
        ClearErrors(nameof(AdminCardId1));
        ClearErrors(nameof(AdminCardId2));

        // IDs are compared character by character with SequenceEqual, so the check is
        // case-sensitive: 0A1B2C3D and 0a1b2c3d count as different. When all three are equal, all
        // three fields are flagged. The pairwise checks below run only while nothing is flagged,
        // so at most one pair gets marked.
        if (!string.IsNullOrEmpty(_programmingCardId)
                && !string.IsNullOrEmpty(_adminCardId1)
                    && !string.IsNullOrEmpty(_adminCardId2)
                        && _programmingCardId.SequenceEqual(_adminCardId1)
                            && _programmingCardId.SequenceEqual(_adminCardId2))
        {
            AddError(nameof(ProgrammingCardId), Resources.FailedDoublicateCardUidMessage);
            AddError(nameof(AdminCardId1), Resources.FailedDoublicateCardUidMessage);
            AddError(nameof(AdminCardId2), Resources.FailedDoublicateCardUidMessage);
            valid = false;
        }
        // Example: programming A, admin1 A and admin2 B flag the first two here, and admin2 is
        // then checked only for format.
        if (valid 
            && !string.IsNullOrEmpty(_programmingCardId) 
                && !string.IsNullOrEmpty(_adminCardId1) 
                    && _programmingCardId.SequenceEqual(_adminCardId1))
        {
            AddError(nameof(ProgrammingCardId), Resources.FailedDoublicateCardUidMessage);
            AddError(nameof(AdminCardId1), Resources.FailedDoublicateCardUidMessage);
            valid = false;
        }
        if (valid 
            && !string.IsNullOrEmpty(_programmingCardId) 
                && !string.IsNullOrEmpty(_adminCardId2) 
                    && _programmingCardId.SequenceEqual(_adminCardId2))
        {
            AddError(nameof(ProgrammingCardId), Resources.FailedDoublicateCardUidMessage);
            AddError(nameof(AdminCardId2), Resources.FailedDoublicateCardUidMessage);
            valid = false;
        }
        // Reached only when the programming ID differs from both admin IDs, for example
        // programming C with both admin IDs A.
        if (valid 
            && !string.IsNullOrEmpty(_adminCardId1) 
                && !string.IsNullOrEmpty(_adminCardId2) 
                    && _adminCardId1.SequenceEqual(_adminCardId2))
        {
            AddError(nameof(AdminCardId1), Resources.FailedDoublicateCardUidMessage);
            AddError(nameof(AdminCardId2), Resources.FailedDoublicateCardUidMessage);
            valid = false;
        }
        // A field already marked duplicate is not checked again for format. Each check can only
        // clear valid, so a bad field makes the result false whichever field it is.
        if (!HaveError(nameof(ProgrammingCardId)))
        {
            valid &= ValidateHexString(nameof(ProgrammingCardId), ProgrammingCardId) && ValidateUidLen(nameof(ProgrammingCardId), ProgrammingCardId);
        }
        if (!HaveError(nameof(AdminCardId1)))
        {
            valid &= ValidateHexString(nameof(AdminCardId1), AdminCardId1) && ValidateUidLen(nameof(AdminCardId1), AdminCardId1);
        }
        if (!HaveError(nameof(AdminCardId2)))
        {
            valid &= ValidateHexString(nameof(AdminCardId2), AdminCardId2) && ValidateUidLen(nameof(AdminCardId2), AdminCardId2);
        }
        // valid can be true only if all three IDs passed the hex check, so none is empty and the
        // null-forgiving conversions hold; otherwise the helper keeps its previous bytes.
        if (valid)
        {
            CardWorkerHelper.ProgrammingCardId = Converters.StringToByteArray(_programmingCardId!);
            CardWorkerHelper.AdminCardId1 = Converters.StringToByteArray(_adminCardId1!);
            CardWorkerHelper.AdminCardId2 = Converters.StringToByteArray(_adminCardId2!);
        }
        return valid;
    }

    private async Task OnDetectCardTimeoutAsync(object? sender, EventArgs ea, CancellationToken ct)
    {
        // Skips the tick when a command or capture holds the reader, and also when an earlier
        // probe is still in DetectState.
        if (_state > TabStates.FreeState)
        {
            return;
        }
        _state = TabStates.DetectState;
        try
        {
            // The probes run off the calling thread in a fixed order, each only if the one before
            // returned GoodCard. First the client block, then the second client block, both with
            // the default key. Then the first settings block with the settings key, retried with
            // the default key if that gives BadCard. The first result that is not GoodCard ends
            // the chain and is reported.
            CardStatus cardStatus = await Task.Run(() =>
            {
                var cs = CardWorkerHelper.GetCardStatus(
                    Definitions.CLIENT_SECTOR_BLOCK,
                    TorveRel.Cards.Constants.MifareDefaultKey);
                if (cs == CardStatus.GoodCard)
                {
                    cs = CardWorkerHelper.GetCardStatus(
                        Definitions.CLIENT_SECTOR_BLOCK_GEN,
                        TorveRel.Cards.Constants.MifareDefaultKey);
                }
                if (cs == CardStatus.GoodCard)
                {
                    cs = CardWorkerHelper.GetCardStatus(
                        Definitions.SETTINGS_SECTOR_BLOCK_FST,
                        LockConfigurator.Common.Definitions.SETTINGS_CARD_KEY);
                    if (cs == CardStatus.BadCard)
                    {
                        cs = CardWorkerHelper.GetCardStatus(
                            Definitions.SETTINGS_SECTOR_BLOCK_FST,
                            TorveRel.Cards.Constants.MifareDefaultKey);
                    }
                }
                return cs;
            }, ct);
            // A cancelled tick leaves DetectedCardStatus as it was, and the finally block still
            // puts the state back to FreeState.
            if (ct.IsCancellationRequested)
            {
                return;
            }
            DetectedCardStatus = cardStatus;
        }
        catch (OperationCanceledException) { }
        catch (Exception e)
        {
            _logger?.LogError(e, e.Message);
        }
        finally
        {
            _state = TabStates.FreeState;
        }
    }
    private async Task OnEncodingSettingsCard(object p, CancellationToken ct)
    {
        // Refused during a capture or another read/write; from Detect it goes ahead and takes over
        // the state.
        if (_state >= TabStates.CaptureState)
        {
            return;
        }
        _state = TabStates.RwState;
        byte[]? detectedUid = default;
        // Detection stops before the reader is used and restarts in finally, whatever the outcome.
        await _detectCardTimer.StopAsync();
        try
        {
            // All checks run inside the callback, only when the helper passes in the presented
            // card's UID, not before the call. A failed check throws InvalidOperationException,
            // and the matching handler below reports it if it leaves EncodingSettingsCard.
            CardWorkerHelper.EncodingSettingsCard(uid =>
            {
                if (!ValidateLockNumber(nameof(FromLockNumber), CardWorkerHelper.FromLockNumber) || !ValidateLockNumber(nameof(ToLockNumber), CardWorkerHelper.ToLockNumber))
                {
                    throw new InvalidOperationException(Resources.ExMsg_CheckFieldsValid);
                }
                // In Rent mode the card IDs are not checked at all.
                if (WorkMode.Rent != WorkingMode && !ValidateCardUid())
                {
                    throw new InvalidOperationException(Resources.ExMsg_CheckFieldsValid);
                }
                if (!ValidateAccessKey())
                {
                    throw new InvalidOperationException(Resources.ExMsg_CheckFieldsValid);
                }
                byte[]? a1 = CardWorkerHelper.AdminCardId1;
                byte[]? a2 = CardWorkerHelper.AdminCardId2;
                byte[]? a3 = CardWorkerHelper.ProgrammingCardId;
                // A stored admin or programming ID that is null or empty is not compared, as in
                // Rent mode when none was entered. A presented card equal to any stored ID is
                // refused as a settings card.
                var eq1 = null != a1 && 0 < a1.Length;
                var eq2 = null != a2 && 0 < a2.Length;
                var eq3 = null != a3 && 0 < a3.Length;
                if ((eq1 && a1.SequenceEqual(uid))
                    || (eq2 && a2.SequenceEqual(uid))
                        || (eq3 && a3.SequenceEqual(uid)))
                {
                    throw new InvalidOperationException(Resources.ExMsg_SettingsCardUidIsEq);
                }
                // Kept outside the callback so the success handler can store it.
                detectedUid = uid;
                return true;
            });
        }
        catch (SuccessOperationException e)
        {
            // Success is signalled by SuccessOperationException, and only here does the presented
            // UID become SettingsCardUid, which also writes it to the helper. This handler has to
            // stay ahead of catch (Exception).
            SettingsCardUid = detectedUid;
            MessageBox.Show(e.Message,
                Resources.WindowTitle_Success,
                MessageBoxButton.OK,
                MessageBoxImage.Information,
                MessageBoxResult.OK);
        }
        catch (TorveRel.ReaderException e)
        {
            MessageBox.Show(e.Message,
                Resources.WarningWindowTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
        }
        catch (InvalidOperationException e)
        {
            MessageBox.Show(e.Message,
                Resources.WarningWindowTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
        }
        catch (Exception e)
        {
            _logger?.LogError(e, e.Message);
            // Unexpected errors are logged and shown as a general check-the-fields message, not
            // with their own text.
            MessageBox.Show(Resources.ExMsg_CheckFieldsFill,
                Resources.WarningWindowTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
        }
        finally
        {
            _state = TabStates.FreeState;
            _detectCardTimer.Start();
        }
    }
    private async Task OnReadSettingsCard(object p, CancellationToken ct)
    {
        if (_state >= TabStates.CaptureState)
        {
            return;
        }
        _state = TabStates.RwState;
        await _detectCardTimer.StopAsync();
        try
        {
            // The callback refreshes the view after the helper has loaded values into itself.
            // Pass-through properties need only change notifications. The string fields and
            // SettingsCardUid go straight to their backing fields, skipping setters that would
            // check each field alone or push the values back into the helper.
            CardWorkerHelper.ReadSettingsCard(() =>
            {
                OnPropertyChanged(nameof(BlockNumber));
                OnPropertyChanged(nameof(FromLockNumber));
                OnPropertyChanged(nameof(ToLockNumber));
                OnPropertyChanged(nameof(WorkingMode));
                OnPropertyChanged(nameof(IsFreeKeyOrBindNumber));
                OnPropertyChanged(nameof(CurrentTime));
                // A null value read from the card leaves the field as it was.
                if (CardWorkerHelper.AccessKey != null)
                {
                    _accessKeyString = Converters.ByteArrayToString(CardWorkerHelper.AccessKey);
                    OnPropertyChanged(nameof(AccessKeyString));
                    OnPropertyChanged(nameof(AccessKey));
                    ValidateAccessKey();
                }
                if (CardWorkerHelper.AdminCardId1 != null)
                {
                    _adminCardId1 = Converters.ByteArrayToString(CardWorkerHelper.AdminCardId1);
                    OnPropertyChanged(nameof(AdminCardId1));
                }
                if (CardWorkerHelper.AdminCardId2 != null)
                {
                    _adminCardId2 = Converters.ByteArrayToString(CardWorkerHelper.AdminCardId2);
                    OnPropertyChanged(nameof(AdminCardId2));
                }
                if (CardWorkerHelper.ProgrammingCardId != null)
                {
                    _programmingCardId = Converters.ByteArrayToString(CardWorkerHelper.ProgrammingCardId);
                    OnPropertyChanged(nameof(ProgrammingCardId));
                }
                if (CardWorkerHelper.SettingsCardUid != null)
                {
                    _settingsCardUid = CardWorkerHelper.SettingsCardUid;
                    OnPropertyChanged(nameof(SettingsCardUid));
                }
                // Run once, after all three IDs are in place, so duplicates are judged against the
                // new values and not a mix of old and new.
                ValidateCardUid();
            });
        }
        catch (SuccessOperationException e)
        {
            MessageBox.Show(e.Message,
                Resources.WindowTitle_Success,
                MessageBoxButton.OK,
                MessageBoxImage.Information,
                MessageBoxResult.OK);
        }
        catch (TorveRel.ReaderException e)
        {
            MessageBox.Show(e.Message,
                Resources.WarningWindowTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
        }
        catch (InvalidOperationException e)
        {
            MessageBox.Show(e.Message,
                Resources.WarningWindowTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
        }
        catch (Exception e)
        {
            // Unlike encoding, unexpected errors here are only logged, with no message box.
            _logger?.LogError(e, e.Message);
        }
        finally
        {
            _state = TabStates.FreeState;
            _detectCardTimer.Start();
        }
    }
    private async Task OnCaptureProgrammCard(object p, CancellationToken ct)
    {
        // The toggle's current value decides: checked starts capturing into ProgrammingCardId,
        // unchecked stops any running capture. The two admin handlers below work the same way.
        await HandleCardCapture(IsProgrammCapture, (string val) =>
        {
            ProgrammingCardId = val;
        }, () =>
        {
            IsProgrammCapture = false;
        });
    }
    private async Task OnCaptureAdmin1Card(object p, CancellationToken ct)
    {
        await HandleCardCapture(IsAdmin1Capture, (string val) =>
        {
            AdminCardId1 = val;
        }, () =>
        {
            IsAdmin1Capture = false;
        });
    }
    private async Task OnCaptureAdmin2Card(object p, CancellationToken ct)
    {
        await HandleCardCapture(IsAdmin2Capture, (string val) =>
        {
            AdminCardId2 = val;
        }, () =>
        {
            IsAdmin2Capture = false;
        });
    }
    private async Task OnEncodingBattaryCard(object p, CancellationToken ct)
    {
        if (_state >= TabStates.CaptureState)
        {
            return;
        }
        _state = TabStates.RwState;
        await _detectCardTimer.StopAsync();
        try
        {
            // No field is checked before this call, and the outcome is reported through the same
            // exception handlers as for the settings card.
            CardWorkerHelper.EncodingBattaryCard();
        }
        catch (SuccessOperationException e)
        {
            MessageBox.Show(e.Message,
                Resources.WindowTitle_Success,
                MessageBoxButton.OK,
                MessageBoxImage.Information,
                MessageBoxResult.OK);
        }
        catch (TorveRel.ReaderException e)
        {
            MessageBox.Show(e.Message,
                Resources.WarningWindowTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
        }
        catch (InvalidOperationException e)
        {
            MessageBox.Show(e.Message,
                Resources.WarningWindowTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Warning,
                MessageBoxResult.OK);
        }
        catch (Exception e)
        {
            _logger?.LogError(e, e.Message);
        }
        finally
        {
            _state = TabStates.FreeState;
            _detectCardTimer.Start();
        }
    }
    private async Task HandleCardCapture(bool isChecked, Action<string> setUidAction, Action setFinishedAction)
    {
        // Capturing is allowed from Free, from Detect or during another capture, but not during a
        // read/write.
        if (_state >= TabStates.RwState)
        {
            return;
        }
        // An unchecked toggle cancels whatever capture is running; if none is running, nothing
        // changes.
        if (!isChecked)
        {
            StopCaptureUid();
            return;
        }
        // Any running capture is stopped before the new callbacks are stored. Done the other way
        // round, StopCaptureUid would clear the new callbacks and uncheck the toggle that was just
        // checked. Stopping also restarts detection, which is why detection is stopped again right
        // after.
        StopCaptureUid();
        await _detectCardTimer.StopAsync();
        _state = TabStates.CaptureState;
        _captureResultAction = setUidAction;
        _captureFinishedAction = setFinishedAction;
        _captureTimer.Start();
    }
    private void OnClear(object? p = null)
    {
        // Restores defaults through the public setters so checks and change notifications run:
        // lock range 1 to 1, FreeKey mode, the locker block, and empty key and card ID strings,
        // which leave empty-field errors on those boxes.
        FromLockNumber = 1;
        ToLockNumber = 1;
        WorkingMode = WorkMode.FreeKey;
        BlockNumber = Definitions.LOCKER_BLOCK;
        AccessKeyString = string.Empty;
        ProgrammingCardId = string.Empty;
        AdminCardId1 = string.Empty;
        AdminCardId2 = string.Empty;
        CurrentTime = new();
    }
    private void StopCaptureUid()
    {
        // Does nothing when no capture is running, so state and detection change only on a real
        // stop.
        if (_captureTimer != null && _captureTimer.IsEnabled)
        {
            _captureTimer.Stop();
            // The finished action is taken into a local, and both callback fields are cleared
            // before it runs, so it runs once and no old callback carries over into the next
            // capture.
            Action action = _captureFinishedAction;
            _captureFinishedAction = null;
            _captureResultAction = null;
            action?.Invoke();
            // A capture always ends in FreeState with detection running again.
            _state = TabStates.FreeState;
            _detectCardTimer.Start();
        }
    }
}
