/*
 * Forwards ventilator, vitals, imaging and UI requests to a peripheral control object and passes
 * its results back unchanged. Vent setting and mode changes go through the control's vent settings
 * data, standby and breath-hold calls through its Pulse member, and the rest go to the control
 * directly. Both collaborators are supplied to the constructor and kept for the handler's
 * lifetime.
 */
using System.Threading.Tasks;
using AltaLor.SDK.Models;
using AltaLor.SDK.FunctionClasses;

namespace AltaLor.SDK.Peripheral;

public class PeripheralHandler
{
    private readonly SpontBreathControl _spontBreathControl;

    public readonly PeripheralControl? _peripheralControl;

    // Hub method names that ASLControl's events carry as MethodName.
    public const string SendASLDevice = nameof(SendASLDevice), SendDeviceChangedMessage = nameof(SendDeviceChangedMessage), SendASLState = nameof(SendASLState);

    public PeripheralHandler(SpontBreathControl spontBreathControl, PeripheralControl peripheralControl)
    {
        _spontBreathControl = spontBreathControl;
        _peripheralControl = peripheralControl;
    }
    
    
    /// <summary>
    /// Returns the bool from SetVentSettingValue for the given setting id and value.
    /// </summary>
    public bool SetVentilatorSetting(string id, double value)
    {
        return _peripheralControl.VentSettings.VentSettingsData.SetVentSettingValue(id, value);
    }

    public void SetModeOfVentilation(string id)
    {
        _peripheralControl.VentSettings.ModeOfVentilationData.SetActiveMode(id);
    }

    public bool SetVentInStandbyMode(string ventMode, bool isStandby)
    {
        return _peripheralControl.Pulse.SetStandbyMode(ventMode, isStandby);
    }

    public string PerformInspiratoryHold(bool performInspiratoryHold)
    {
        return _peripheralControl.Pulse.PerformInspiratoryHold(performInspiratoryHold);
    }

    public string PerformExpiratoryHold(bool performExpiratoryHold)
    {
        return _peripheralControl.Pulse.PerformExpiratoryHold(performExpiratoryHold);
    }

    public async Task SendRefreshUIRequest()
    {
        // Marked async with no await, so the call runs synchronously and the returned task is
        // already finished; an exception from it ends up in that task instead of being thrown
        // here.
        _peripheralControl.SendRefreshUIRequest();
    }
    
    public async Task SendStorageClearRequest(bool doRefresh)
    {
        _peripheralControl.SendStorageClearRequest(doRefresh);
    }
    
    public async Task SendDisconnectMessageVV(string message)
    {
        // The null-conditional call makes this do nothing when no control was set.
        _peripheralControl?.SendDisconnectMessageVV(message);
    }
    
    /// <summary>
    /// Function to set all vitals using new protocol and DShow
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="waveforms"></param>
    /// <param name="transitionTime"></param>
    /// <returns></returns>
    public async Task<bool> SetAllParameters(VitalsParameters parameters, VitalsWaveforms waveforms, int transitionTime = 0)
    {
        // transitionTime defaults to 0 and is passed on unchanged; the result is the awaited bool
        // from the control.
        return await _peripheralControl.SetAllParameters(parameters, waveforms, transitionTime);
    }
    
    public async Task SetInvestigations(PatientConditions condition)
    {
        await _peripheralControl.SetInvestigations(condition);
    }
    
    public async Task SendNotes(string notes)
    {
        await _peripheralControl.SendNotes(notes);
    }

    public async Task UpdateVitals(string name, string value)
    {
        await _peripheralControl.UpdateVitals(name, value);
    }

    public async Task UpdateImage(string imageType, string fileName = null)
    {
        await _peripheralControl.UpdateImage(imageType, fileName);
    }

    public async Task UpdateWaveform(string type, string id)
    {
        // Not awaited, so this method's task completes as soon as the call returns.
        _peripheralControl.UpdateWaveform(type, id);
    }
}
