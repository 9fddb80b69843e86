/*
 * Holds one game account's saved settings and its live run state as an observable object for
 * binding, with runtime-only fields kept out of XML and JSON. The stored password properties hold
 * encrypted text, while GamePass, KeyPass and SteamPass encrypt on write and decrypt on read with
 * the Secret from DortaLorSettings. StartButtonMessage, IsPathOk and ProductName look up the
 * matching product in the StoreViewModel from App.ServiceProvider, and the Status setter raises
 * their change notices. Paired lock and unlock methods guard the account across threads.
 * NlogViewerTarget passes each log event to subscribers, and SerializableIP keeps an address as
 * text.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using Newtonsoft.Json;

using DORTALOR.Api.Model;
using DORTALOR.Core.Networking.Data;
using DORTALOR.Helpers;
using DORTALOR.Settings;
using DORTALOR.Core;
using DORTALOR.ViewModels;

using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Concurrent;
using DORTALOR.Core.Resources.Languages;



namespace DORTALOR;

public class LauncherAccount : ObservableObject
{
    /// <summary>
    /// Both collections start empty here and are given fresh empty instances again in the
    /// constructor.
    /// </summary>
    public MTObservableCollection<SerializableIP> AllowedIPAddresses { get; set; } = [];
    /// <summary>
    /// Each entry can report through ScheduleObject.ShouldRun whether the current local time falls
    /// inside its window.
    /// </summary>
    public MTObservableCollection<ScheduleObject> ScheduleObjects { get; set; } = [];

    private bool _isExpanded = true;

    /// <summary>
    /// Used only through the WLock and RLock methods below. A ReaderWriterLockSlim made with
    /// default settings does not allow recursion, so a thread that locks again while holding it
    /// gets an exception, which those methods swallow.
    /// </summary>
    private System.Threading.ReaderWriterLockSlim rwl = new();
    private string _uid;
    private uint _pid;
    private int _productID;
    private string _gameAccountName;
    private string _gameAccountPassword;
    private string _keyPassword;
    private string _keycode;
    private string _serverName;
    private string _charName;
    private bool _attach;
    private bool _autoStart;
    private bool _minimize;
    private string _commandLineArgs;
    private string _pathToExe;
    private string _group;
    private int _datacenter;
    private int _gameLanguage;
    /// <summary>
    /// Elapsed time kept as preformatted text; the constructor, Reset and ResetTimes all put it
    /// back to this zero value.
    /// </summary>
    private string _timeRunning = "00:00:00";
    private string _loginToken;
    private string _notes;
    private string _steamAccount;
    private string _steamPassword;
    private uint _steamID;
    private bool _isSteam;
    private bool _isFreeTrial;
    /// <summary>
    /// These three flags tell whether GameAccountPassword, KeyPassword and SteamPassword hold
    /// encrypted text; they are saved with the values so loaded data is read back the right way.
    /// </summary>
    private bool _isGPwEnc;
    private bool _isKPwEnc;
    private bool _isSAPEnc;

    /// <summary>
    /// DateTime.MinValue marks a time as unset; the constructor, Reset and ResetTimes restore it.
    /// </summary>
    private DateTime _lastStart = DateTime.MinValue;

    /// <summary>
    /// Starts at the current time here and in the constructor, but Reset and ResetTimes set it to
    /// MinValue instead.
    /// </summary>
    private DateTime _lastRunningUpdate = DateTime.Now;

    private bool _isPathOk;
    private DateTime _nextStart = DateTime.MinValue;

    private DateTime _lastStatusUpdate = DateTime.MinValue;

    private GameStatus _status;
    private GameStatus _lastError;

    private uint _attachToPID;
    private string _StartButtonMessage;

    /// <summary>
    /// Runtime state only. A real change also raises notices for StartButtonMessage, StatusMessage
    /// and IsPathOk, because all three are computed from Status; setting the same value raises
    /// nothing, since SetProperty returns false.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public GameStatus Status
    {
        get => _status;

        set
        {
            if (SetProperty(ref _status, value))
            {
                OnPropertyChanged("StartButtonMessage");
                OnPropertyChanged("StatusMessage");
                OnPropertyChanged("IsPathOk");
            }
        }
    }

    /// <summary>
    /// Only a real change raises a notice for LastErrorMessage, the text derived from this value.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public GameStatus LastError
    {
        get => _lastError;

        set
        {
            if (SetProperty(ref _lastError, value))
            {
                OnPropertyChanged("LastErrorMessage");
            }
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string TimeRunning
    {
        get => _timeRunning;

        set
        {
            SetProperty(ref _timeRunning, value);
        }
    }


    [XmlIgnore]
    [JsonIgnore]
    public uint AttachToPID
    {
        get => _attachToPID;

        set
        {
            SetProperty(ref _attachToPID, value);
        }
    }


    [XmlIgnore]
    [JsonIgnore]
    public DateTime LastStart
    {
        get => _lastStart;

        set
        {
            SetProperty(ref _lastStart, value);
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public DateTime NextStart
    {
        get => _nextStart;

        set
        {
            SetProperty(ref _nextStart, value);
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public DateTime LastStatusUpdate
    {
        get => _lastStatusUpdate;

        set
        {
            SetProperty(ref _lastStatusUpdate, value);
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public DateTime LastRunningUpdate
    {
        get => _lastRunningUpdate;

        set
        {
            SetProperty(ref _lastRunningUpdate, value);
        }
    }

    /// <summary>
    /// Saved with the account, unlike the runtime fields above, and starts true.
    /// </summary>
    public bool IsExpanded
    {
        get => _isExpanded;

        set
        {
            SetProperty(ref _isExpanded, value);
        }
    }


    /// <summary>
    /// Set to empty text by the constructor; no unique value is generated in this class.
    /// </summary>
    public string UID
    {
        get => _uid;

        set
        {
            SetProperty(ref _uid, value);
        }
    }

    /// <summary>
    /// Not saved; Reset puts it back to zero.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public uint PID
    {
        get => _pid;

        set
        {
            SetProperty(ref _pid, value);
        }
    }

    public int ProductID
    {
        get => _productID;

        set
        {
            SetProperty(ref _productID, value);
        }
    }

    public string GameAccountName
    {
        get => _gameAccountName;

        set
        {
            SetProperty(ref _gameAccountName, value);
        }
    }

    /// <summary>
    /// Raw stored value, encrypted when IsGPwEnc is true; go through GamePass for plain text.
    /// </summary>
    public string GameAccountPassword
    {
        get => _gameAccountPassword;

        set
        {
            SetProperty(ref _gameAccountPassword, value);
        }
    }

    /// <summary>
    /// Raw stored value, encrypted when IsKPwEnc is true; go through KeyPass for plain text.
    /// </summary>
    public string KeyPassword
    {
        get => _keyPassword;

        set
        {
            SetProperty(ref _keyPassword, value);
        }
    }

    public string Keycode
    {
        get => _keycode;

        set
        {
            SetProperty(ref _keycode, value);
        }
    }

    public string ServerName
    {
        get => _serverName;

        set
        {
            SetProperty(ref _serverName, value);
        }
    }

    public string CharName
    {
        get => _charName;

        set
        {
            SetProperty(ref _charName, value);
        }
    }

    public bool Attach
    {
        get => _attach;

        set
        {
            SetProperty(ref _attach, value);
        }
    }

    public bool AutoStart
    {
        get => _autoStart;

        set
        {
            SetProperty(ref _autoStart, value);
        }
    }

    public bool Minimize
    {
        get => _minimize;

        set
        {
            SetProperty(ref _minimize, value);
        }
    }

    public string CommandLineArgs
    {
        get => _commandLineArgs;

        set
        {
            SetProperty(ref _commandLineArgs, value);
        }
    }

    public string PathToExe
    {
        get => _pathToExe;

        set
        {
            SetProperty(ref _pathToExe, value);
        }
    }

    public string Group
    {
        get => _group;

        set
        {
            SetProperty(ref _group, value);
        }
    }

    public int Datacenter
    {
        get => _datacenter;

        set
        {
            SetProperty(ref _datacenter, value);
        }
    }

    public int GameLanguage
    {
        get => _gameLanguage;

        set
        {
            SetProperty(ref _gameLanguage, value);
        }
    }

    public string LoginToken
    {
        get => _loginToken;

        set
        {
            SetProperty(ref _loginToken, value);
        }
    }

    public string Notes
    {
        get => _notes;

        set
        {
            SetProperty(ref _notes, value);
        }
    }

    public string SteamAccount
    {
        get => _steamAccount;

        set
        {
            SetProperty(ref _steamAccount, value);
        }
    }

    /// <summary>
    /// Raw stored value, encrypted when IsSAPEnc is true; go through SteamPass for plain text.
    /// </summary>
    public string SteamPassword
    {
        get => _steamPassword;

        set
        {
            SetProperty(ref _steamPassword, value);
        }
    }

    /// <summary>
    /// Holds the masked form written by SteamIDInt; read SteamIDInt for the plain number.
    /// </summary>
    public uint SteamID
    {
        get => _steamID;

        set
        {
            SetProperty(ref _steamID, value);
        }
    }

    public bool IsSteam
    {
        get => _isSteam;

        set
        {
            SetProperty(ref _isSteam, value);
        }
    }

    public bool IsFreeTrial
    {
        get => _isFreeTrial;

        set
        {
            SetProperty(ref _isFreeTrial, value);
        }
    }


    public bool IsGPwEnc
    {
        get => _isGPwEnc;

        set
        {
            SetProperty(ref _isGPwEnc, value);
        }
    }

    public bool IsKPwEnc
    {
        get => _isKPwEnc;

        set
        {
            SetProperty(ref _isKPwEnc, value);
        }
    }

    public bool IsSAPEnc
    {
        get => _isSAPEnc;

        set
        {
            SetProperty(ref _isSAPEnc, value);
        }
    }

    /// <summary>
    /// Falls back to Keycode when GameAccountName is null or empty; for example, an empty name with
    /// keycode "ABC" gives "ABC".
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public string LauncherAccountName
    {
        get
        {
            if (!string.IsNullOrEmpty(GameAccountName))
            {
                return GameAccountName;
            }

            return Keycode;
        }
    }

    /// <summary>
    /// Text looked up in Constants for the current Status; it refreshes because the Status setter
    /// raises this property's notice.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public string StatusMessage
    {
        get
        {
            return Constants.GetLauncherStatusFromGameStatus(Status);
        }
    }

    [XmlIgnore]
    [JsonIgnore]
    public string LastErrorMessage
    {
        get
        {
            return Constants.GetLauncherStatusFromGameStatus(LastError);
        }
    }

    /// <summary>
    /// Sets every string to empty text so the password getters and StartButtonMessage never meet
    /// null on a new instance; Group defaults to MainGroup, Attach to true and GameLanguage to 1.
    /// </summary>
    public LauncherAccount()
    {
        UID = "";
        ProductID = 0;
        GameAccountName = "";
        ServerName = "";
        CharName = "";
        GameAccountPassword = "";
        Keycode = "";
        KeyPassword = "";
        PathToExe = "";

        Attach = true;
        AutoStart = false;
        Minimize = false;
        CommandLineArgs = "";
        Group = "MainGroup";
        TimeRunning = "00:00:00";

        LastError = GameStatus.GSNONE;
        Status = GameStatus.GSNONE;
        LastStart = DateTime.MinValue;
        NextStart = DateTime.MinValue;
        LastStatusUpdate = DateTime.MinValue;
        LastRunningUpdate = DateTime.Now;
        PID = 0;
        AttachToPID = 0;
        GameLanguage = 1;
        // Replaces the collections made by the field initializers with new empty ones.
        AllowedIPAddresses = new MTObservableCollection<SerializableIP>();
        ScheduleObjects = new MTObservableCollection<ScheduleObject>();

        LoginToken = "";
        Notes = "";
    }

    /// <summary>
    /// Clears run state, process ids and the login token, but keeps credentials, paths and
    /// schedules. Unlike the constructor, it sets LastRunningUpdate to MinValue.
    /// </summary>
    public void Reset()
    {
        TimeRunning = "00:00:00";
        LastError = GameStatus.GSNONE;
        Status = GameStatus.GSNONE;
        LastStart = DateTime.MinValue;
        NextStart = DateTime.MinValue;
        LastStatusUpdate = DateTime.MinValue;
        LastRunningUpdate = DateTime.MinValue;
        PID = 0;
        AttachToPID = 0;
        LoginToken = "";
    }

    /// <summary>
    /// Clears only the time fields and leaves Status, PID and LoginToken unchanged.
    /// </summary>
    public void ResetTimes()
    {
        TimeRunning = "00:00:00";
        LastStart = DateTime.MinValue;
        NextStart = DateTime.MinValue;
        LastStatusUpdate = DateTime.MinValue;
        LastRunningUpdate = DateTime.MinValue;
    }

    /// <summary>
    /// Waits up to 1000 ms for the write lock and returns whether it was taken. A timeout or any
    /// exception, such as a thread entering again while it already holds the lock, gives false.
    /// Call WUnlock only after a true result.
    /// </summary>
    public bool WLock()
    {
        try
        {
            return rwl.TryEnterWriteLock(1000);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Blocks with no time limit. An exception is swallowed, so the caller cannot tell from this
    /// method whether the lock is held.
    /// </summary>
    public void WLockForce()
    {
        try
        {
            rwl.EnterWriteLock();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Exiting a write lock the calling thread does not hold throws inside ReaderWriterLockSlim;
    /// that exception is swallowed here.
    /// </summary>
    public void WUnlock()
    {
        try
        {
            rwl.ExitWriteLock();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Like WLock, but for the shared read lock: it waits up to 1000 ms and gives false on a
    /// timeout or an exception. Pair a true result with RUnlock on the same thread.
    /// </summary>
    public bool RLock()
    {
        try
        {
            return rwl.TryEnterReadLock(1000);
        }
        catch (Exception)
        {
            return false;
        }
    }

    public void RUnlock()
    {
        try
        {
            rwl.ExitReadLock();
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Raises notices for the two properties that read the store's product list, so they can be
    /// recomputed after product data changes while Status stays the same, a case the Status setter
    /// does not cover.
    /// </summary>
    public void RefreshUI()
    {
        OnPropertyChanged("StartButtonMessage");
        OnPropertyChanged("IsPathOk");
    }

    [XmlIgnore]
    [JsonIgnore]
    public GameTokenInfo LastGameToken
    {
        get;
        set;
    }

    /// <summary>
    /// Parses the first 8 characters of the settings Secret as a hexadecimal uint and XORs it with
    /// the stored value. Because XOR undoes itself, with mask M, setting 5 stores M^5 and reading
    /// gives (M^5)^M = 5. A stored 0 reads as 0 rather than as the mask. Secret must start with 8
    /// hex characters, or Substring or Convert throws.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public uint SteamIDInt
    {
        get
        {
            if (SteamID > 0)
            {
                return Convert.ToUInt32(DortaLorSettings.Instance.Secret.Substring(0, 8), 16) ^ SteamID;
            }

            return 0;
        }

        set
        {
            var secret = Convert.ToUInt32(DortaLorSettings.Instance.Secret.Substring(0, 8), 16);
            SteamID = secret ^ value;
        }
    }

    /// <summary>
    /// Decrypts only when IsSAPEnc is set and there is text, so plain or empty stored values pass
    /// through unchanged. The setter always encrypts, even empty text, and marks IsSAPEnc.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public string SteamPass
    {
        get
        {
            if (IsSAPEnc && !string.IsNullOrEmpty(SteamPassword))
            {
                return StringEncrypt.DecryptString(DortaLorSettings.Instance.Secret, SteamPassword);
            }
            return SteamPassword;
        }

        set
        {
            SteamPassword = StringEncrypt.EncryptString(DortaLorSettings.Instance.Secret, value);
            IsSAPEnc = true;
        }
    }

    /// <summary>
    /// Same pattern as SteamPass, over GameAccountPassword and IsGPwEnc.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public string GamePass
    {
        get
        {
            if (IsGPwEnc && !string.IsNullOrEmpty(GameAccountPassword))
            {
                return StringEncrypt.DecryptString(DortaLorSettings.Instance.Secret, GameAccountPassword);
            }
            return GameAccountPassword;
        }

        set
        {
            GameAccountPassword = StringEncrypt.EncryptString(DortaLorSettings.Instance.Secret, value);
            IsGPwEnc = true;
        }
    }

    /// <summary>
    /// Same pattern as SteamPass, over KeyPassword and IsKPwEnc.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public string KeyPass
    {
        get
        {
            if (IsKPwEnc && !string.IsNullOrEmpty(KeyPassword))
            {
                return StringEncrypt.DecryptString(DortaLorSettings.Instance.Secret, KeyPassword);
            }
            return KeyPassword;
        }

        set
        {
            KeyPassword = StringEncrypt.EncryptString(DortaLorSettings.Instance.Secret, value);
            IsKPwEnc = true;
        }
    }

    /// <summary>
    /// Finds the product whose Id equals ProductID and gives its name, or empty text when the list
    /// is null or nothing matches. Each read resolves StoreViewModel from App.ServiceProvider, and
    /// GetRequiredService throws if that service is not registered.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public string ProductName
    {
        get
        {
            var ret = "";
            if (App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts != null)
            {
                var product = App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts.FirstOrDefault(s => s.Id == ProductID);

                if (product != null)
                {
                    ret = product.Name;
                }
            }


            return ret;
        }
    }

    /// <summary>
    /// With both product paths ok, any Status other than GSNONE gives Stop; otherwise an empty
    /// GamePass gives Attach and a non-empty one gives Start. A bad executable path gives
    /// SetGamePath, checked before a bad local path gives InstallBot. A null list or an unknown
    /// ProductID gives Error. Each read decrypts the game password through GamePass.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public string StartButtonMessage
    {
        get
        {
            if (App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts != null)
            {
                var product = App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts.FirstOrDefault(s => s.Id == ProductID);

                if (product != null)
                {
                    if (product.ExepathOk && product.LocalPathOk)
                    {
                        if (GamePass.Length == 0)
                        {
                            if (Status != GameStatus.GSNONE)
                            {
                                return Resources.Stop;
                            }

                            return Resources.Attach;
                        }
                        else
                        {
                            if (Status != GameStatus.GSNONE)
                            {
                                return Resources.Stop;
                            }

                            return Resources.Start;
                        }
                    }

                    if (!product.ExepathOk)
                    {
                        return Resources.SetGamePath;
                    }

                    if (!product.LocalPathOk)
                    {
                        return Resources.InstallBot;
                    }



                }
            }

            return Resources.Error;
        }
    }

    /// <summary>
    /// Gives false while Status is stopping, starting or launching the account, and otherwise true
    /// when a product with this ProductID exists. It gives false when the list is null or no
    /// product matches, and it does not read the product's path flags.
    /// </summary>
    [XmlIgnore]
    [JsonIgnore]
    public bool IsPathOk
    {
        get
        {
            if (App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts != null)
            {
                var product = App.ServiceProvider.GetRequiredService<StoreViewModel>().MinionProducts.FirstOrDefault(s => s.Id == ProductID);

                if (product != null)
                {
                    if (Status == GameStatus.GSSTOPPING_ACCOUNT || Status == GameStatus.GSSTARTING_ACCOUNT || Status == GameStatus.GSLAUNCHING_ACCOUNT)
                    {
                        return false;
                    }

                    return true;
                }
            }

            return false;
        }
    }

}

/// <summary>
/// NLog target registered under the name NlogViewer; every event written to it is handed to
/// LogReceived subscribers inside Write.
/// </summary>
[NLog.Targets.Target("NlogViewer")]
public class NlogViewerTarget : NLog.Targets.Target
{
    public event Action<NLog.Common.AsyncLogEventInfo> LogReceived;

    /// <summary>
    /// Calls the base Write first, then raises LogReceived with the whole async event; with no
    /// subscribers, the event goes no further.
    /// </summary>
    protected override void Write(NLog.Common.AsyncLogEventInfo logEvent)
    {
        base.Write(logEvent);

        FormatLogMessage(logEvent.LogEvent);

        LogReceived?.Invoke(logEvent);
    }

    /// <summary>
    /// Builds one line of time, upper-case level and message, joined by " | ", with the exception
    /// text after a space; a null exception adds nothing, so such a line ends in a space.
    /// </summary>
    private string FormatLogMessage(NLog.LogEventInfo logEvent)
    {
        var message = new StringBuilder();

        message.Append($"{logEvent.TimeStamp:yyyy-MM-dd HH:mm:ss} | ");
        message.Append($"{logEvent.Level.ToString().ToUpper()} | ");
        message.Append($"{logEvent.Message} {logEvent.Exception}");

        return message.ToString();
    }
}

/// <summary>
/// Keeps the address as a string with a parameterless constructor so serializers can write and read
/// it; GetIPAddress turns it back into an IPAddress.
/// </summary>
public class SerializableIP
{
    public SerializableIP()
    {
        IPAddress = "255.255.255.255";
    }

    public SerializableIP(System.Net.IPAddress ip)
    {
        IPAddress = ip.ToString();
    }

    public string IPAddress { get; set; }

    /// <summary>
    /// IPAddress.Parse throws FormatException on text that is not a valid address and
    /// ArgumentNullException on null.
    /// </summary>
    public System.Net.IPAddress GetIPAddress()
    {
        return System.Net.IPAddress.Parse(IPAddress);
    }
}
