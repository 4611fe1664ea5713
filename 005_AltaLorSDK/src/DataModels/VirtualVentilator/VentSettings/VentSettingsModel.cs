using Pulse.CDM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using static Pulse.CDM.PressureUnit;

namespace AltaLor.SDK.DataModels.VirtualVentilator.VentSettings
{
    //contains the data storage models as well as access methods for vent settings in the virtual vent.
    public class VentSettingsData : INotifyPropertyChanged
    {

        /// <summary>
        /// Each tuple holds id, display name, unit, default, min, max and step. A null unit marks a
        /// unitless setting, such as FiO2 as a fraction from 0.21 to 1.00.
        /// </summary>
        public static readonly List<(VentSettingParameters, string, Unit?, double, double, double, double)> VentSettings = new()
        {
            (VentSettingParameters.respirationRate, "RR", FrequencyUnit.Per_min, 10, 0, 100, 1),
            (VentSettingParameters.tidalVolume, "Tidal Volume", VolumeUnit.mL, 400, 0, 2000, 1),
            (VentSettingParameters.peakInspiratoryPressure, "PIP", PressureUnit.cmH2O, 10, 0, 95, 1),
            (VentSettingParameters.inspiratoryTime, "I-Time", TimeUnit.s, 0.5, 0.1, 4.0, 0.01),
            (VentSettingParameters.slope, "Slope", TimeUnit.s, 0.5, 0.0, 4.0, 0.01),
            (VentSettingParameters.flow, "Flow", VolumePerTimeUnit.L_Per_min, 40, 0, 100, 1),
            (VentSettingParameters.positiveEndExpiredPressure, "PEEP", PressureUnit.cmH2O, 5, 0, 50, 1),
            (VentSettingParameters.deltaPressureSupport, "Pressure Support", PressureUnit.cmH2O, 5, 0, 81, 1),
            (VentSettingParameters.fractionInspiredOxygen, "FiO2", null, 0.21, 0.21, 1.00, 0.01),
            (VentSettingParameters.inspirationPatientTriggerFlow, "Trigger Flow", VolumePerTimeUnit.L_Per_min, 2, 0, 10, 1),
            (VentSettingParameters.inspirationPatientTriggerPressure, "Trigger Pressure", PressureUnit.cmH2O, 2, 0, 10, 1),
            (VentSettingParameters.inspirationWaveform, "Waveform", null, 1, 1, 2, 1)
        };

        //---- member functions/properties ----
        public VentSettingsDataModel data;
        public event PropertyChangedEventHandler? PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Serialises only the data model. Item values are strings, so numbers appear quoted in the
        /// JSON.
        /// </summary>
        public string SerializedData => Newtonsoft.Json.JsonConvert.SerializeObject(data);

        //get and set methods intended to be called externally. The objective of the data classes is to hide the data model storage mechanism, so that
        //we can easily update it without needing to update usage external to the data object.

        //for now, just make this function return the value instead of requiring the calling class knowing about the data structures.
        public (double, Unit?) GetVentSettingValueAndUnits(string parameterId)
        {
            // An unknown parameterId makes the lookup return null, so reading its value throws
            // NullReferenceException here; this method does not catch it.
            return VentSettingsDataModel.GetVentSettingValueAndUnits(data.ventSettings, parameterId);
            
        }

        //then just call this one to set values.
        public bool SetVentSettingValue(string parameterId, double value)
        {
            try
            {
                VentSettingsDataModel.SetVentSettingValue(data.ventSettings, parameterId, value);
                
                // The change is reported under the name data whichever setting changed, so
                // listeners must reread the whole model.
                NotifyPropertyChanged("data");
                return true;
            }
            catch (NullReferenceException)
            {
                Console.WriteLine("Null input provided to Vent Setting update value.");
                return false;
            }
            catch (ArgumentException)
            {
                Console.WriteLine("Invalid input provided to Vent Setting update value.");
                return false;
            }
        }

        //test function
        public void SampleTestFunction()
        {

            //set unit value
            string key = "flow";
            VentSettingsDataModel testDataModel = BuildDataAtStartup();
            double dummyValue;
            //This should update the output data model.
            dummyValue = 95.3;
            VentSettingsDataModel.SetVentSettingValue(testDataModel.ventSettings, key, dummyValue);
            //verify that the property got updated
            if (dummyValue == VentSettingsDataModel.GetVentSettingValueAsDouble(testDataModel.ventSettings, key))
                Console.WriteLine("passed 1");
            else
                Console.WriteLine("failed 1");

            //This should NOT update the output data model because the value is out of bounds
            //test1: exceed max
            double maxSupportedValue = 3000;
            // Flow has a max of 100 in VentSettings, so this clamps to 100, not to the 3000
            // compared below.
            dummyValue = maxSupportedValue + 1000;
            VentSettingsDataModel.SetVentSettingValue(testDataModel.ventSettings, key, dummyValue);

            //verify that that output data did not updated
            if (maxSupportedValue == VentSettingsDataModel.GetVentSettingValueAsDouble(testDataModel.ventSettings, key))
                Console.WriteLine("passed 2");
            else
                Console.WriteLine("failed 2");

            //test2: reduce below 0 (min value is also checked here)
            double minSupportedValue = 0;
            dummyValue = minSupportedValue - 1000;
            VentSettingsDataModel.SetVentSettingValue(testDataModel.ventSettings, key, dummyValue);

            if (minSupportedValue == VentSettingsDataModel.GetVentSettingValueAsDouble(testDataModel.ventSettings, key))
                Console.WriteLine("passed 3");
            else
                Console.WriteLine("failed 3");


            //Handling when the requested value is not a supported lookup key...
            try
            {
                VentSettingsDataModel.SetVentSettingValue(testDataModel.ventSettings, "afdklafjs", 12);
                Console.WriteLine("failed 4");
            }
            catch (ArgumentException)
            {
                Console.WriteLine("passed 4");
            }
        }

        public VentSettingsData()
        {
            data = BuildDataAtStartup();
        }

        //Temp function
        //In the future, we will read this data from external files, as a part of defining the vent settings model behavior.
        //conversions are done at the time that I wrote the list.
        private static VentSettingsDataModel BuildDataAtStartup()
        {
            
            VentSettingsDataModel dataModel = new VentSettingsDataModel();

            // Fails fast if the table is emptied, since an empty model would make every lookup
            // fail.
            if(VentSettings.Count == 0)
                throw new System.ArgumentException("Double check the startup vent settings data");

            foreach(var (id, name, units, value, min, max, stepSize) in VentSettings)
            {
                VentSettingItem ventSettingItem = new VentSettingItem()
                {
                    id = id.ToString(),
                    name = name,
                    units = units != null ? units.ToString() : null,
                    value = value.ToString(),
                    min = min.ToString(),
                    max = max.ToString(),
                    stepSize = stepSize.ToString(),
                    _id = id,
                    _units = units
                };
                
                dataModel.ventSettings.Add(ventSettingItem);
            }
            return dataModel;
        }
    }

    public class VentSettingsDataModel
    {
        public List<VentSettingItem> ventSettings { get; set; }

        public VentSettingsDataModel()
        {
            ventSettings = new List<VentSettingItem>();
        }

        //REST: GET
        public static double GetVentSettingValueAsDouble(List<VentSettingItem> dataModel, string parameterId)
        {
            VentSettingItem item = GetVentSettingItemById(dataModel, parameterId);

            // Parsing uses the current culture, so stored strings must be written in that culture
            // as well.
            if (double.TryParse(item.value, out double value))
                return value;

            throw new ArgumentException(item.value);
        }

        public static (double, Unit?) GetVentSettingValueAndUnits(List<VentSettingItem> dataModel, string parameterId)
        {
            VentSettingItem item = GetVentSettingItemById(dataModel, parameterId);

            if (double.TryParse(item.value, out double value))
                return (value, GetVentSettingItemById(dataModel, parameterId)._units);

            throw new ArgumentException(item.value);
        }

        //REST: PUT
        public static void SetVentSettingValue(List<VentSettingItem> dataModel, string parameterId, double value)
        {
            VentSettingItem ventSettingItem = GetVentSettingItemById(dataModel, parameterId);
            
            // Unknown ids surface as ArgumentException, which SetVentSettingValue on
            // VentSettingsData turns into false.
            if(ventSettingItem != null)
            {
                ventSettingItem.value = GenerateSafeValueString(ventSettingItem, value);
            }
            else
                throw new ArgumentException(parameterId);
        }
        
        //Pattern matching to retreive ventSettingItem by its id property.
        //Throws nullref exception if the input list is empty.
        //Returns null if the requested id does not exist in the list.
        //Otherwise returns the requested VentSetting Item.
        private static VentSettingItem? GetVentSettingItemById(List<VentSettingItem> dataModel, string parameterId)
        {
            if (dataModel == null)
                throw new NullReferenceException("Provided empty vent setting list.");
            // Returns the first item with a matching id, or null when none matches. An empty list
            // returns null; only a null list throws.
            return dataModel.Find(e => e.id == parameterId);
        }

        //Pattern matching for safe value updates, whereby we make sure the input value is within the allowable range for a given setting
        //and if not, clamp it to the nearest boundary.

        //Throws invalid arguemnt exception if the target min or max values are not valid double representations
        private static string GenerateSafeValueString(VentSettingItem settingItem, double targetValue)
        {
            // Clamps to the nearest bound and keeps the bound's original string. Example: with min
            // 0 and max 100, 150 stores "100" and -5 stores "0". The step size is not applied.
            if(double.TryParse(settingItem.min, out var minValue) && double.TryParse(settingItem.max, out var maxValue))
            {
                return 
                    targetValue < minValue ? settingItem.min :
                    targetValue > maxValue ? settingItem.max :
                    targetValue.ToString();
            }

            throw new ArgumentException("Encountered invalid min/max values.");
        }

    }

    /// <summary>
    /// The string fields are the serialised form; _id and _units keep the typed originals used by
    /// GetVentSettingValueAndUnits.
    /// </summary>
    public class VentSettingItem
    {
        public string id {  get; set; }
        public string name { get; set; }
        public string value { get; set; }
        public string min { get; set; }
        public string max { get; set; }
        public string stepSize { get; set; }
        public string? units { get; set; }
        public VentSettingParameters _id {  get; set; }
        public Unit? _units { get; set; }

    }
}
