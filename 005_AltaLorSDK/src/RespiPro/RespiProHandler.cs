using System;

using AltaLor.SDK.FunctionClasses;
using System.Net;
using System.Threading.Tasks;

namespace AltaLor.SDK.RespiPro;

/// <summary>
/// Thin wrapper that forwards every call to the RpBoxControl passed to the constructor.
/// </summary>
public class RespiProHandler
{
    /// <summary>
    /// This field belongs to each instance, so every handler keeps the control it was given.
    /// </summary>
    private RpBoxControl _rpBoxControl;
    
    /// <summary>
    /// Class for handling interactions with the RespiPro Servo To Servo
    /// hardware. A delegate function is included which handles the
    /// receipt of incoming data from the device.  The incoming data reflects
    /// user interaction with the hardware and any alarm states.
    /// </summary>
    public RespiProHandler(RpBoxControl rpBoxControl)
    {
        // Each RespiProHandler keeps its own rpBoxControl.
        _rpBoxControl = rpBoxControl;
    }

    /// <summary>
    /// Finds the ip address by MAC address by sending a discovery packet to the RespiPro hardware
    /// </summary>
    /// <param name="macString"></param>
    /// <returns></returns>
    public async Task<IPAddress> FindIpAddressByMacAddress(string macString)
    {
        return await _rpBoxControl.FindIpAddressByMacAddress(macString);
    }

    /// <summary>
    /// Updates the Settings for the respipro box.
    /// </summary>
    /// <param name="useDefaultDiscoveryIn"></param>
    /// <param name="rpBoxIpAddrIn">ip address</param>
    public async Task UpdateSettings(bool useDefaultDiscoveryIn, string? rpBoxIpAddrIn = null)
    {
        await _rpBoxControl.UpdateSettings(useDefaultDiscoveryIn, rpBoxIpAddrIn);
    }

    /// <summary>
    /// Connects to the RespiPro Hardware
    /// </summary>
    public async Task Connect()
    {
        await _rpBoxControl.Connect();
    }

    /// <summary>
    /// Disconnects the RespiPro hardware
    /// </summary>
    public async Task DisConnect()
    {
        await _rpBoxControl.Disconnect();
    }

    /// <summary>
    /// Toggles Tongue 
    /// </summary>
    public void ToggleTongue()
    {
        // Unlike the other members, this call does nothing when no control has been set.
        _rpBoxControl?.ToggleTongue();
    }

    /// <summary>
    /// Toggles Pneumothorax Left or Right
    /// </summary>
    /// <param name="side"></param>
    public void TogglePneumo(ASLServer.FunctionClasses.Helpers_and_Utils.RespiPro.EPneumoSide side)
    {
        // There is no null check here, so this throws if the control was never assigned.
        _rpBoxControl.TogglePneumo(side);
    }
}
