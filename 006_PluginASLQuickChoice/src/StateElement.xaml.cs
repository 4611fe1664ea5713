/*
 * WPF binding helpers: a multi-value converter that gives an entry a lower opacity when its
 * patient type differs from the manikin's type, a converter that turns a manikin name into a flag,
 * and a proxy that carries a value into bindings that cannot reach the data context.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using PipeConnector.ClientDataHandler;
using LaerdalSimulatorAPI;
using DiseaseStateDB;
using System.Windows.Threading;
using System.Globalization;
using System.Xaml;


namespace Plugin_ASLQuickChoice
{
    #region Converters for visibility/enable and other stuff
    /// <summary>
    /// Converts the manikin type to an opacity, this converter uses the parameter "State" or "Type"
    /// </summary>
    public class StringToOpacityConverter : IMultiValueConverter
    {
        /// <summary>
        /// values[0] is the entry's type name and values[1] the manikin. The manikin is mapped to
        /// "Adult", "Pediatric" or "Baby", and an entry of a different type gets 0.4. For example,
        /// type "Baby" with Adult_Torso maps to "Adult" and yields 0.4. The parameter "State" gives
        /// 1, as do an unmapped manikin and a values[1] that is not a ManikinNameEnum.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double rval = 0;
            rval = 1;
            string def = values[0] as string;
            string bt = "Unknown";

            string engineType = parameter as string;
            if (engineType == "State")
            {
                return rval;
            }
            else if (engineType == "Type")
            {
                try
                {
                    ManikinNameEnum laerdalType = (ManikinNameEnum)values[1];
                    bt = GetSimType(laerdalType);
                }
                catch (Exception e)
                {
                    return 1;
                }
                if (bt != "Unknown")
                {
                    if (bt != def)
                    {
                        return .4;
                    }
                    else return 1;
                }
                else return 1; 
            }
            else return 1;
        }

        /// <summary>
        /// ConvertBack throws, so this converter supports one-way bindings only.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Any manikin not listed falls to "Unknown", which Convert treats as matching every type.
        /// </summary>
        private string GetSimType(ManikinNameEnum manikinEnum)
        {
            string name = "Unknown";
            switch (manikinEnum)
            {
                case ManikinNameEnum.Adult:
                case ManikinNameEnum.Adult_STiFFy:
                case ManikinNameEnum.Adult_Torso:
                case ManikinNameEnum.Adult_Chest:
                case ManikinNameEnum.Adult_Partial:
                case ManikinNameEnum.AdultCricAirway:
                    name = "Adult";
                    break;
                case ManikinNameEnum.ResusciJunior:
                    name = "Pediatric";
                    break;
                case ManikinNameEnum.BabyLAC:
                case ManikinNameEnum.Baby_STiFFy:
                case ManikinNameEnum.SimBaby_Pediatric:
                    name = "Baby";
                    break;

                default:
                    name = "Unknown";
                    break;
            }
            return name;
        }
    }
    public class NameToDisabledConverter : IValueConverter
    {
        /// <summary>
        /// Returns true only for ManikinNameEnum.NoName; every other manikin gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if ((ManikinNameEnum)value != ManikinNameEnum.NoName)
            {
                return false; 
            }
            else return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
    /// <summary>
    /// Deriving from Freezable lets an instance placed in resources receive the inherited
    /// DataContext, so elements outside the visual tree can bind to Data through it.
    /// </summary>
    public class BindingProxy : Freezable
    {
        /// <summary>
        /// Freezable requires this factory so the framework can create new instances when cloning.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof (BindingProxy), new UIPropertyMetadata(null));
    }
    #endregion
}
