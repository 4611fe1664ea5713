/*
 * Holds ventilator-side data. VR3Data pairs one LungModelData with one SpontBreathData, both
 * created at construction. VIKScanData carries a single parameter reading with its identifiers,
 * caption, update time, change and range flags, scan type and device. VIKParameterScanData carries
 * a parameter's identifiers, names and model name.
 */
using System;
using static AltaLor.SDK.DataModels.LungModelData;
using static AltaLor.SDK.DataModels.SpontBreathData;

namespace AltaLor.SDK.DataModels
{
    public class VR3Data
    {

        public LungModelData LungModel { get; set; }

        public SpontBreathData SpontBreath { get; set; }
        
        /// <summary>
        /// Both members are created here, so a new VR3Data never holds null for either of them.
        /// </summary>
        public VR3Data()
        {
            LungModel = new LungModelData();
            SpontBreath = new SpontBreathData();
        }

    }

    public class VIKScanData
    {
        public string ParameterName { get; set; }

        public string ParameterData { get; set; }

        public string UpdateTime { get; set; }

        public string Caption { get; set; }

        public double SortOrder { get; set; }

        public Int32 ModelID { get; set; }

        public Int32 ReadingID { get; set; }

        public Int32 ParameterID { get; set; }

        public Int32 StandardParameterID { get; set; }

        public Int32 UpdateKind { get; set; }

        public Int32 UpdateID { get; set; }

        public bool Changed { get; set; }

        public bool OutOfRange { get; set; }

        public string ScanType { get; set; }

        public string Device { get; set; }
        /// <summary>
        /// Starts every string empty, every number at zero and both flags false. UpdateID is not
        /// assigned here but still starts at 0 as an int default.
        /// </summary>
        public VIKScanData()
        {
            ParameterName = "";

            ParameterData = "";

            UpdateTime = "";

            Caption = "";

            SortOrder = 0;

            ModelID = 0;

            ReadingID = 0;

            ParameterID = 0;

            StandardParameterID = 0;

            UpdateKind = 0;

            Changed = false;

            OutOfRange = false;

            ScanType = "";

            Device = "";
        }

    }

    public class VIKParameterScanData
    {
        public Int32 ParameterID { get; set; }
        
        public string Caption { get; set; }
        
        public string ParameterName { get; set; }
        
        public string ParameterAbbr { get; set; }
        
        public Int32 StandardParameterID { get; set; }
        
        public string ModelName { get; set; }

        /// <summary>
        /// Assigns nothing, so the string members start null and the integer IDs start at 0.
        /// </summary>
        public VIKParameterScanData()
        {

        }
    }


}
