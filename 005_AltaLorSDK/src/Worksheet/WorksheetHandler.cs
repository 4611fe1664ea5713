using System;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using Newtonsoft.Json;

namespace AltaLor.SDK.Worksheet
{
    public partial class WorksheetHandler
    {
        // NonInvasiveEquipmentInfo related
        public bool SetNonInvasiveEquipmentInfoChecked(bool isChecked)
        {
            // Checking only sets the flag and returns false, leaving any existing detail fields as
            // they were; the caller can read the return as "fields were cleared".
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.Checked = true;
                return false;
            }

            // Unchecking clears every detail field as well as the flag, so a removed device leaves
            // no stale mask, brand or prior-attachment data in the worksheet. Returns true to
            // signal that reset.
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.BrandAndModel = "";
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.MaskSize = "";
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.MaskType = "";
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetNonInvasiveEquipmentInfoBrandAndModel(string value)
        {
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.BrandAndModel = value;
        }
        public void SetNonInvasiveEquipmentInfoMaskType(string value)
        {
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.MaskType = value;
        }
        public void SetNonInvasiveEquipmentInfoMaskSize(string value)
        {
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.MaskSize = value;
        }
        /// <summary>
        /// The value arrives as text and is parsed with Convert.ToBoolean, which accepts
        /// "True"/"False" in any case; null yields false, and any other text such as "yes" or "1"
        /// throws FormatException.
        /// </summary>
        public void SetNonInvasiveEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.NonInvasiveEquipmentInfo.AttachedPrior = isChecked;
        }

        // MechanicalVentEquipmentInfo related
        public bool SetMechanicalVentEquipmentInfoChecked(bool isChecked)
        {
            // Same pattern as the non-invasive setter: true only sets the flag and returns false;
            // false clears brand and prior attachment and returns true. This device has no mask
            // fields to reset.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.BrandAndModel = "";
            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetMechanicalVentEquipmentInfoBrandAndModel(string value)
        {
            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.BrandAndModel = value;
        }
        /// <summary>
        /// Convert.ToBoolean on text: null gives false, anything other than "true"/"false" throws.
        /// </summary>
        public void SetMechanicalVentEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.MechanicalVentEquipmentInfo.AttachedPrior = isChecked;
        }

        // HighFlowDeviceEquipmentInfo related
        public bool SetHighFlowDeviceEquipmentInfoChecked(bool isChecked)
        {
            // Checking leaves existing details untouched and returns false; unchecking blanks
            // brand and prior attachment and returns true.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.BrandAndModel = "";
            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetHighFlowDeviceEquipmentInfoBrandAndModel(string value)
        {
            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.BrandAndModel = value;
        }
        public void SetHighFlowDeviceEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.HighFlowDeviceEquipmentInfo.AttachedPrior = isChecked;
        }


        // OxygenDeliveryEquipmentInfo related
        public bool SetOxygenDeliveryEquipmentInfoChecked(bool isChecked)
        {
            // Oxygen delivery stores only mask type and prior attachment, so those are the only
            // fields reset when unchecked; the return is true only on that reset.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.MaskType = "";
            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetOxygenDeliveryEquipmentInfoMaskType(string value)
        {
            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.MaskType = value;
        }
        public void SetOxygenDeliveryEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.OxygenDeliveryEquipmentInfo.AttachedPrior = isChecked;
        }


        // EtTubeEquipmentInfo related
        public bool SetEtTubeEquipmentInfoChecked(bool isChecked)
        {
            // Unchecking blanks the size and prior attachment so an unselected tube carries no
            // size; checking returns false without touching them.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.Size = "";
            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetEtTubeEquipmentInfoSize(string value)
        {
            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.Size = value;
        }
        /// <summary>
        /// Parsed the same way as the other AttachedPrior setters; non-boolean text throws rather
        /// than defaulting.
        /// </summary>
        public void SetEtTubeEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.EtTubeEquipmentInfo.AttachedPrior = isChecked;
        }


        // TrachEquipmentInfo related
        public bool SetTrachEquipmentInfoChecked(bool isChecked)
        {
            // Same contract as the other Checked setters: true returns false and keeps details,
            // false clears size and prior attachment and returns true.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.Size = "";
            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetTrachEquipmentInfoSize(string value)
        {
            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.Size = value;
        }
        public void SetTrachEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.TrachEquipmentInfo.AttachedPrior = isChecked;
        }


        // LmaEquipmentInfo related
        public bool SetLmaEquipmentInfoChecked(bool isChecked)
        {
            // Same contract: only unchecking clears size and prior attachment, and only that path
            // returns true.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.Size = "";
            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetLmaEquipmentInfoSize(string value)
        {
            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.Size = value;
        }
        public void SetLmaEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.LmaEquipmentInfo.AttachedPrior = isChecked;
        }


        // BronchopulmonaryHygieneDeviceEquipment related
        public bool SetBronchopulmonaryHygieneDeviceEquipmentChecked(bool isChecked)
        {
            // This equipment keeps a Type rather than a size; unchecking blanks it together with
            // prior attachment and returns true.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.Checked = false;
            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.Type = "";
            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.AttachedPrior = false;
            return true;
        }
        public void SetBronchopulmonaryHygieneDeviceEquipmentType(string value)
        {
            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.Type = value;
        }
        public void SetBronchopulmonaryHygieneDeviceEquipmentAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.BronchopulmonaryHygieneDeviceEquipment.AttachedPrior = isChecked;
        }

        // SuctionEquipmentInfo related

        public bool SetSuctionEquipmentInfoChecked(bool isChecked)
        {
            // Unchecking clears Type and prior attachment and returns true; checking returns false
            // and keeps them.
            if (isChecked)
            {
                _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.Checked = true;
                return false;
            }

            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.Checked = false;
            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.Type = "";
            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.AttachedPrior = false;
            return true;
        }
        public void SetSuctionEquipmentInfoType(string value)
        {
            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.Type = value;
        }
        public void SetSuctionEquipmentInfoAttachedPrior(string value)
        {
            bool isChecked = Convert.ToBoolean(value);
            _scenarioControl.CurrentScenarioInformation.SuctionEquipmentInfo.AttachedPrior = isChecked;
        }
    }
}
