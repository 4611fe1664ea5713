using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using System.Windows;
using ASLFileHandler;
using DiseaseStateDB;

namespace Plugin_ASLQuickChoice
{
    internal class Helper
    {
        // Finds a parent of a given item on the visual tree.
        public static T FindParent<T>(DependencyObject child)
              where T : DependencyObject
        {
            // Get parent
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null)
            {
                return null;
            }

            // cast and just return
            if (parentObject is T parent)
            {
                return parent;
            }

            else
            {
                // continue recursion
                return FindParent<T>(parentObject);
            }
        }
    }

    /// <summary>
    /// This converter converts a color Brush to a regular color.
    /// </summary>
    public class BrushToColorConverter : IValueConverter
    {
        /// <summary>
        /// A simple method to convert a Brush to a color.
        /// </summary>
        /// <param name="value">The brush object that needs to be converted to a color.</param>
        /// <param name="targetType">The target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The current culture.</param>
        /// <returns>Returns the converted brush color.</returns>
        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {

            // Expects a SolidColorBrush; any other brush or a null value throws here.
            return ((SolidColorBrush)value).Color;

        }

        /// <summary>
        /// This method is normally for going the other way in a IValueConverter, but since colors are saved as RGB, we don't need this.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The given value.</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {

            // Returns the value unchanged; no color-to-brush conversion is made.
            return value;

        }
    }
}
