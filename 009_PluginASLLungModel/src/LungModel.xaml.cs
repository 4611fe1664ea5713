/*
 * Builds the lung model screen around an InteractivePhysiologyViewModel that serves as its data
 * context, and supplies visual-tree search helpers. Construction creates the view model, loads the
 * XAML and ties the view model's EndViewModel to dispatcher shutdown. It also hides the BPC slider
 * and label when the static ISLMODE flag is set. A load handler uses Utils.GetChild to find named
 * Syncfusion radial list parts and collapse them. Helper.FindParent walks upward to the nearest
 * ancestor of a given type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using ToggleSwitch;
using System.Windows.Controls.Primitives;

using ASLFileHandler;

namespace Plugin_ASLLungModel
{
    public partial class LungModel : UserControl
    {
        public InteractivePhysiologyViewModel ViewModel;

        #region CTOR

        public LungModel()
        {
            CtorActions();
        }

        /// <summary>
        /// Calling new LungModel() picks the parameterless overload, because C# prefers a candidate
        /// that needs no default arguments; both overloads end in CtorActions.
        /// </summary>
        public LungModel(bool LaerdalEnvironment = false)
        {
            CtorActions(LaerdalEnvironment);
        }

        /// <summary>
        /// The data context is set before InitializeComponent, so bindings declared in XAML find
        /// the view model when first evaluated.
        /// </summary>
        private void CtorActions(bool LaerdalEnvironment = false)
        {
            this.ViewModel = new InteractivePhysiologyViewModel(LaerdalEnvironment);
            this.DataContext = this.ViewModel;
            InitializeComponent();
            this.Dispatcher.ShutdownStarted += this.ViewModel.EndViewModel;
            new ViewHandle();

            if (InteractivePhysiologyViewModel.ISLMODE)
            {
                BPCSlider.Visibility = Visibility.Hidden;
                BPCLabel.Visibility = Visibility.Hidden;
            }
        }
        #endregion CTOR


        #region Methods

        private void radialSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Detaches from this control's Loaded event so the parts are collapsed only once; a
            // part that is not found is skipped.
            this.Loaded -= radialSlider_Loaded;
            var labels = Utils.GetChild<Syncfusion.Windows.Controls.Navigation.RadialList>(this, "PART_LabelsRunTime");
            var ticks = Utils.GetChild<Syncfusion.Windows.Controls.Navigation.RadialList>(this, "PART_TicksRunTime");
            if (labels != null) 
                labels.Visibility = Visibility.Collapsed;
            if (ticks != null) 
                ticks.Visibility = Visibility.Collapsed;
        }

        #endregion Methods

        #region Utilities


        public class Utils
        {
            /// <summary>
            /// Depth-first search that returns the first descendant of type T whose Name equals
            /// name, or the first T at all when name is null or empty. A T whose name does not
            /// match is not searched below. A null parent, or no match, returns null.
            /// </summary>
            public static T GetChild<T>(DependencyObject parent, string name) where T : DependencyObject
            {
                if (parent == null)
                {
                    return null;
                }

                T childType = null;

                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    if (child as T == null)
                    {
                        childType = GetChild<T>(child, name);
                        if (childType != null)
                        {
                            break;
                        }
                    }
                    else if (!string.IsNullOrEmpty(name))
                    {
                        var frameworkElement = child as FrameworkElement;
                        if (frameworkElement != null && frameworkElement.Name == name)
                        {
                            childType = (T)child;
                            break;
                        }
                    }
                    else
                    {
                        childType = (T)child;
                        break;
                    }
                }

                return childType;
            }
        }
        #endregion Utilities
    }

    internal class Helper
    {
        /// <summary>
        /// Returns the nearest ancestor of type T, starting from the parent of child, or null when
        /// the visual tree root is reached without finding one.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);

            if (parentObject == null) return null;

            T parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }
            else
            {
                return FindParent<T>(parentObject);
            }
        }
    }
}
