/*
 * RpBoxControl sits in front of a RespiPro helper and a MAC-to-IP locator. Callers use it to
 * connect to the RP box, toggle the manikin's tongue and pneumothorax, and pass each breath's
 * chamber data on as chest rise. InitRespiProSettings must run first, because ConnectionSettings
 * stays null until then and Connect reads it. RespiProConnectionSettings holds either discovery
 * mode with no address or a parsed IP address. It raises that pair on its own static event after
 * each update that succeeds.
 */
namespace AltaLor.SDK.FunctionClasses;

using ASLServer.FunctionClasses.Helpers_and_Utils.RespiPro;
using AltaLor.AslLocator;


using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.Scenario;

using System.Net;

public class RpBoxControl
{
    // Properties:
    RespiProConnectionSettings _connectionSettings;
    public RespiProConnectionSettings ConnectionSettings
    {
        get => _connectionSettings;
        set => _connectionSettings = value;
    }
    #region DATA_OUT_EVENT
    /// <summary>
    /// Static, so one subscriber receives the status messages of every RpBoxControl instance, and
    /// handlers stay attached when an instance is discarded.
    /// </summary>
    public static event ScenarioHandler.DataReceivedEvent OnDataReceived;
    #endregion

    // Instantiations:
    private IAslLocatorMain _macToIpLocator = new AslLocatorMain();
    private IRespiProHelper _respiProComm = new RespiProHelper();


    #region CONNECTION_METHODS
    public async Task<IPAddress?> FindIpAddressByMacAddress(string macString)
    {
        return await _macToIpLocator.FindIpAddressByMacAddress(macString);
    }
    public async Task UpdateSettings(bool useDefaultDiscoveryIn, string? rpBoxIpAddrIn = null)
    {
        // This call is awaited, so a parse failure in the settings update surfaces to the
        // caller here. ConnectionSettings is null until InitRespiProSettings has run.
        if (useDefaultDiscoveryIn)
            await ConnectionSettings.UpdateSettings(useDefaultDiscoveryIn);
        else
            await ConnectionSettings.UpdateSettings(useDefaultDiscoveryIn, rpBoxIpAddrIn);
    }

    /// <summary>
    /// In discovery mode PmIpAddress is null, so the helper gets the flag together with a null
    /// address.
    /// </summary>
    public async Task Connect()
    {
        if (_respiProComm != null)
            await _respiProComm.Connect(ConnectionSettings.UseDefaultDiscovery, ConnectionSettings.PmIpAddress);
        else
        {
            throw new NullReferenceException("RespiProHelper was not init correctly");
        }
    }

    public async Task Disconnect()
    {
        if (_respiProComm != null)
            _respiProComm.Disconnect();
        else
        {
            throw new NullReferenceException("RespiProHelper was not init correctly");
        }
    }
    #endregion

    #region MANIKIN_METHODS

    public void ToggleTongue()
    {
        if (_respiProComm != null)
            _respiProComm.ToggleTongue();
        else
        {
            throw new NullReferenceException("RespiProHelper was not init correctly");
        }
    }

    public async Task TogglePneumo(EPneumoSide side)
    {
        if (_respiProComm != null)
            _respiProComm.TogglePneumo(side);
        else
        {
            throw new NullReferenceException("RespiProHelper was not init correctly");
        }
    }



    /// <summary>
    /// Settings are set up before the manikin state is read. This means the settings broadcast
    /// (discovery on, no address) goes out before the connection, tongue and pneumo status
    /// messages.
    /// </summary>
    public async Task InitRespiProSettings()
    {
        await InitConnectionSettings();
        await InitManikinSettings();
    }
    #endregion



    #region STATE_INITS

    private async Task InitManikinSettings()
    {
        // Each state is read from the helper and raised as its own "HubCall" event. Listeners
        // therefore get four separate messages in this order: connection, tongue, left lung, right
        // lung.
        UpdateRespiProConnectionStatus(_respiProComm.GetRespiProConnectionStatus());
        UpdateTongueInflationStatus(_respiProComm.GetTongueInflatedStatus());
        UpdatePneumoInflationStatus(EPneumoSide.LeftLung, _respiProComm.GetPneumoInflationStatus(EPneumoSide.LeftLung));
        UpdatePneumoInflationStatus(EPneumoSide.RightLung, _respiProComm.GetPneumoInflationStatus(EPneumoSide.RightLung));
    }

    private async Task InitConnectionSettings()
    {
        _connectionSettings = new RespiProConnectionSettings();
        await _connectionSettings.UpdateSettings(true);
    }

    #region BroadcastUpdates

    private void UpdateRespiProConnectionStatus(ERpBoxAndManikinConnectionStatus connectionStatus)
    {
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
        {
            Data = connectionStatus,
            CallType = "HubCall",
            MethodName = "SendRpBoxAndManikinConnectionStatus"
        });
    }

    private void UpdateTongueInflationStatus(bool inflated)
    {
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
        {
            Data = inflated,
            CallType = "HubCall",
            MethodName = "SendTongueInflationStatus"
        });
    }

    /// <summary>
    /// Data carries the inflation flag and Data2 carries the side, so one method name serves both
    /// lungs.
    /// </summary>
    private void UpdatePneumoInflationStatus(EPneumoSide side, bool inflated)
    {
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
        {
            Data = inflated,
            Data2 = side,
            CallType = "HubCall",
            MethodName = "SendPneumoInflationStatus"
        });
    }
    #endregion BroadcastUpdates

    #endregion STATE_INITS

    #region DATA_IN
    /// <summary>
    /// The helper receives the values in the order chamber 1 volume, chamber 2 volume, chamber 1
    /// flow, chamber 2 flow.
    /// </summary>
    public void UpdateBreathDataFromAsl(ProcessedData lastBreath)
    {
        double c = lastBreath.Chamber1Volume;
        double e = lastBreath.Chamber2Volume;
        double g = lastBreath.Chamber1Flow;
        double i = lastBreath.Chamber2Flow;
        _respiProComm.UpdateChestRise(c, e, g, i);
    }
    #endregion DATA_IN
}

#region connectionSettings

public class RespiProConnectionSettings
{
    // Properties:
    IPAddress _ipAddress;
    bool _useDefaultDiscovery;


    // Public interface:
    public IPAddress PmIpAddress => _ipAddress;
    public bool UseDefaultDiscovery => _useDefaultDiscovery;


    #region DATA_OUT_EVENT
    /// <summary>
    /// This event is separate from RpBoxControl.OnDataReceived, so a listener must subscribe to
    /// both to receive the settings messages as well.
    /// </summary>
    public static event ScenarioHandler.DataReceivedEvent OnDataReceived;
    #endregion DATA_OUT_EVENT




    /// <summary>
    /// For example, UpdateSettings(true) clears the address and broadcasts (true, null).
    /// UpdateSettings(false, text) parses the text with _StrToIp and broadcasts (false, address).
    /// If anything in the try block throws, the object falls back to discovery with no address and
    /// the exception is rethrown, so no broadcast happens.
    /// </summary>
    public async Task UpdateSettings(bool useDefaultDiscoveryIn, string? rpBoxIpAddrIn = null)
    {
        try
        {
            _useDefaultDiscovery = useDefaultDiscoveryIn;
            if (_useDefaultDiscovery)
                _UseDiscovery();
            else
                _ipAddress = TruMonitorConnectionSettings._StrToIp(rpBoxIpAddrIn);
        }
        catch (Exception)
        {
            // Resetting before the rethrow keeps the flag and address consistent, so Connect never
            // sees discovery turned off while the address is left unset or stale.
            _UseDiscovery();
            throw;
        }
        await _BroadcastUpdates();
    }

    private void _UseDiscovery()
    {
        _useDefaultDiscovery = true;
        _ipAddress = null;
    }


    #region BroadcastUpdates

    /// <summary>
    /// Data2 holds the address as text, or null in discovery mode.
    /// </summary>
    private async Task _BroadcastUpdates()
    {
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs()
        {
            Data = _useDefaultDiscovery,
            Data2 = _ipAddress == null ? null : _ipAddress.ToString(),
            CallType = "HubCall",
            MethodName = "SendRespiProConnectionSettings"
        });
    }

    #endregion BroadcastUpdates
}


#endregion
