/*
 * Holds the active ventilation mode, the current vent settings and a separate startup settings
 * object. Changes to the mode or current settings are forwarded to the PulseManager, and the
 * results are published through a static OnDataReceived event. The two data setters move the
 * PropertyChanged handler from the old object to the new one, so only the object currently held
 * triggers VentActiveModeAndSettingUpdated. Every update pushes three messages in a fixed order:
 * the active mode id, the current settings and the startup settings. The constructor assigns all
 * three objects before its first update, because that update reads each of them.
 */
using System.Runtime.ConstrainedExecution;
using AltaLor.SDK.DataModels.VirtualVentilator.VentModes;
using AltaLor.SDK.DataModels.VirtualVentilator.VentSettings;
using System.Threading.Tasks;
using System;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Runtime.CompilerServices;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils;
using AltaLor.SDK.Scenario;

namespace AltaLor.SDK.FunctionClasses;

public class VirtualVentilatorControl_VentSettings
{
    private readonly PulseManager _pulse;
    private ModesOfVentilationData _modeOfVentilationData;
    private VentSettingsData _ventSettingsData;
    private VentSettingsData _startUpData;

    /// <summary>
    /// Static and separate from the patient mechanics event, so subscribers must attach to each
    /// class's event on its own.
    /// </summary>
    public static event ScenarioHandler.DataReceivedEvent? OnDataReceived;

    public ModesOfVentilationData ModeOfVentilationData
    {
        get { return _modeOfVentilationData; }
        set
        {
            // Unhooking the old object first stops its later changes from reaching the engine;
            // assigning null leaves no object hooked.
            if (_modeOfVentilationData != null)
                _modeOfVentilationData.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(VentModeAndSettingsDataChanged);
            _modeOfVentilationData = value;
            if (_modeOfVentilationData != null)
                _modeOfVentilationData.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(VentModeAndSettingsDataChanged);
        }
    }

    public VentSettingsData VentSettingsData
    {
        get { return _ventSettingsData; }
        set
        {
            if (_ventSettingsData != null)
                _ventSettingsData.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(VentModeAndSettingsDataChanged);
            _ventSettingsData = value;
            if (_ventSettingsData != null)
                _ventSettingsData.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(VentModeAndSettingsDataChanged);
        }
    }

    /// <summary>
    /// No change handler is attached here, so edits to the startup settings reach neither the
    /// engine nor the hub until another update pushes them.
    /// </summary>
    public VentSettingsData? StartUpVentSettingsData { get => _startUpData;
        set => _startUpData = value;
    }

    public VirtualVentilatorControl_VentSettings(PulseManager pulse) 
    {
        _pulse = pulse;

        // The ModeOfVentilationData and VentSettingsData setters attach the PropertyChanged handler
        // to each assigned object, so its changes reach the engine.
        ModeOfVentilationData = new ModesOfVentilationData();

        StartUpVentSettingsData = new VentSettingsData();

        VentSettingsData = new VentSettingsData(); 

        // An initial push so the engine and the hub start with the default mode and settings.
        VentActiveModeAndSettingUpdated();
    }
    
    private void VentModeAndSettingsDataChanged(object? sender, EventArgs e)
    {
        VentActiveModeAndSettingUpdated();
    }

    /// <summary>
    /// Updates PulseManager of newly selected mode or setting
    /// </summary>
    public void VentActiveModeAndSettingUpdated()
    {
        // The engine must be told before the hub push, so the published mode matches what the
        // engine is running.
        _pulse.UserNewVentAction(_modeOfVentilationData.ActiveMode, _ventSettingsData);
        PushVentActiveModeAndSettingUpdateToHub();
    }
        
    public async Task PushVentActiveModeAndSettingUpdateToHub()
    {
        // Units are set on both the current and startup settings before their SerializedData is
        // read below.
        UpdateVentSettingsUnits(_ventSettingsData);
        UpdateVentSettingsUnits(_startUpData);

        // The mode push sends only the active mode's id, under the method name
        // PushVentActiveModeUpdateToHub.
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = _modeOfVentilationData.ActiveMode.id, CallType = "HubCall", MethodName = "PushVentActiveModeUpdateToHub" });
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = _ventSettingsData.SerializedData, CallType = "HubCall", MethodName = "PushVentSettingUpdateToHub" });

        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = _startUpData.SerializedData, CallType = "HubCall", MethodName = "PushVentSettingUpdateAtStartUpToHub" });
    } //PushVentActiveModeAndSettingUpdateToHub

    /// <summary>
    /// Make any changes to the units of the items here
    /// </summary>
    /// <param name="ventSettingsData"></param>
    private void UpdateVentSettingsUnits(VentSettingsData? ventSettingsData)
    {
        if (ventSettingsData != null)
        {
            if (ventSettingsData.data.ventSettings.Any(x => x.id == "respirationRate"))
            {
                ventSettingsData.data.ventSettings.SingleOrDefault(x => x.id == "respirationRate").units =
                    "breaths/min";
            }
        }
    }

    /// <summary>
    /// Pushes updated complete data on ModesOfVentilationData to hub upon initial connection with HUB
    /// </summary>
    public async Task PushVentModesOfVentilationInformationToHub()
    {
        // The modes information is read from the ModesOfVentilationData type itself, not from the
        // instance held in ModeOfVentilationData.
        OnDataReceived?.Invoke(new SDKDataReceivedEventArgs { Data = ModesOfVentilationData.ModesInformationAsSerializedData, CallType = "HubCall", MethodName = "PushVentModesOfVentilationInformationToHub" });
    } //PushVentModesOfVentilationInformationToHub
}
