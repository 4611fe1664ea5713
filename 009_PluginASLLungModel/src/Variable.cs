/*
 * Base class for one lung-model parameter shown as text. Value reads and writes the "(lung_model)"
 * module through the subclass conversions, and PropertyChanged always names Value. Until Connect
 * is called, reading Value only returns "0". Connect attaches the handler, subscribes to the
 * module variable named by subscribtionVR3 so that outside changes refresh bindings, and picks the
 * trachea offset from the registry.
 */
using PipeConnector;
using System;
using System.ComponentModel;
using Microsoft.Win32;

namespace Plugin_ASLLungModel
{
    public abstract class Variable : INotifyPropertyChanged
    {
        #region Handler

        protected ClientDataHandler.ParameterHandler Parameters;

        #endregion

        #region Info
        
        public abstract string Name { get; }
        public abstract string Unit { get; }
        public abstract bool OneCompartment { get; }
        public abstract bool InEqualsOut { get; }
        #endregion

        #region DataContextLink
        /// <summary>
        /// Per-instance limits that subclasses use to clamp writes; the trachea classes add
        /// TrachResOffs on read and subtract it on write.
        /// </summary>
        public double MaxResistance = 150;
        public double TrachMinRes = 3;
        public double BranchMinRes = 1;
        public double maxCompliance = 250;
        public double minCompliance = 0.25;
        public double TrachResOffs = 20;

        public string Value
        {
            get
            {
                if (Parameters != null)
                {
                    return ConvertToVariable();
                }
                return "0";
            }
            // Without a handler the write is dropped, yet PropertyChanged still fires, so a
            // binding re-reads "0".
            set
            {
                if (Parameters != null)
                {
                    ConvertToVR3(value);
                }
                OnPropertyChanged();
            }
        }
        protected abstract string ConvertToVariable();
        protected abstract void ConvertToVR3(string value);
        protected abstract string subscribtionVR3 { get; }
        #endregion

        #region ConnectHandler

        public void Connect(ClientDataHandler.ParameterHandler Handler)
        {
            Parameters = Handler;
            OnPropertyChanged();
            Parameters.Modules["(lung_model)"].Variables[subscribtionVR3].ValueChanged += (sender, e) => OnPropertyChanged();
            if (GetDeviceType() == true)
                TrachResOffs = 0;
        }
        #endregion

        #region Connection

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
        }
        #endregion

        #region Channel based on Device Type

        /// <summary>
        /// Opens the current user's support key, creating it if absent, and returns true when its
        /// Mode value is the string "ISL". A missing value defaults to "ISL", so the result is then
        /// true, and Connect sets the offset to 0.
        /// </summary>
        private static bool GetDeviceType()
        {
            var Mode = true;
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\AltaLor Medical\ALMSupport", true))
            {
                Mode = key.GetValue("Mode", "ISL") as string == "ISL";
            }
            return Mode;
        }
        #endregion
    }
}
