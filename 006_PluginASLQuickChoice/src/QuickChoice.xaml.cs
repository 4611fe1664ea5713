/*
 * Code-behind for a WPF user control that lets the user pick a patient type and a disease state
 * from two carousels, a list and a search box, and passes each selection, slider change and
 * double-click to a view model that holds the actual state. The constructor builds that view
 * model, binds it as the layout root's data context, and hooks dispatcher shutdown and
 * theme-change events. It also writes one binary .pat file for each immutable state of each
 * patient type into the user's profile folder, skipping any that already exist. Connection to the
 * simulator and the initial apply happen from whichever of Window_Loaded or
 * typeCarousel_IsEnabledChanged runs first, sharing the connected flag. The converters at the end
 * turn bound names, flags and sizes into brushes, visibility values and dimensions for the XAML.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Syncfusion.Windows.Controls.Input;
using System.Globalization;
using Syncfusion.Windows.Tools.Controls;
using System.Windows.Documents;
using System.Linq.Expressions;
using System.Windows.Media.Media3D;
using Syncfusion.Windows.Shared;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Data.Entity;
using System.Windows.Automation.Peers;
using LaerdalSimulatorAPI;
using DiseaseStateDB;

namespace Plugin_ASLQuickChoice
{
    public partial class QuickChoice : UserControl
    {
        public class ListData
        {
            public string State { get; set; }
            public string ImageSrc { get; set; }
        }

        /// <summary>
        /// View model assigned only in CtorActions; every handler below dereferences it without a
        /// null check, so it must be created before any event can arrive.
        /// </summary>
        private QuickChoiceViewModel sid_model;
        /// <summary>
        /// Guards Window_Loaded so its connect-and-apply sequence runs once, since WPF can raise
        /// Loaded again whenever the control is re-attached to the visual tree.
        /// </summary>
        private bool loaded = false;
        /// <summary>
        /// Shared by Window_Loaded and typeCarousel_IsEnabledChanged so that whichever of them runs
        /// first calls Connect and the other skips it.
        /// </summary>
        private bool connected = false;
        /// <summary>
        /// True between a slider's DragStarted and DragCompleted; while it is set, ValueChanged is
        /// ignored so the view model receives one value at the end of a drag instead of one per
        /// thumb movement.
        /// </summary>
        private bool dragStarted = false;

        // Represents a data model for a state list item.

        #region QuickChoiceConstructors

        // Conscrtucts new instance of the QuickChoice window control and initializes ViewModel state simulator object, handles events,
        // and loads saved data on it's UserControl_Loaded event
        public QuickChoice()
        {
            CtorActions();
        }
        // Conscrtucts new instance of the QuickChoice window control and initializes ViewModel state simulator object, handles events,
        // and loads saved data on it's UserControl_Loaded event

        public QuickChoice(bool LaerdalEnvironment = false)
        {
            // A call with no arguments binds to the parameterless constructor above rather than to
            // this one, so both paths end in the same CtorActions and differ only in the flag
            // passed on.
            CtorActions(LaerdalEnvironment);
        }

        // Template for constructor calls
        private void CtorActions(bool LaerdalEnvironment = false)
        {
            // Must run first so that named XAML elements such as layoutRoot and the carousels
            // exist before the view model is bound to them and events are wired.
            InitializeComponent();

            sid_model = new QuickChoiceViewModel(this, LaerdalEnvironment);
            layoutRoot.DataContext = sid_model;
            // Ties view model teardown to the shutdown of this control's dispatcher, independently
            // of whether the control itself is ever unloaded.
            Dispatcher.ShutdownStarted += sid_model.EndViewModel;
            // Window_Loaded reads the first item of the type carousel, so the connect and apply
            // sequence is deferred until load instead of running in the constructor.
            Loaded += Window_Loaded;

            /* save the default lung model saves to local file on constructor*/
            SaveDefaultLungModelFile();

            /* Attach sid_model to 'Theme Changed' Event*/
            sid_model.theme_changed += Sid_model_theme_changed;
        }

        // This El will listen for and respond to sid model theme_change events
        private void Sid_model_theme_changed(object sender, string e)
        {
            // Dispatcher.Invoke runs the lambda synchronously on the UI thread, which carousel
            // access requires when the theme event is raised from another thread.
            try
            {
                this.Dispatcher.Invoke(() =>
                {
                    // Items are matched by Name against the view model's current names; each
                    // foreach casts every item, and when nothing matches, the selection is left as
                    // it was.
                    if (typeCarousel.Items.Count > 0)
                    {
                        // Set Selected Type 
                        foreach (PatientTypes type in typeCarousel.Items)
                        {
                            if (type.Name == sid_model.CurrentTypeName)
                            {
                                // Will auto handle setting the viewmodels state on selection change
                                typeCarousel.SelectedItem = type;
                                break;
                            }
                        }
                    }

                    if (stateCarousel.Items.Count > 0)
                    {
                        foreach (States state in stateCarousel.Items)
                        {
                            if (state.Name == sid_model.CurrentStateName)
                            {
                                // Will auto handle setting the viewmodels state on selection change
                                stateCarousel.SelectedItem = state;
                                break;
                            }
                        }
                    }


                });
            }
            catch (Exception)
            {
                // Squelch the exception
                // The control might not be live yet, no need to throw exception
                // The data was applied via a call to set directly anwyway
            }
        }

        // Create a binary save file of all of the default lung models (if it doesn't yet exist)
        // This is run on starup of the QuickChoice application
        private void SaveDefaultLungModelFile()
        {

            // Any failure while opening the database or writing a file abandons the remaining
            // items; files already written in this pass stay on disk.
            try
            {
                DiseaseStateDB.DiseaseStateEntities sdb = new DiseaseStateDB.DiseaseStateEntities("metadata=res://*/DiseaseStateDBModel.csdl|res://*/DiseaseStateDBModel.ssdl|res://*/DiseaseStateDBModel.msl;provider=System.Data.SQLite.EF6;provider connection string='data source=C:\\Program Files (x86)\\AltaLor Medical\\Disease States\\DiseaseState.db;'");
                // Load fills the Local caches of both sets, so the list and the filter below work
                // in memory on Local instead of issuing further database queries.
                sdb.States.Load();
                sdb.PatientTypes.Load();
                List<PatientTypes> ptypes = sdb.PatientTypes.Local.ToList<PatientTypes>();
                // With no patient types, nothing is created, not even the target folder.
                if (ptypes != null && ptypes.Count > 0)
                {
                    string savePath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                    // The target is a fixed subfolder of the user's profile; CreateDirectory also
                    // creates any missing intermediate folder.
                    savePath += @"\Laerdal Simulation\ASL Lung Models";
                    if (!Directory.Exists(savePath))
                    {
                        Directory.CreateDirectory(savePath);
                    }

                    string fullFolderPath = savePath;
                    foreach (var item in ptypes)
                    {
                        // Save all the states belonging to this patient type
                        foreach (States state in sdb.States.Local.Where(x => x.Immutable == 1 && x.PatientTypeID == item.PatientTypeID))
                        {
                            // File name is type name, underscore, state name and .pat, e.g. type
                            // Adult and state Asthma give Adult_Asthma.pat; two rows with the same
                            // pair of names map to the same file.
                            string fullpath = fullFolderPath + "\\" + item.Name + "_" + state.Name + ".pat";
                            IFormatter formatter = new BinaryFormatter();
                            // An existing file is never overwritten, so database changes made
                            // after a file was first written do not reach that file.
                            if (!File.Exists(fullpath))
                            {
                                // Append mode on a file just found to be absent creates it and
                                // writes from the start; FileShare.None keeps other openers out
                                // until Close.
                                Stream stream = new FileStream(fullpath, FileMode.Append, FileAccess.Write, FileShare.None);
                                // A StateModel built from the entity, not the entity itself, is
                                // what the BinaryFormatter serializes.
                                ModelTransferUtility.Model.StateModel tmpModel = new ModelTransferUtility.Model.StateModel(state);
                                formatter.Serialize(stream, tmpModel);
                                stream.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Squelch the exception- if we couldn't verify/create the default lung file, we won't be able to load the lung models on boot either.
            }
        }

        #endregion

        #region EventHandlers

        // Plugin Load
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The loaded flag makes this a one-time sequence even if Loaded is raised again later.
            if (!loaded)
            {
                loaded = true;
                // Connect may already have run from typeCarousel_IsEnabledChanged, which sets the
                // same flag.
                if (!connected)
                {
                    sid_model.Connect();
                    connected = true;
                }

                // If not connected to laerdalclassic, we need to apply the first patient/disease
                if (sid_model.laerdalHandler == null)
                {
                    sid_model.ApplyExecute();
                }

                // Set initial data to load
                PatientTypes ptype = (PatientTypes)typeCarousel.Items.GetItemAt(0);
                // GetItemAt(0) throws if the type carousel has no items at this point, so the
                // carousel must already be filled from its binding when Loaded fires.
                sid_model.InitialTypeSelection(ptype);

                // This apply runs in every case, after the conditional one above, so the first
                // patient type just selected is what ends up applied.
                sid_model.ApplyExecute();

            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        // occurs when current type changes
        private void PatientTypes_SelectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Forwarded with the original sender and arguments, so all selection logic lives in
            // the view model.
            sid_model.Type_SelectionChanged(sender, e);
        }

        // Occurs on state selection changed
        private void States_SelectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            sid_model.States_SelectionChanged(sender, e);
        }

        // Handles the slider value change event
        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Clicks and keyboard changes reach the view model at once; changes during a thumb
            // drag are skipped here and sent once from Slider_DragCompleted.
            if (!dragStarted)
            {
                sid_model.Slider_ValueChanged(((Slider)sender).Value);
            }
        }

        private void Slider_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Sends the final value first, then clears the flag so later non-drag changes pass
            // through again.
            sid_model.Slider_ValueChanged(((Slider)sender).Value);
            dragStarted = false;
        }
        private void Slider_DragStarted(object sender, DragStartedEventArgs e)
        {
            dragStarted = true;
        }

        private void stateCarousel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            IInputElement element = (sender as IInputElement);
            Point pos = e.GetPosition(element);
            double w = ((Carousel)sender).ActualWidth;
            double h = ((Carousel)sender).ActualHeight;
            pos.X = pos.X / w;
            pos.Y = pos.Y / h;
            double borderRatio = w / h;  // controls size should be 0.933 wide by 1 tall, set in XAML.  Recheck if you change that!
            double controlRatio = 0.933;
            if (borderRatio > controlRatio)
            {
                double pw = 0.25 * controlRatio / borderRatio;
            }
            else
            {
                double ph = 0.25 * borderRatio / controlRatio;
            }
            // The carousel's currently selected item is passed on, regardless of where in the
            // control the double-click landed.
            sid_model.ShowOptions(((Carousel)sender).SelectedItem);
        }

        private void typeCarousel_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Border theBorder = Helper.FindParent<Border>(sender as DependencyObject);
            Point clickposition = e.GetPosition(theBorder);
            Point pos = clickposition;
            pos = clickposition;
            double w = theBorder.ActualWidth;
            double h = theBorder.ActualHeight;
            pos.X = pos.X / w;
            pos.Y = pos.Y / h;
            double borderRatio = w / h;  // controls size should be 0.933 wide by 1 tall, set in XAML.  Recheck if you change that!
            double controlRatio = 0.933;
            if (borderRatio > controlRatio)
            {
                double pw = 0.25 * controlRatio / borderRatio;
            }
            else
            {
                double ph = 0.25 * borderRatio / controlRatio;
            }
            // As with the state carousel, the selected item goes to ShowOptions whatever the click
            // position; sender must be a Carousel or the cast throws.
            sid_model.ShowOptions(((Carousel)sender).SelectedItem);
        }

        // Handle double clicking on the state list, apply hthe state and close the list.
        private void StateList_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The as cast yields null when the sender is not a ListBoxItem, and the view model
            // then receives that null.
            ListBoxItem itm = sender as ListBoxItem;
            sid_model.StatesList_DoubleClickApply(itm);
        }

        // Occurs when sim type changes to determine which saved disease state to load on initial launch
        private void typeCarousel_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs on every enable or disable of the type carousel: a type index is chosen, the
            // view model is connected if needed, and that type is applied.
            Carousel carousel = sender as Carousel;
            if ((sender as Carousel).IsEnabled)
            {
                // On initialize state, set the patient type to 0, doesn't matter if ASL
                sid_model.SelectedTypeIdx = 0;
            }
            else // if no adult choice, pick pedi 
            {
                // Reads ManikinType from the simulator handler, so laerdalHandler must be non-null
                // when the carousel is disabled or this line throws.
                string type = GetSimType(sid_model.laerdalHandler.ManikinType);
                // Unknown, Adult or the ISL mode flag give index 0, Pediatric gives 1, anything
                // else, which is Baby, gives 2; e.g. an infant manikin selects the third carousel
                // item.
                if (QuickChoiceViewModel.ISLMODE || type == "Unknown" || type == "Adult")
                {
                    sid_model.SelectedTypeIdx = 0;
                }
                else if (type == "Pediatric")
                {
                    sid_model.SelectedTypeIdx = 1;
                }
                else
                {
                    sid_model.SelectedTypeIdx = 2;
                }
            }

            // Same guard as in Window_Loaded, so whichever handler runs first performs the single
            // Connect.
            if (!connected)
            {
                sid_model.Connect();
                connected = true;
            }
            // The chosen index must lie within the carousel's items; index 2 needs at least three
            // patient types or GetItemAt throws.
            PatientTypes ptype = (PatientTypes)carousel.Items.GetItemAt(sid_model.SelectedTypeIdx);
            sid_model.InitialTypeSelection(ptype);
            sid_model.ApplyExecute();

        }

        // Helper function to convert manikin type to string- needed to determine which default save state to load
        private string GetSimType(ManikinNameEnum manikinEnum)
        {
            // In ISL mode the manikin value is not examined at all and the result is always Adult.
            if (QuickChoiceViewModel.ISLMODE) return "Adult";
            // Each listed manikin value maps to Adult, Pediatric or Baby; any value not listed
            // falls through to Unknown.
            if (manikinEnum == ManikinNameEnum.unknown_Or_Unfilled)
            {
                return "Unknown";
            }
            else if (manikinEnum == ManikinNameEnum.SimlabBaya ||
                manikinEnum == ManikinNameEnum.SimlabBayb ||
                manikinEnum == ManikinNameEnum.NicholasIII ||
                    manikinEnum == ManikinNameEnum.Nicholas_Black ||
                    manikinEnum == ManikinNameEnum.Ashi ||
                    manikinEnum == ManikinNameEnum.Nicholas_Tan ||
                    manikinEnum == ManikinNameEnum.ChrisBlack ||
                    manikinEnum == ManikinNameEnum.ChrisTan
                    )
            {
                return "Adult";
            }
            else if (manikinEnum == ManikinNameEnum.IRenePaedsDamage)
            {
                return "Pediatric";
            }
            else if (manikinEnum == ManikinNameEnum.SimulaAirBaby ||
                    manikinEnum == ManikinNameEnum.SimlabInfantb ||
                    manikinEnum == ManikinNameEnum.LittleBaby ||
                    manikinEnum == ManikinNameEnum.LittleBaby_BlueBox
                    )
            {
                return "Baby";
            }
            return "Unknown";

        }

        // Wastes memory, Did back for Categorized List View
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a routed event that bubbles up from nested selectors such as the
            // list box; checking Source restricts the handling to the tab control's own tab
            // changes.
            if (e.Source is TabControl)
            {
                TabControl t = sender as TabControl;
                // Header text decides the mode: List hides the carousel and scrolls the list to
                // the current selection, any other header shows the carousel again.
                if ((t.SelectedItem as TabItem).Header.ToString() == "List")
                {
                    sid_model.carouselVisible = false;
                    StatesListBox.ScrollIntoView(StatesListBox.SelectedItem);
                    t.Focus();
                }
                else
                {
                    sid_model.carouselVisible = true;
                }
            }
        }

        // Handles showing related states in the list
        private void StateSearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            SfTextBoxExt input = sender as SfTextBoxExt;
            // Only when the search box has resolved its text to a suggestion is that state
            // selected in the list and scrolled into view; otherwise the list is left alone.
            if (input.SelectedItem != null)
            {
                States state = input.SelectedItem as States;
                StatesListBox.SelectedItem = state;
                StatesListBox.ScrollIntoView(state);
            }
        }

        private void StatesListBox_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Marking the opening event handled suppresses the context menu entirely, so delete
            // from the menu is only offered while custom disease states are enabled.
            if (!sid_model.CustomDiseaseStates)
            {
                e.Handled = true;
            }
        }

        private void DeleteEvent(object sender, RoutedEventArgs e)
        {
            MenuItem item = e.OriginalSource as MenuItem;
            States state = StatesListBox.SelectedItem as States;
            // The menu item's header must equal the selected state's name before RemoveState is
            // called; with nothing selected, state is null and the Name read throws.
            if (item.Header.ToString() == state.Name)
            {
                sid_model.RemoveState(state);
            }
        }

        private void StatesListBox_KeyDown(object sender, KeyEventArgs e)
        {
            // The Delete key removes the selected state through the same RemoveState call as the
            // context menu; with no selection nothing happens.
            if (e.Key == Key.Delete)
            {
                if (StatesListBox.SelectedItem != null)
                {
                    States state = StatesListBox.SelectedItem as States;
                    sid_model.RemoveState(state);
                }
            }
        }

        // Causes spaces in the search boxs to represent new options
        private void StateSearchBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            SfTextBoxExt input = sender as SfTextBoxExt;
            if (e.Key == Key.Space)
            {
                // Marking Space handled stops the control's own processing of that key, and
                // AppendText then adds the space at the end of the text rather than at the caret.
                e.Handled = true;
                input.AppendText(" ");
            }
        }

        private void Save_Copy_Click(object sender, RoutedEventArgs e)
        {

        }

        private void ImportButton_Click(object sender, RoutedEventArgs e)
        {

        }

        #endregion



    }

    #region ValueConverters
    // makes if strings are not equal
    public class StringToColorConverter : IMultiValueConverter
    {
        /// <summary>
        /// Expects at least five bound values, six for the Type parameter: values[0] to values[3]
        /// are names compared below, values[4] a changed flag as text, values[5] a manikin value.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string curtype = values[0] as string;
            string curstate = values[1] as string;
            string type = values[2] as string;
            string state = values[3] as string;
            string changed = values[4] as string;
            string toColorFor = parameter as string;
            string manType = "Unknown";
            if (toColorFor == "Type")
            {
                try
                {
                    // The unboxing cast throws when values[5] is not a manikin enum value, for
                    // example an unset binding; the catch then colours by name comparison alone.
                    ManikinNameEnum manikinType = (ManikinNameEnum)values[5];
                    manType = GetSimType(manikinType);
                }
                catch (Exception)
                {
                    // If we can't convert, probably not connected to simulator, adult and child are ok
                    if (curtype == type)
                    {
                        return new SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 217, 4));
                    }

                    return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF53488E"));
                }

                // With an unknown manikin every type is selectable: the item whose values[2]
                // equals values[0] is lime green, the others purple.
                if (manType == "Unknown")
                {
                    if (curtype == type)
                    {
                        return new SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 217, 4));
                    }

                    return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF53488E"));
                }
                else if (manType != type)
                {
                    return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFBDBDBD"));
                }
                else
                {

                    // The matching kind is lime green when it is also the current type, purple
                    // otherwise.
                    if (curtype == type)
                    {
                        return new SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 217, 4));
                    }

                    return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF53488E"));
                }
            }
            else if (toColorFor == "State")
            {
                // Compared crosswise by variable name: values[1] must equal values[2], values[3]
                // must equal values[0], and values[4] must read true ignoring case; a null
                // values[4] makes ToLower throw.
                if ((curstate == type && state == curtype) && (string.Equals(changed.ToLower(), "true")))
                {
                    return new SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 217, 4));
                }
                return new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FF53488E"));
            }
            // Any other or missing converter parameter yields lime green.
            return new SolidColorBrush(System.Windows.Media.Color.FromRgb(136, 217, 4));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // This won't be called because this converter is not convertable back
            throw new NotImplementedException();
        }

        // Converts simulator id into strings 
        private string GetSimType(ManikinNameEnum manikinEnum)
        {
            // Same mapping as the control's GetSimType, but without the ISL mode override, so the
            // actual manikin value always decides.
            if (manikinEnum == ManikinNameEnum.unknown_Or_Unfilled)
            {
                return "Unknown";
            }
            else if (manikinEnum == ManikinNameEnum.SimlabBaya ||
                manikinEnum == ManikinNameEnum.SimlabBayb ||
                manikinEnum == ManikinNameEnum.NicholasIII ||
                    manikinEnum == ManikinNameEnum.Nicholas_Black ||
                    manikinEnum == ManikinNameEnum.Ashi ||
                    manikinEnum == ManikinNameEnum.Nicholas_Tan ||
                    manikinEnum == ManikinNameEnum.ChrisBlack ||
                    manikinEnum == ManikinNameEnum.ChrisTan
                    )
            {
                return "Adult";
            }
            else if (manikinEnum == ManikinNameEnum.IRenePaedsDamage)
            {
                return "Pediatric";
            }
            else if (manikinEnum == ManikinNameEnum.SimulaAirBaby ||
                    manikinEnum == ManikinNameEnum.SimlabInfantb ||
                    manikinEnum == ManikinNameEnum.LittleBaby ||
                    manikinEnum == ManikinNameEnum.LittleBaby_BlueBox
                    )
            {
                return "Baby";
            }
            return "Unknown";
        }
    }

    public class ListStringToColorConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            string type = values[0] as string;
            string state = values[1] as string;
            string curtype = values[2] as string;
            string curstate = values[3] as string;
            string changed = values[4] as string;

            // Returns true only when values[3] equals values[1], values[0] equals values[2], and
            // values[4] reads true ignoring case; the pairs are compared by position, unlike the
            // crosswise State branch above.
            if ((curstate == state && type == curtype) && string.Equals(changed.ToLower(), "true"))
            {
                return true;
            }
            return false;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // This won't be called because this converter is not convertable back
            throw new NotImplementedException();
        }

        // Converts simulator id into strings 
        private string GetSimType(ManikinNameEnum manikinEnum)
        {
            if (manikinEnum == ManikinNameEnum.unknown_Or_Unfilled)
            {
                return "Unknown";
            }
            else if (manikinEnum == ManikinNameEnum.SimlabBaya ||
                manikinEnum == ManikinNameEnum.SimlabBayb ||
                manikinEnum == ManikinNameEnum.NicholasIII ||
                    manikinEnum == ManikinNameEnum.Nicholas_Black ||
                    manikinEnum == ManikinNameEnum.Ashi ||
                    manikinEnum == ManikinNameEnum.Nicholas_Tan ||
                    manikinEnum == ManikinNameEnum.ChrisBlack ||
                    manikinEnum == ManikinNameEnum.ChrisTan
                    )
            {
                return "Adult";
            }
            else if (manikinEnum == ManikinNameEnum.IRenePaedsDamage)
            {
                return "Pediatric";
            }
            else if (manikinEnum == ManikinNameEnum.SimulaAirBaby ||
                    manikinEnum == ManikinNameEnum.SimlabInfantb ||
                    manikinEnum == ManikinNameEnum.LittleBaby ||
                    manikinEnum == ManikinNameEnum.LittleBaby_BlueBox
                    )
            {
                return "Baby";
            }
            return "Uknown";
        }

    }

    public class BooleanToVisibilityConverter : IValueConverter
    {
        // converts from bool to visible
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed true gives Visible; false, null and non-bool values give Hidden, which
            // keeps the element's layout space, unlike Collapsed.
            bool val = false;

            if (value is bool)
            {
                val = (bool)value;
            }
            else if (value is bool?)
            {
                bool? nullable = (bool?)value;
                val = nullable.HasValue ? nullable.Value : false;
            }

            return val ? Visibility.Visible : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class BooleanToNotVisibilityConverter : IValueConverter
    {
        // converts from bool to not visible
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool val = false;

            if (value is bool)
            {
                val = (bool)value;
            }
            else if (value is bool?)
            {
                bool? nullable = (bool?)value;
                val = nullable.HasValue ? nullable.Value : false;
            }

            // Inverse of the converter above: true collapses the element and frees its layout
            // space, while false, null and non-bool values leave it visible.
            return val ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class ItemSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConverterParameter holds one or two invariant-culture numbers separated by a space,
            // a divisor and an optional offset; a null parameter throws here.
            string[] param = ((string)parameter).Split(' ');
            double xweight = System.Convert.ToDouble(param[0], CultureInfo.InvariantCulture); // avalible space divider
            double offset;
            if (param.Length > 1)
            {
                offset = System.Convert.ToDouble(param[1], CultureInfo.InvariantCulture); // offset to help drop size
            }
            else
            {
                offset = 0;
            }
            // The bound value must be a boxed double such as ActualWidth; e.g. 300 with parameter
            // "3 10" gives 300 / 3 - 10 = 90, and a negative result is clamped to 0.
            double result = (double)value / xweight;

            return result - offset < 0 ? 0 :  result - offset;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class RadiusConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Without a parameter, the divisor defaults to 1 and the offset to 0.
            double xweight = 1d;
            double offset = 0d;
            if (parameter != null)
            {
                string[] param = ((string)parameter).Split(' ');
                xweight = System.Convert.ToDouble(param[0], CultureInfo.InvariantCulture);
                if (param.Length > 1)
                {
                    offset = System.Convert.ToDouble(param[1], CultureInfo.InvariantCulture);
                }
            }
            // Result is values[0] / 2.1 minus half of (values[1] / divisor - offset), floored at
            // 0; e.g. 420 and 200 with no parameter give 200 - 100 = 100.
            double w = (double)values[0] / 2.1;
            double h = (double)values[1] / xweight;
            h = h - offset;
            double result = w - (h / 2);
            return result < 0 ? 0 : result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    #endregion

}
