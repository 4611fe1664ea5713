/*
 * Declares the supported ventilation modes, gives each one the names of the ventilator settings it
 * uses, and tracks one active mode per instance. At type load, static initializers build the
 * setting lists for each mode. They combine these lists with ids and display names and turn them
 * into the shared Modes list of ModeOfVentilationItem. Each instance picks an active mode from
 * that list and raises PropertyChanged when it changes. The full list and the active mode can both
 * be serialized to JSON.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AltaLor.SDK.DataModels.VirtualVentilator.VentSettings;
using Newtonsoft.Json;

namespace AltaLor.SDK.DataModels.VirtualVentilator.VentModes
{
    public class ModesOfVentilationData : INotifyPropertyChanged
    {
        #region - Private Data
       
        /// <summary>
        /// Static fields initialize in declaration order, so these lists must stay above
        /// ModesOfVentilationAtStartup. If moved below it, they would still be null when its tuples
        /// are built, and BuildDataAtStartup would throw.
        /// </summary>
        private static readonly List<VentSettingParameters> ventSettings_for_vc_ac = new List<VentSettingParameters>()
        {
           VentSettingParameters.respirationRate,
           VentSettingParameters.tidalVolume,
           VentSettingParameters.flow,
           VentSettingParameters.inspiratoryTime,
           VentSettingParameters.slope,
           VentSettingParameters.positiveEndExpiredPressure,
           VentSettingParameters.fractionInspiredOxygen,
           VentSettingParameters.inspirationPatientTriggerFlow,
           VentSettingParameters.inspirationPatientTriggerPressure,
           VentSettingParameters.inspirationWaveform
        };

        private static readonly List<VentSettingParameters> ventSettings_for_ac_pc = new List<VentSettingParameters>()
        {

           VentSettingParameters.respirationRate,
           VentSettingParameters.inspiratoryTime,
           VentSettingParameters.slope,
           VentSettingParameters.positiveEndExpiredPressure,
           VentSettingParameters.peakInspiratoryPressure,
           VentSettingParameters.fractionInspiredOxygen,
           VentSettingParameters.inspirationPatientTriggerFlow,
           VentSettingParameters.inspirationPatientTriggerPressure,
           VentSettingParameters.inspirationWaveform
        };

        private static readonly List<VentSettingParameters> ventSettings_for_cpap_plus_ps = new List<VentSettingParameters>()
        {
           VentSettingParameters.deltaPressureSupport,
           VentSettingParameters.positiveEndExpiredPressure,
           VentSettingParameters.slope,
           VentSettingParameters.fractionInspiredOxygen

        };
        #endregion

        #region - Public Data 

        /// <summary>
        /// Must stay above Modes, because Modes calls BuildDataAtStartup, which enumerates this
        /// list and fails if the list is still null.
        /// </summary>
        static readonly List<(ModeOfVentilationParameter modes, string modesName, 
            List<VentSettingParameters> ventSettingsParameters)> ModesOfVentilationAtStartup = 
            new List<(ModeOfVentilationParameter modes, string modesName,
            List<VentSettingParameters> ventSettingsParameters)>()
        {
                       (modes: ModeOfVentilationParameter.vc_ac, modesName:  "Assisted Control/Volume Control", ventSettingsParameters: ventSettings_for_vc_ac),
           (modes: ModeOfVentilationParameter.ac_pc, modesName:  "Assisted Control/Pressure Control", ventSettingsParameters: ventSettings_for_ac_pc),
           (modes: ModeOfVentilationParameter.cpap_plus_ps, modesName:  "Continuous Positive Airway Pressure and Pressure Support", ventSettingsParameters: ventSettings_for_cpap_plus_ps)
        };

        /// <summary>
        /// Shared by every instance, so reassigning or editing this list changes the lookups for
        /// all of them.
        /// </summary>
        public static List<ModeOfVentilationItem> Modes = BuildDataAtStartup();

        // This is so that JSON can be constructed and posted to the application 
        public static string ModesInformationAsSerializedData
        {
            // Builds a fresh JSON string on each read: an object whose ModesOfVentilation member
            // is the array of items.
            get
            {
                ModesOfVentilationInformationWrapper modesOfVentilationInformationWrapper = new ModesOfVentilationInformationWrapper();
                modesOfVentilationInformationWrapper.ModesOfVentilation = Modes;
                string result = JsonConvert.SerializeObject(modesOfVentilationInformationWrapper);
                return result;
            }
        }

        #endregion

        #region - Private method 

        /// <summary>
        /// Initializes <see cref="Modes"/> with mode of ventilation items that are known at startup 
        /// </summary>
        /// <returns></returns>
        private static List<ModeOfVentilationItem> BuildDataAtStartup()
        {
            List<ModeOfVentilationItem> returnList = new List<ModeOfVentilationItem>();
            // Each tuple becomes an item. Its id is the enum name, for example "vc_ac"; _id is the
            // enum value itself; listOfVentSettings holds the setting enum names, for example
            // "respirationRate".
            foreach ((ModeOfVentilationParameter modes, string modesName, List<VentSettingParameters> ventSettingsParameters) in ModesOfVentilationAtStartup)
            {
                var item = new ModeOfVentilationItem();
                item.id = modes.ToString();
                item._id = modes;
                item.name = modesName;

                // An exception thrown here runs during static initialization, so it surfaces as a
                // TypeInitializationException the first time the class is used.
                if (ventSettingsParameters == null) throw new NullReferenceException("Vent settings list can't be null.");

                item.listOfVentSettings = ventSettingsParameters.ConvertAll(item => item.ToString());
                returnList.Add(item);
            }
            return returnList;
        }

        #endregion

        #region - Active mode 

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Runs for each instance after static initialization, so Modes is already built; every new
        /// instance starts in vc_ac.
        /// </summary>
        private ModeOfVentilationItem _activeMode = GetModeOfVentilationById(ModeOfVentilationParameter.vc_ac.ToString());
        /// <summary>
        /// Returns the shared item from Modes rather than a copy, so changing its members changes
        /// the entry that every instance sees.
        /// </summary>
        public ModeOfVentilationItem ActiveMode { get => _activeMode; }

        public string ActiveModeAsSerializedData { get => JsonConvert.SerializeObject(_activeMode); }

        /// <summary>
        /// Raise an event to notify all subscribers
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// This notifies the UI if the user selects a new mode of ventilation
        /// </summary>
        /// <param name="modeOfVentilationId"></param>
        public void SetActiveMode(string modeOfVentilationId)
        {
            // An id with no match makes Find return null. ActiveMode then becomes null, and
            // ActiveModeAsSerializedData returns "null".
            _activeMode = GetModeOfVentilationById(modeOfVentilationId);
            // Subscribers receive "data" as the property name, not "ActiveMode", and must match on
            // that name.
            NotifyPropertyChanged("data");
        }

        /// <summary>
        /// Simple getter that returns a mode of ventilation by ID
        /// </summary>
        /// <param name="parameterId"></param>
        /// <returns></returns>
        public static ModeOfVentilationItem GetModeOfVentilationById(string parameterId)
        {
            if (Modes == null) throw new NullReferenceException("Provided empty mode of ventilation list.");
            // Returns the first item whose id matches exactly, including case, or null if none
            // does.
            return Modes.Find(e => e.id == parameterId);
        }
        #endregion
    }

    public class ModesOfVentilationInformationWrapper
    {
        public List<ModeOfVentilationItem> ModesOfVentilation;
    }

    public class ModeOfVentilationItem
    {
        public string id { get; set; }
        public ModeOfVentilationParameter _id { get; set; }
        public string name { get; set; }
        public List<string> listOfVentSettings { get; set; }
    }
}
