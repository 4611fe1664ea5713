/*
 * Wraps one ASLControl instance and forwards each call to it, so connection, simulation run state,
 * device identity, firmware and lung model requests all go through the same controller. Each bool
 * method awaits the controller and returns its result unchanged; no checks, retries or state are
 * kept here.
 */
using AltaLor.SDK.FunctionClasses;
using System;
using System.Net;
using System.Threading.Tasks;

namespace AltaLor.SDK.Asl;
//handles the asl start ups\connection and signal that our asl is connected. 
public class AslHandler
{
    /// <summary>
    /// Public as well as readonly, so callers can still reach the controller directly, but the
    /// reference cannot be replaced after construction.
    /// </summary>
    public readonly ASLControl _aslControl;
    public AslHandler(ASLControl aSLControl)
    {
        _aslControl = aSLControl;
    }
    /// <summary>
    /// Asks the controller to resolve the given MAC address to an IP address and returns whatever
    /// address it produces.
    /// </summary>
    public async Task<IPAddress> GetIp(string macAddress)
    {
        IPAddress ipAddress = await _aslControl.FindIpAddressByMacAddress(macAddress);

        return ipAddress;

    }
    public async Task<bool> ConnectASL(bool ignoreFirmwareMismatch)
    {
        bool connected = await _aslControl.ConnectASL(ignoreFirmwareMismatch);
        return connected;
    }


    public async Task<bool> DisconnectASL()
    {
        bool disconnected = await _aslControl.DisconnectASL();
        return disconnected;
    }

    public async Task<bool> StartSim()
    {
        bool start = await _aslControl.StartSim();
        return start;
    }

    public async Task<bool> ResumeSim()
    {
        bool start = await _aslControl.ResumeSim();
        return start;
    }

    public async Task<bool> ResumeScenario()
    {
        bool start = await _aslControl.ResumeScenario();
        return start;
    }

    public async Task<bool> StopSim()
    {
        bool stop = await _aslControl.StopSim();
        return stop;
    }

    public async Task<bool> SetStandalone()
    {
        bool standalone = await _aslControl.SetStandalone();
        return standalone;

    }

    public async Task<bool> SetIdent(string ID)
    {
        bool ident = await _aslControl.SetIdent(ID);
        return ident;

    }

    public async Task<bool> SetIP(string IP)
    {
        bool ip = await _aslControl.SetIP(IP);
        return ip;
    }

    public async Task<bool> UpdateFirmware()
    {
        return await _aslControl.UpdateFirmware();
    }

    public async Task<bool> StartScenario()
    {
        bool start = await _aslControl.StartScenario();
        return start;
    }

    public async Task<bool> PauseSim()
    {
        bool pause = await _aslControl.PauseSim();
        return pause;
    }

    public async Task BroadcastASLStateChange()
    {
        await _aslControl?.BroadcastASLStateChange();
    }

    /// <summary>
    /// Passes the four nullable values straight through, so nulls reach the controller unchanged.
    /// </summary>
    public async Task UpdateLungModel(float? R, float? C, float? E, float? RR)
    {
         await _aslControl?.UpdateLungModel(R, C, E, RR);
    }

}
