/*
 * Lets the user pick a patient type and a disease state from a SQLite database and sends the
 * state's parameters through a pipe client to the connected device. The constructor builds the
 * commands, sets up the manikin object and starts a thread that opens the pipe and creates the
 * main, parameter, config and severity handlers. Connect binds the type view and calls Refresh,
 * which builds the database context that the other methods read. Selection handlers keep
 * current_type and current_state, and ApplyExecute sends them. CheckModelUnchanged watches live
 * values and turns Unchanged to "false" when they move away from the applied state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ASLFileHandler;
using DiseaseStateDB;
using ModelTransferUtility;
using ModelTransferUtility.Model;
using PipeConnector.ClientDataHandler;
using ToggleSwitch;
using LaerdalSimulatorAPI;

namespace Plugin_ASLQuickChoice
{
    public class QuickChoiceViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set by the static constructor from a registry value. LoadAsPerTheme uses it to choose
        /// the type index for any type other than Pediatric, Unknown and Adult.
        /// </summary>
        public static bool ISLMODE = true;

        /// <summary>
        /// Raised by LoadAsPerTheme after a theme file has selected a stored state, with the text
        /// "theme changed" as sender.
        /// </summary>
        internal event EventHandler<string> theme_changed;

        #region static extras

        /// <summary>
        /// Runs once before the class is first used, so ISLMODE holds the registry setting before
        /// any instance is built.
        /// </summary>
        static QuickChoiceViewModel()
        {
            GetDeviceType();
        }

        private static void GetDeviceType()
        {
            // CreateSubKey opens the key for writing and creates it when it is missing, so the
            // using block has a key to read even on first run.
            using(var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\AltaLor Medical\ALMSupport", true))
            {
                // An absent Mode value reads as "ISL". A value that is not a string becomes null
                // through the as cast and then falls through to ISLMODE = false.
                var device_type_from_reg = key.GetValue("Mode", "ISL") as string;

                // Only the exact, case-sensitive text "ISL" keeps this mode; "isl" or any other
                // text switches it off.
                if(device_type_from_reg == "ISL")
                {
                    ISLMODE = true;
                    return;
                }

                ISLMODE = false;
            }
        }


        #endregion

        #region events

        #region  property changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name only when a handler is attached; the property
        /// setters pass their own names.
        /// </summary>
        private void OnPropertyChanged(string Property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(Property));
            }
        }

        #endregion

        #endregion

        #region Fields

        private States _selectedState;
        private bool _isActiveState;
        private bool _passivePatient;
        private bool _customDiseaseStates;
        private int _selectedtypeidx;
        private int _selectedstateidx;

        /// <summary>
        /// These handlers are created on the pipe thread in DataPipeThread. They stay null until
        /// that thread has connected, and stay null for good if the pipe fails to start, which is
        /// why ApplyExecute and Slider_ValueChanged test them first.
        /// </summary>
        private PipeConnector.PipeClient datapipe;
        private MainHandler main_handler;
        private ParameterHandler parameter_handler;
        private ConfigHandler config_handler;
        private SeverityHandler severity_handler;


        /// <summary>
        /// Database context rebuilt by each Refresh. current_type and current_state are re-fetched
        /// from the new context by position whenever it is replaced.
        /// </summary>
        private DiseaseStateEntities entities;

        /// <summary>
        /// Assigned in Connect; Refresh binds the freshly loaded patient types to it.
        /// </summary>
        private CollectionViewSource patientTypeViewSource;

        private QuickChoice main_window;

        /// <summary>
        /// The type and state the user has selected, which are not necessarily applied. AppliedType
        /// and AppliedState keep the names of what was last sent.
        /// </summary>
        private PatientTypes current_type;
        private States current_state;
        /// <summary>
        /// Last severity slider value. GetExpectedDouble reads it as a percentage, and the effort
        /// toggle receives it as well.
        /// </summary>
        private double current_severity;
        private bool was_passive;
        private Configuration config;
        private string infantURC;
        private double ScreenHeight;
        private double ScreenWidth;


        #endregion

        #region properties

        private string _appliedtype = "";
        private string _appliedstate = "";
        private string _currentstatename = "";
        private string _currenttypename = "";
        private string _connectedManikinType = "Unknown";
        private string _contextMenuText = "";

        private string _LoadedThemeFile = string.Empty;


        /// <summary>
        /// Kept as the text "true" or "false". CheckModelUnchanged only compares while it reads
        /// "true", and ApplyExecute and LoadAsPerTheme set it back to "true".
        /// </summary>
        private string _unchanged = "true";

        /// <summary>
        /// Chooses whether SaveCurrentModel anchors its dialog to the state carousel or to the
        /// states list grid.
        /// </summary>
        public bool carouselVisible = true;

        public ICommand ApplyCommand
        {
            get;
            internal set;
        }

        public ICommand EffortToggleCommand
        {
            get;
            internal set;
        }
        public ICommand CustomDiseaseStatesToggleCommand
        {
            get;
            internal set;
        }
        public ICommand SaveStateCommand
        {
            get;
            internal set;
        }
        public ICommand ExportCommand
        {
            get;
            internal set;
        }
        public ICommand ImportCommand
        {
            get;
            internal set;
        }
        public States SelectedState
        {
            get
            {
                return _selectedState;
            }
            set
            {
                _selectedState = value;
                OnPropertyChanged("SelectedState");
            }
        }

        public bool isActiveState
        {
            get
            {
                return _isActiveState;
            }
            set
            {
                _isActiveState = value;
            }
        }

        /// <summary>
        /// Neither this setter nor the isActiveState setter raises PropertyChanged.
        /// UpdatePassiveSlider writes the backing field and raises the event for PassivePatient
        /// itself.
        /// </summary>
        public bool PassivePatient
        {
            get
            {
                return _passivePatient;
            }
            set
            {
                _passivePatient = value;
            }
        }

        public bool CustomDiseaseStates
        {
            get
            {
                return _customDiseaseStates;
            }
            set
            {
                _customDiseaseStates = value;
                OnPropertyChanged("CustomDiseaseStates");
            }
        }

        public int SelectedTypeIdx
        {
            get
            {
                return _selectedtypeidx;
            }
            set
            {
                _selectedtypeidx = value;
                OnPropertyChanged("SelectedTypeIdx");
            }
        }

        /// <summary>
        /// Negative values are dropped, so the -1 that a list reports when it has no selection
        /// keeps the previous index.
        /// </summary>
        public int SelectedStateIdx
        {
            get
            {
                return _selectedstateidx;
            }
            set
            {
                if(value >= 0)
                {
                    _selectedstateidx = value;
                    OnPropertyChanged("SelectedStateIdx");
                }
            }
        }

        /// <summary>
        /// AppliedType and AppliedState stay empty until ApplyExecute or LoadAsPerTheme fills them.
        /// While AppliedType is empty, SaveCurrentModel falls back to the selected type.
        /// </summary>
        public string AppliedType
        {
            get
            {
                return _appliedtype;
            }
            set
            {
                _appliedtype = value;
                OnPropertyChanged("AppliedType");
            }
        }
        public string AppliedState
        {
            get
            {
                return _appliedstate;
            }
            set
            {
                _appliedstate = value;
                OnPropertyChanged("AppliedState");
            }
        }

        public string CurrentStateName
        {
            get
            {
                return _currentstatename;
            }
            set
            {
                _currentstatename = value;
                OnPropertyChanged("CurrentStateName");
            }
        }

        public string CurrentTypeName
        {
            get
            {
                return _currenttypename;
            }
            set
            {
                _currenttypename = value;
                OnPropertyChanged("CurrentTypeName");
            }
        }

        public string ConnectedManikinType
        {
            get
            {
                return _connectedManikinType;
            }
            set
            {
                _connectedManikinType = value;
                OnPropertyChanged("ConnectedManikinType");
            }
        }

        public string ContextMenuText
        {
            get
            {
                return _contextMenuText;
            }
            set
            {
                _contextMenuText = value;
                OnPropertyChanged("ContextMenuText");
            }
        }

        public string Unchanged
        {
            get
            {
                return _unchanged;
            }
            set
            {
                _unchanged = value;
                OnPropertyChanged("Unchanged");
            }
        }

        /// <summary>
        /// Name of the theme file last seen by LoadAsPerTheme. It is stored even when that file
        /// could not be found or loaded.
        /// </summary>
        public string LoadedThemeFile
        {
            get { return _LoadedThemeFile; }
            set
            {
                _LoadedThemeFile = value;
                this.OnPropertyChanged("LoadedThemeFile");
            }
        }

        public LaerdalHandler laerdalHandler
        {
            get;
            set;
        }
        #endregion

        #region Constructor
        public QuickChoiceViewModel(QuickChoice MainWindow, bool LaerdalEnvironment = false)
        {
            // CreateCommands runs first, so the command properties are set before anything reads
            // them.
            CreateCommands();

            main_window = MainWindow;

            // The extra handler is assigned before the pipe thread starts, so DataPipeThread sees
            // it when it attaches it to the MainHandler.
            if(LaerdalEnvironment)
            {
                laerdalHandler = new LaerdalHandler();
            }

            datapipe = new PipeConnector.PipeClient();
            // Because the pipe work runs on its own thread, the constructor returns without
            // waiting. The four handlers are filled in later, at a time the caller does not
            // control.
            Thread datapipethread = new Thread(DataPipeThread);
            datapipethread.Start();

            AppliedState = "";
            AppliedType = "";

            _manikin = Tools.CreateManikin();
            _manikin.SetParameterListName("asl");
            _manikin.Initialize();
            // The exception event carries the theme-switch notice that Manikin_ExceptionReceived
            // reacts to.
            _manikin.ExceptionReceived += Manikin_ExceptionReceived;
            if (_manikin != null)
            {
                _manikin.GetParameterAppValue<string>("frameName").ValueChanged += FrameName_ValueChanged;
            }
        }

        private void Manikin_ExceptionReceived(ExceptionData data)
        {
            // LoadAsPerTheme only loads when the theme name differs from LoadedThemeFile. Clearing
            // the field first makes it reload the theme even when the file name is the same as
            // before.
            if(data.Parameters.Contains("Switch theme called"))
            {
                LoadedThemeFile = string.Empty;
                LoadAsPerTheme();
            }
        }


        private void FrameName_ValueChanged(object sender, PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reads the theme file named by the manikin's first user-defined variable, deserializes
        /// the state models stored in it, and selects and applies the matching database state at
        /// full severity. It needs the entities from an earlier Refresh. Any exception ends the
        /// method with nothing more done.
        /// </summary>
        public void LoadAsPerTheme()
        {
            try
            {
                string userselectedtheme = string.Empty;
                // Only the first user-defined variable is read; when there is none, the name stays
                // empty.
                foreach (var variable in _manikin.GetUserDefinedVariables())
                {
                    userselectedtheme = variable.StringValue;
                    break;
                }
                // A name equal to the last one is skipped, so repeated calls do not reapply the
                // state. The name is stored before the checks below, so a missing file is not
                // searched again until the name changes or LoadedThemeFile is cleared.
                if (userselectedtheme != LoadedThemeFile)
                {
                    LoadedThemeFile = userselectedtheme;
                    if (!string.IsNullOrEmpty(userselectedtheme))
                    {
                        // A name that carries any directory part, such as "dir\name", differs from
                        // its Path.GetFileName result and is rejected. Only plain file names
                        // inside the two folders below are opened.
                        if (Path.GetFileName(userselectedtheme) != userselectedtheme)
                        {
                            return;
                        }
                        string themename = userselectedtheme.Split('.')[0];
                        string UserProfile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                        // The themes folder under the user profile is searched first, then the
                        // lung models folder. When the file is in neither, the method stops.
                        string path = @"\Laerdal Simulation\Themes\" + userselectedtheme;
                        string completepathfile = UserProfile + path;
                        if (!(File.Exists(completepathfile)))
                        {
                            path = @"\Laerdal Simulation\ASL Lung Models\" + userselectedtheme;
                            completepathfile = UserProfile + path;
                            if (!(File.Exists(completepathfile)))
                            {
                                return;
                            }
                        }

                        // The formatter uses StateModelBinder as its binder. The file may hold
                        // several StateModel objects one after another, and the loop reads them
                        // until the stream position reaches its length.
                        IFormatter formatter = new BinaryFormatter { Binder = new StateModelBinder() };
                        Stream stream = new FileStream(completepathfile, FileMode.Open, System.IO.FileAccess.Read, FileShare.Read);
                        while (stream.Position != stream.Length)
                        {
                            StateModel stateModel = (StateModel)formatter.Deserialize(stream);
                            var temp_state = stateModel.ConvertToDbState();

                            // i is a position in the whole States table, in the order the query
                            // returns the rows.
                            var tempDStates = new ObservableCollection<States>(entities.States.ToList());
                            for (int i = 0; i < tempDStates.Count; i++)
                            {
                                // The loop breaks at the StateID match below. SelectedStateIdx is
                                // therefore set only by a PatTypStateID match at or before that
                                // position.
                                if (tempDStates[i].StateID == temp_state.PatTypStateID)
                                {
                                    SelectedStateIdx = i;
                                }
                                if (tempDStates[i].StateID == temp_state.StateID)
                                {
                                    // The type is looked up among the already loaded
                                    // PatientTypes.Local entries, not queried again.
                                    current_type = entities.PatientTypes.Local.FirstOrDefault(type => type.PatientTypeID == temp_state.PatientTypeID);

                                    CurrentTypeName = current_type.Name;

                                    // Maps the type name to a type index. Pediatric gives 1, and
                                    // Unknown and Adult give 0. Any other name gives 0 in ISL mode
                                    // or 2 otherwise, so a type named "Baby" gets 2 when ISLMODE
                                    // is false.
                                    switch (current_type.Name)
                                    {
                                        case ( "Pediatric" ):
                                            SelectedTypeIdx = 1;
                                            break;
                                        case "Unknown":
                                        case "Adult":
                                            SelectedTypeIdx = 0;
                                            break;
                                        default:
                                            if(ISLMODE)
                                            {
                                                SelectedTypeIdx = 0;
                                            }
                                            else
                                            {
                                                SelectedTypeIdx = 2;
                                            }
                                            break;
                                    }



                                    current_state = tempDStates[i];

                                    //----Update state selection in controlpic
                                    AppliedType = current_type.Name;
                                    AppliedState = current_state.Name;
                                    CurrentStateName = current_state.Name;

                                    // Controls belong to the window's dispatcher thread. Invoke
                                    // runs the block there and waits, so the slider and the full
                                    // severity of 100 are set before the event below is raised.
                                    main_window.Dispatcher.Invoke(() =>
                                    {
                                        if (severity_handler != null)
                                        {
                                            main_window.severitySlider.Visibility = Visibility.Visible;
                                            severity_handler.SetAffectedParameters(current_state.AffectedParameters);
                                            severity_handler.SetSeverity(100, silent: false);
                                        }
                                    });
                                    // Unchanged is set back so the comparison in
                                    // CheckModelUnchanged starts again from the newly applied
                                    // state.
                                    theme_changed("theme changed", null);
                                    Unchanged = "true";
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region methods
        private void CreateCommands()
        {
            // Each command only forwards to a method of this class. EffortToggleCommand passes its
            // command parameter to the severity handler together with the current severity and the
            // applied state name.
            ApplyCommand = new RelayCommand((o) =>
            {
                ApplyExecute();
            });

            SaveStateCommand = new RelayCommand((o) =>
            {
                SaveCurrentModel();
            });

            EffortToggleCommand = new RelayCommand((o) =>
            {
                severity_handler.ToggleEffort(current_severity, o, AppliedState);
            });


            ExportCommand = new RelayCommand((o) =>
            {
                ExportModels();
            });

            ImportCommand = new RelayCommand((o) =>
            {
                ImportModels();
            });

            CustomDiseaseStatesToggleCommand = new RelayCommand((o) =>
            {
                UpdateStates(o);
            });
        }

        /// <summary>
        /// Sends the selected state to the device. It resets the slider, resets base values the
        /// state does not set, hands the state's parameters to the severity handler and records the
        /// applied names. Nothing is sent until DataPipeThread has created config_handler.
        /// </summary>
        public void ApplyExecute()
        {
            try
            {
                // The slider starts at 0 on every apply, which for standard states matches the
                // SetSeverity(0) below.
                main_window.severitySlider.Value = 0;
                //Enable severity slider if not normal state is selected
                if(current_state.Name == "Normal")
                {
                    main_window.SeverityLabel.Visibility = Visibility.Hidden;
                    main_window.severitySlider.Visibility = Visibility.Hidden;
                }
                else
                {
                    main_window.severitySlider.Visibility = Visibility.Visible;
                    main_window.SeverityLabel.Visibility = Visibility.Visible;
                }

                if (config_handler != null)
                {
                    // The "Add" entries cannot be sent, so the method stops before anything
                    // reaches the severity handler. The slider visibility changes above have
                    // already happened by then.
                    if (current_type.Name == "Add")
                    {
                        MessageBox.Show("\"Add\" doesn't represent a valid patient type. Please select a valid patient type and click \"Apply\" again",
                                        "Warning",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);

                        return;
                    }

                    if (current_state.Name == "Add")
                    {
                        MessageBox.Show("\"Add\" doesn't represent a valid disease state. Please select a valid disease state and click \"Apply\" again",
                                        "Warning",
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);

                        return;
                    }




                    // For standard states, the first state of the type serves as the baseline.
                    // Each baseline variable the selected state does not list is set back to its
                    // normal value. Example: the baseline lists breathing_rate and c_left_s0_a1
                    // and the state lists only c_left_s0_a1, so only breathing_rate is reset.
                    if (!CustomDiseaseStates)
                    {
                        var baseparams = current_type.States[0].AffectedParameters;
                        if (baseparams != null)
                        {
                            // Applying Normal itself skips the baseline reset.
                            if (current_state.Name != "Normal")
                            {
                                ObservableCollection<AffectedParameters> baseparams_to_overwrite = new ObservableCollection<AffectedParameters>();
                                foreach (AffectedParameters param in baseparams)
                                {
                                    if (!current_state.AffectedParameters.Any(var => var.VariableID == param.VariableID))
                                    {
                                        baseparams_to_overwrite.Add(param);
                                    }
                                }

                                // PassivePatient is handed over together with the values to reset.
                                severity_handler.SetNormValues(baseparams_to_overwrite, PassivePatient);
                                //RESET PARAMETERS
                            }
                        }
                    }

                    severity_handler.SetAffectedParameters(current_state.AffectedParameters);

                    if (CustomDiseaseStates)
                    {
                        //CustomModels overwrite the normal values and should be applied with full severity (100%)
                        severity_handler.SetSeverity(100, silent: false);
                        main_window.SeverityLabel.Visibility = Visibility.Hidden;
                        main_window.severitySlider.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        // Standard states start at severity 0 and follow the slider afterwards
                        // through Slider_ValueChanged.
                        severity_handler.SetSeverity(0);
                    }

                    // The applied names are updated only after everything was sent. UpdateStates
                    // and GetAppliedStateIdx use them to find the applied state in the list, and
                    // Unchanged restarts the drift check.
                    AppliedType = current_type.Name;
                    AppliedState = current_state.Name;
                    Unchanged = "true";
                }
            }
            catch (Exception e)
            {
            }
        }

        public void StatesSearchBox_SuggestionChanged(States suggestedState)
        {
            CollectionViewSource statesSource = main_window.FindResource("patientTypeStatesViewSource") as CollectionViewSource;
        }

        /// <summary>
        /// Opens the non-modal save dialog for a new custom state, placed over the centre of the
        /// states area and kept on the primary screen. The blank state belongs to the applied type,
        /// or to the selected type when nothing has been applied yet. The entities are saved only
        /// when the dialog closes and asks for it.
        /// </summary>
        public void SaveCurrentModel()
        {
            //If state has not been applied yet, default to type which created new state.
            //Otherwise, default State for saving is applied state's type
            PatientTypes typeForSave;
            if (_appliedtype == "")
            {
                typeForSave = current_type;
            }
            else
            {
                typeForSave = entities.PatientTypes.Local.FirstOrDefault(o => o.Name == _appliedtype);
            }

            // The blank state is custom (Immutable 0), so once saved it falls under the custom
            // list filter of UpdateStates.
            States defaultState = new States()
            {
                Name = "",
                ImageSource = "Images/Picture.png",
                Immutable = 0,
                AffectedParameters = new ObservableCollection<AffectedParameters>(),
                PatientTypeID = typeForSave.PatientTypeID,
                PatientTypes = typeForSave
            };

            SaveCustom save_window = new SaveCustom(entities,
                                                    defaultState.PatientTypes,
                                                    defaultState,
                                                    parameter_handler,
                                                    severity_handler);

            save_window.Owner = System.Windows.Window.GetWindow(main_window);

            // Only the origin comes from the grid when the carousel is hidden; the centring below
            // still uses the carousel's ActualWidth and ActualHeight.
            Point p;
            if (carouselVisible)
            {
                p = main_window.stateCarousel.PointToScreen(new Point(0, 0));
            }
            else
            {
                p = main_window.statesListGrid.PointToScreen(new Point(0, 0));
            }


            // PointToScreen gives device pixels, while window positions are in device-independent
            // units, so 1/M11 and 1/M22 of the device transform scale back. Example at 150%
            // scaling: M11 is 1.5 and dx is about 0.667. With p at (900, 600), a 600 by 400
            // carousel and a 300 by 200 dialog, Left is (900 + 300 - 150) * 0.667 = 700 and Top is
            // (600 + 200 - 100) * 0.667, about 467.
            var m = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice;
            var dx = 1 / m.M11;
            var dy = 1 / m.M22;
            ScreenHeight = SystemParameters.PrimaryScreenHeight;
            ScreenWidth = SystemParameters.PrimaryScreenWidth;

            save_window.Left = ( p.X + main_window.stateCarousel.ActualWidth / 2 - save_window.Width / 2 ) * dx;
            save_window.Top = ( p.Y + main_window.stateCarousel.ActualHeight / 2 - save_window.Height / 2 ) * dy;

            // Horizontal limits keep a 10-unit margin. Past the right edge, Left moves to
            // ScreenWidth minus the dialog width minus 10; left of 0, it moves to 10.
            if ((save_window.Left + save_window.Width) > ScreenWidth)
            {
                save_window.Left = (ScreenWidth - save_window.Width - 10);
            }
            else if (save_window.Left < 0)
            {
                save_window.Left = 10;
            }

            // Vertically, a Top below the screen bottom moves to ScreenHeight - 10. A Top that is
            // less than the dialog height from 0 moves to 10 + Height, so with a 200-high dialog a
            // Top of 150 becomes 210.
            if (save_window.Top > ScreenHeight)
            {
                save_window.Top = (ScreenHeight - 10);
            }
            else if ((save_window.Top - save_window.Height) < 0)
            {
                save_window.Top = 10 + save_window.Height; ;
            }

            // Show returns at once, so saving and reloading happen in the Closing handler instead
            // of here. Topmost is set after Show to keep the dialog above the main window.
            save_window.Closing += SaveCustomView_Closing;
            save_window.Show();
            save_window.Topmost = true;
        }

        /// <summary>
        /// Reads ToSave from the dialog's view model and saves the entities only when it is true.
        /// The reload and the list rebuild run in both cases. Refresh builds a new context, so
        /// tracked changes that were not saved are not carried into it.
        /// </summary>
        private void SaveCustomView_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (((sender as SaveCustom).layoutRoot.DataContext as SaveCustomViewModel).ToSave)
            {
                entities.SaveChanges();
            }
            Refresh();
            UpdateStates(null);
        }

        /// <summary>
        /// Shows the options for a patient type or disease state of the carousels and carries out
        /// the one chosen; an edit or a duplicate is saved as SaveCustomView_Closing saves a custom state.
        /// </summary>
        public void ShowOptions(object item)
        {
            OptionsView options = new OptionsView();
            options.Owner = Window.GetWindow(main_window);
            options.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // ShowDialog blocks until the options window closes. Result then holds the chosen
            // action text; any text not listed below falls through the switch and nothing is done.
            options.ShowDialog();

            switch (options.Result)
            {
                case "apply":
                    ApplyExecute();
                    break;
                case "remove":
                    // RemoveState saves and reloads by itself. RemoveType only marks the removals,
                    // so the type branch saves and reloads here.
                    if (item is States state)
                    {
                        RemoveState(state);
                    }
                    else if (item is PatientTypes type)
                    {
                        RemoveType(type);
                        entities.SaveChanges();
                        Refresh();
                        UpdateStates(null);
                    }
                    break;
                case "duplicate":
                case "edit":
                    // A "duplicate" request for a patient type matches neither branch below, so
                    // only the reload runs.
                    bool toSave = false;
                    if (item is States edit_state)
                    {
                        // The last argument is true for "duplicate" and false for "edit".
                        StateEdit state_edit = new StateEdit(edit_state, config_handler, severity_handler, options.Result == "duplicate");
                        state_edit.Owner = Window.GetWindow(main_window);
                        state_edit.ShowDialog();
                        toSave = (state_edit.layoutRoot.DataContext as StateEditViewModel).ToSave;
                    }
                    else if (item is PatientTypes edit_type && options.Result == "edit")
                    {
                        TypeEdit type_edit = new TypeEdit(edit_type);
                        type_edit.Owner = Window.GetWindow(main_window);
                        type_edit.ShowDialog();
                        toSave = (type_edit.layoutRoot.DataContext as TypeEditViewModel).ToSave;
                    }
                    // The database is written only when the editor's view model reports ToSave;
                    // the reload and list rebuild run in both cases.
                    if (toSave)
                    {
                        entities.SaveChanges();
                    }
                    Refresh();
                    UpdateStates(null);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the states list of the selected type for the current mode and chooses which
        /// entry to select. Called with the toggle switch, it first takes the new mode from
        /// IsChecked; called with null, it keeps the mode.
        /// </summary>
        public void UpdateStates(object obj)
        {
            //In case the togglechanged event is raised from the View
            if (obj != null)
            {
                var toggle_button = obj as HorizontalToggleSwitch;
                CustomDiseaseStates = toggle_button.IsChecked;
            }

            ObservableCollection<States> tempDStates = new ObservableCollection<States>();

            // Immutable is compared with !_customDiseaseStates as a number. Custom mode keeps
            // states with Immutable 0 and standard mode keeps those with Immutable 1, so a state
            // with any other Immutable value appears in neither list.
            foreach (States state in current_type.States)
            {
                if (state.Immutable == Convert.ToInt64(!_customDiseaseStates))
                {
                    tempDStates.Add(state);
                }
            }

            CollectionViewSource statesSource = main_window.FindResource("patientTypeStatesViewSource") as CollectionViewSource;
            // Sort descriptions are cleared before the new source is set. The standard list
            // therefore keeps the type's own order, and only custom mode sorts by Name.
            statesSource.SortDescriptions.Clear();
            statesSource.Source = tempDStates;

            if (_customDiseaseStates)
            {
                statesSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                // The tab index follows the mode: 1 for custom and 0 for standard.
                main_window.StateTabControl.SelectedIndex = 1;
                //UPDATE STATESLIST POSITION FOR APPLIED STATE:
                if (AppliedType == _currenttypename && tempDStates.Any(o => o.Name.Equals(AppliedState)))
                {
                    SelectedStateIdx = GetAppliedStateIdx(tempDStates);
                    return;
                }
                // The applied state is reselected only when it belongs to the type now shown.
                // Otherwise custom mode selects the first entry.
                SelectedStateIdx = 0;
                return;
            }
            else
            {
                main_window.StateTabControl.SelectedIndex = 0;
                //UPDATE STATESLIST POSITION FOR APPLIED STATE:
                if (AppliedType == _currenttypename && tempDStates.Any(o => o.Name.Equals(AppliedState)))
                {
                    SelectedStateIdx = GetAppliedStateIdx(tempDStates);
                    return;
                }

                // Standard mode falls back to the Normal state, or to index 0 when the type has
                // none.
                SelectedStateIdx = GetNormalStateIdx(tempDStates);
            }
        }

        public void ExportModels()
        {
            // Hosts the transfer control in export mode inside a fixed 640 by 480 dialog centred
            // on the main window. Nothing is reloaded afterwards.
            Window export_window = new Window()
            {
                Owner = Window.GetWindow(main_window),
                Width = 640,
                Height = 480,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
            };

            ModelTransferUtility.ModelTransferUtility export_view = new ModelTransferUtility.ModelTransferUtility("export");

            export_window.Title = "Export Custom Lung Models";
            export_window.ResizeMode = ResizeMode.NoResize;
            export_window.Content = export_view;
            export_window.ShowDialog();
        }

        public void ImportModels()
        {
            // Uses the same host as ExportModels, in import mode. Here the lists are reloaded when
            // the window closes, so imported models show up.
            Window import_window = new Window();
            import_window.Owner = Window.GetWindow(main_window);
            import_window.Width = 640;
            import_window.Height = 480;
            import_window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ModelTransferUtility.ModelTransferUtility import_view = new ModelTransferUtility.ModelTransferUtility("import");

            import_window.Title = "Import Custom Lung Models";
            import_window.ResizeMode = ResizeMode.NoResize;
            // When the control reports Cancel right after it is built, the window is never shown.
            // Closed then never fires, so nothing is reloaded.
            if (import_view.Cancel) return;
            import_window.Content = import_view;

            import_window.Closed += ImportWindow_Closed;

            import_window.ShowDialog();
        }

        private void ImportWindow_Closed(object sender, EventArgs e)
        {
            Refresh();
            UpdateStates(null);
        }

        /// <summary>
        /// Must run before the first Refresh, because Refresh writes the loaded types into
        /// patientTypeViewSource. The slider stays hidden until a non-Normal state is applied.
        /// </summary>
        public void Connect()
        {
            patientTypeViewSource = main_window.FindResource("patientTypeViewSource") as CollectionViewSource;
            main_window.SeverityLabel.Visibility = Visibility.Hidden;
            main_window.severitySlider.Visibility = Visibility.Hidden;
            Refresh();
        }

        /// <summary>
        /// Replaces the database context with a new one so the lists show what is stored. It then
        /// moves current_type and current_state to the matching objects of the new context.
        /// </summary>
        private void Refresh()
        {
            try
            {
                // Positions are carried over instead of the objects, which belong to the context
                // about to be disposed. Example: a type at position 2 whose state sits at 3
                // becomes Local[2].States[3] after the reload. A position that is not found is
                // taken as 0.
                int typeidx = 0;
                int stateidx = 0;

                if ((current_type != null))
                {
                    //Get the indices od the elements in the entities collection
                    if ((typeidx = entities.PatientTypes.Local.IndexOf(current_type)) == -1)
                        typeidx = 0;

                    if ((stateidx = current_type.States.IndexOf(current_state)) == -1)
                        stateidx = 0;
                }

                //dispose the entities, so a full refresh on the entities is performed next time they will be initalized again.
                if (entities != null)
                {
                    entities.Dispose();
                    GlobalLogger.Log("QuickChoiceViewModel",
                                    "ENTITIES BEING DISPOSED!!!!!!");
                }

                string connectionString = @"metadata=res://*/DiseaseStateDBModel.csdl|res://*/DiseaseStateDBModel.ssdl|res://*/DiseaseStateDBModel.msl;provider=System.Data.SQLite.EF6;provider connection string='data source=C:\Program Files (x86)\AltaLor Medical\Disease States\DiseaseState.db;'";

                // Load fills PatientTypes.Local. The view binds to it, and the lookups by type
                // name in this class search it.
                entities = new DiseaseStateEntities(connectionString);
                entities.PatientTypes.Load();
                patientTypeViewSource.Source = entities.PatientTypes.Local;

                //now, after refreshing the entities, we can refresh the current type and state as well
                current_type = entities.PatientTypes.Local[typeidx];
                current_state = current_type.States[stateidx];
            }
            catch (Exception e)
            {
                MessageBox.Show("Couldn't read data from DiseaseState.db (database of the QuickChoice menue). " +
                                "Please use your AltaLor Medical TELRAVIO plugins installer to repair the system." +
                                "If the problem persists, please call the technical support",
                                "Database Error",
                                MessageBoxButton.OK,
                                MessageBoxImage.Error);

                GlobalLogger.Log("QuickChoiceViewModel",
                                ( "ERROR: Couldn't load data from DiseaseStates.db due to an unknown exception: " +
                                  e.Data + " -- " +
                                  e.StackTrace ));

                // After a failure the context is built with its parameterless constructor, so
                // later code still has an entities object, though nothing was loaded into it here.
                entities = new DiseaseStateEntities();
            }
        }

        internal void Type_SelectionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Makes a newly selected type current and rebuilds its states list the same way
            // UpdateStates does. It then selects the first entry in custom mode or Normal in
            // standard mode, without looking for the applied state. A null new value, as when the
            // selection is cleared, changes nothing.
            PatientTypes tempPType = e.NewValue as PatientTypes;
            if (tempPType != null)
            {
                current_type = tempPType;
                CurrentTypeName = current_type.Name;
                ObservableCollection<States> tempDStates = new ObservableCollection<States>();
                foreach (States state in current_type.States)
                {
                    if (state.Immutable == Convert.ToInt64(!_customDiseaseStates))
                    {
                        tempDStates.Add(state);
                    }
                }
                CollectionViewSource statesSource = main_window.FindResource("patientTypeStatesViewSource") as CollectionViewSource;
                statesSource.SortDescriptions.Clear();
                statesSource.Source = tempDStates;

                if (_customDiseaseStates)
                {
                    statesSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    SelectedStateIdx = 0;
                }
                else
                {
                    int statesIdx = GetNormalStateIdx(tempDStates);
                    SelectedStateIdx = statesIdx;
                }
            }
        }

        public void InitialTypeSelection(PatientTypes type)
        {
            GlobalLogger.Log("Quickchoice", "InitialTypeSelectionCalled");
            // Builds the list the same way as Type_SelectionChanged, for a type passed in
            // directly. In standard mode it also sets current_state to the type's Normal state,
            // which is null when the type has none.
            PatientTypes tempPType = type;
            if (tempPType != null)
            {
                current_type = tempPType;
                CurrentTypeName = current_type.Name;
                ObservableCollection<States> tempDStates = new ObservableCollection<States>();
                foreach (States state in current_type.States)
                {
                    if (state.Immutable == Convert.ToInt64(!_customDiseaseStates))
                    {
                        tempDStates.Add(state);
                    }
                }
                CollectionViewSource statesSource = main_window.FindResource("patientTypeStatesViewSource") as CollectionViewSource;
                statesSource.SortDescriptions.Clear();
                statesSource.Source = tempDStates;

                if (_customDiseaseStates)
                {
                    statesSource.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                    SelectedStateIdx = 0;
                }
                else
                {
                    int statesIdx = GetNormalStateIdx(tempDStates);
                    SelectedStateIdx = statesIdx;
                    current_state = current_type.States.FirstOrDefault(state => state.Name == "Normal");
                }

            }
        }

        public void States_SelectionChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Keeps the last non-null selection, so clearing the list selection does not clear
            // current_state.
            States tempState = e.NewValue as States;
            if (tempState != null)
            {
                current_state = tempState;
            }
        }
        public void StatesList_DoubleClickApply(ListBoxItem SelectedState)
        {
            // If the double-clicked item's DataContext is not a state, the previous selection is
            // applied instead.
            States tempState = SelectedState.DataContext as States;
            if (tempState != null)
            {
                current_state = tempState;
            }
            ApplyExecute();
        }

        internal void Slider_ValueChanged(double Value)
        {
            // Each slider move is sent at once, and a passive patient gets silent updates. Before
            // the handlers exist, only current_severity is stored.
            current_severity = Value;
            if (severity_handler != null)
            {
                severity_handler.SetSeverity(current_severity, silent: _passivePatient);
            }
        }

        private void DataPipeThread()
        {
            // Runs on the thread started by the constructor. The pipe must start before any
            // handler is built; on failure the method logs and returns, leaving every handler
            // null.
            if (!datapipe.Start("QuickChoice"))
            {
                GlobalLogger.Log("QuickChoiceViewModel", "Could not start the PipeClient for the ASL 5000 connection");
                return;
            }

            // The reader runs on a further thread so this one can go on to build the handlers.
            Thread t = new Thread(new ThreadStart(datapipe.ReadData));
            t.Start();

            // The handlers form a chain. MainHandler wraps the pipe, the parameter and config
            // handlers work through it, and the severity handler works through the parameter
            // handler.
            main_handler = new MainHandler(datapipe);

            if (laerdalHandler != null)
            {
                main_handler.AssignSpecificHandler(laerdalHandler);
                laerdalHandler.SubscribeType();
                laerdalHandler.InvokeConnection();
            }
            
            parameter_handler = new ParameterHandler(main_handler);
            config_handler = new ConfigHandler(main_handler);
            severity_handler = new SeverityHandler(parameter_handler);
            
            // The values returned for the default config become the severity handler's normal
            // values, which CheckModelUnchanged later compares against.
            var mainlist = config_handler.SetConfigFile("", true);
            severity_handler.SetNormValues(mainlist);
            // severity handler has its own handler to notify if spontanious breathing is turned on
            parameter_handler.Subscribe("(spont_breath)", new[] { "spont_insp_pressure" }, true);
            // The variable is subscribed on the line before, so the Modules and Variables lookups
            // here find it.
            parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].ValueChanged += UpdatePassiveSlider;

            //subscribe on parameters only used for comparison with current state
            parameter_handler.Subscribe("(lung_model)", new[] { "in_equal_out_parameters", "one_compartment" }, true);

            // SUBSCRIBE THE PARAMETERS THAT CAN BE CHANGED BY THE USER
            parameter_handler.Subscribe("(spont_breath)", new[] { "breathing_rate", "spont_pause_percent", "spont_exp_pressure", "insp_rise", "insp_hold", "insp_release", "exp_rise", "exp_hold", "exp_release" }, true);
            // steps_per_change is subscribed, but ConnectEvents attaches no handler to it, so it
            // never affects Unchanged.
            parameter_handler.Subscribe("(lung_model)", new[] { "r_trachea_in", "r_trachea_out", "c_left_s0_a1", "c_right_s0_a1", "r_left_in", "r_right_in", "r_left_out", "r_right_out", "steps_per_change" }, true);

            // ConnectEvents reads the variables by the names subscribed above, so it has to run
            // after these subscriptions.
            ConnectEvents();
        }


        //Fuer Vergleichslogik
        private void ConnectEvents()
        {
            //Spontanatmung

            parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].ValueChanged += CheckModelUnchanged;
            // Every subscribed variable except steps_per_change reports to CheckModelUnchanged;
            // spont_insp_pressure also feeds UpdatePassiveSlider.
            parameter_handler.Modules["(spont_breath)"].Variables["breathing_rate"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(spont_breath)"].Variables["spont_pause_percent"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(spont_breath)"].Variables["spont_exp_pressure"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(spont_breath)"].Variables["insp_rise"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(spont_breath)"].Variables["insp_hold"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(spont_breath)"].Variables["insp_release"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(spont_breath)"].Variables["exp_rise"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(spont_breath)"].Variables["exp_hold"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(spont_breath)"].Variables["exp_release"].ValueChanged += CheckModelUnchanged;

            //Lungenabbild
            parameter_handler.Modules["(lung_model)"].Variables["in_equal_out_parameters"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(lung_model)"].Variables["one_compartment"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(lung_model)"].Variables["r_trachea_in"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(lung_model)"].Variables["r_trachea_out"].ValueChanged += CheckModelUnchanged;

            //compliance
            parameter_handler.Modules["(lung_model)"].Variables["c_left_s0_a1"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(lung_model)"].Variables["c_right_s0_a1"].ValueChanged += CheckModelUnchanged;

            parameter_handler.Modules["(lung_model)"].Variables["r_left_in"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(lung_model)"].Variables["r_right_in"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(lung_model)"].Variables["r_left_out"].ValueChanged += CheckModelUnchanged;
            parameter_handler.Modules["(lung_model)"].Variables["r_right_out"].ValueChanged += CheckModelUnchanged;
        }

        //-----------fuer vergleichslogik
        private void CheckModelUnchanged(object sender, EventArgs e)
        {
            // The sender is the variable whose value changed. The check runs only while Unchanged
            // is "true", so once a difference is found it stays "false" until ApplyExecute or
            // LoadAsPerTheme sets it back.
            var param = sender as VariableData;
            AffectedParameters expectedVar = null;

            if (Unchanged.ToLower().Equals("true"))
            {
                if (current_state != null)
                {
                    //find state in crated/available states
                    foreach (AffectedParameters state in current_state.AffectedParameters)
                    {
                        // Every entry of the state is scanned and the last one naming this
                        // variable wins. With no selected state or no matching entry, the normal
                        // value becomes the target.
                        if (state.Variables != null && param.Variable.Equals(state.Variables.Name))
                        {
                            expectedVar = state;
                        }
                    }
                }

                //ASL_5000 variable, return normal value (not affected state)
                if (expectedVar == null)
                {
                    string normalValueString = severity_handler.GetNormValue(param.Module, param.Variable);
                    string temp_val = param.Value;

                    try
                    {
                        // Flag values arrive as text. "true" and "false", in any letter case,
                        // become 1.0 and 0.0 so they can be compared as numbers like the other
                        // values.
                        if (normalValueString.ToLower().Equals("true"))
                        {
                            normalValueString = "1.0";
                        }
                        else if (normalValueString.ToLower().Equals("false"))
                        {
                            normalValueString = "0.0";
                        }

                        if (temp_val.ToLower().Equals("true"))
                        {
                            temp_val = "1.0";
                        }
                        else if (temp_val.ToLower().Equals("false"))
                        {
                            temp_val = "0.0";
                        }



                        // While one_compartment reads "true", the four per-side resistances are
                        // left out of the comparison.
                        if (param.Variable.Equals("r_right_in") || param.Variable.Equals("r_right_out") ||
                            param.Variable.Equals("r_left_in") || param.Variable.Equals("r_left_out"))
                        {
                            if (parameter_handler.Modules["(lung_model)"].Variables["one_compartment"].Value == "true")
                            {
                                return;
                            }
                        }

                        // Both sides are parsed with the invariant culture, so a decimal point is
                        // expected whatever the system culture. Text that cannot be parsed ends
                        // the check without changing Unchanged.
                        double normalValue = Convert.ToDouble(normalValueString, System.Globalization.CultureInfo.InvariantCulture);
                        double tempval = Convert.ToDouble(temp_val, System.Globalization.CultureInfo.InvariantCulture);

                        // Values outside the lung model module are rounded before comparing, so
                        // only whole-number changes count there. A normal breathing_rate of 14
                        // against 14.4 stays unchanged, while 14.6 rounds to 15 and sets "false".
                        // Lung model values are compared unrounded, within 0.001.
                        if (!param.Module.Equals("(lung_model)"))
                        {
                            normalValue = Math.Round(normalValue);
                            tempval = Math.Round(tempval);
                        }


                        if (Math.Abs(normalValue - tempval) > 0.001)
                        {
                            Unchanged = "false";
                        }
                    }
                    catch (Exception )
                    {
                        
                    }
                }
                else
                {
                    //return severe state
                    string normalValueString = severity_handler.GetNormValue(param.Module, param.Variable);
                    string temp_val = param.Value;


                    try
                    {
                        if (normalValueString.ToLower().Equals("true"))
                        {
                            normalValueString = "1.0";
                        }
                        else if (normalValueString.ToLower().Equals("false"))
                        {
                            normalValueString = "0.0";
                        }

                        if (temp_val.ToLower().Equals("true"))
                        {
                            temp_val = "1.0";
                        }
                        else if (temp_val.ToLower().Equals("false"))
                        {
                            temp_val = "0.0";
                        }

                        if (param.Variable.Equals("r_right_in") || param.Variable.Equals("r_right_out") ||
                            param.Variable.Equals("r_left_in") || param.Variable.Equals("r_left_out"))
                        {
                            if (parameter_handler.Modules["(lung_model)"].Variables["one_compartment"].Value == "true")
                            {
                                return;
                            }
                        }

                        double normalValue = Convert.ToDouble(normalValueString, System.Globalization.CultureInfo.InvariantCulture);
                        double tempval = Convert.ToDouble(temp_val, System.Globalization.CultureInfo.InvariantCulture);

                        // In this branch the target is the state's expected value at the current
                        // severity, built from the normal value by GetExpectedDouble. The same
                        // rounding and tolerance apply.
                        double expectedVal = GetExpectedDouble(expectedVar, normalValue);

                        if (!param.Module.Equals("(lung_model)"))
                        {
                            expectedVal = Math.Round(expectedVal);
                            tempval = Math.Round(tempval);
                        }


                        if (Math.Abs(expectedVal - tempval) > 0.0010)
                        {
                            Unchanged = "false";
                        }
                    }
                    catch (Exception )
                    {
                       
                    }
                }
            }
        }

        private double GetExpectedDouble(AffectedParameters expectedVar, double normal_value)
        {
            // Gives the value a state parameter should have at current_severity, read as a
            // percentage from 0 to 100. It returns 0 when there is no parameter or no variable.
            double ret = 0;
            if (expectedVar != null && expectedVar.Variables != null)
            {
                // The two lung model flags take SevereValue directly as 0 or 1; any other
                // SevereValue leaves the result at 0.
                if (expectedVar.Variables.Name.Equals("in_equal_out_parameters")
                    || expectedVar.Variables.Name.Equals("one_compartment"))
                {
                    if (expectedVar.SevereValue == 0 || expectedVar.SevereValue == 0.0)
                    {
                        ret = Convert.ToDouble(false);
                    }
                    else if (expectedVar.SevereValue == 1 || expectedVar.SevereValue == 1.0)
                    {
                        ret = Convert.ToDouble(true);
                    }
                }
                else
                {
                    // Custom states (Immutable 0) are applied at full severity, so their target is
                    // SevereValue whatever the slider shows.
                    if (current_state.Immutable == 0)
                    {
                        ret = expectedVar.SevereValue;
                    }
                    else
                    {
                        //outsourced here in order to keep it translatable for slider output
                        if (expectedVar.ModerateValue == null && expectedVar.MildValue == null)
                        {
                            // With only SevereValue set, the range starts one third of the way
                            // from normal to severe. Normal 20 and severe 50 give a start of
                            // 29.999; severity 0 gives 29.999, 50 gives about 40.0 and 100 gives
                            // 50.
                            double temp = ( expectedVar.SevereValue - normal_value ) * 0.3333 + normal_value;
                            ret = ( expectedVar.SevereValue - temp ) * ( current_severity / 100 ) + temp;
                        }
                        else if (expectedVar.MildValue == null)
                        {
                            // With ModerateValue but no MildValue, the start lies halfway from
                            // normal to moderate. Severity 0 to 50 moves to moderate and 50 to 100
                            // on to severe. Normal 20, moderate 40 and severe 60 give a start of
                            // 30; severity 25 gives 35, 50 gives 40 and 75 gives 50.
                            double moderateValue = ( (double)expectedVar.ModerateValue - normal_value ) * 0.5 + normal_value;
                            if (current_severity <= 50)
                            {
                                ret = ( (double)expectedVar.ModerateValue - moderateValue ) * ( current_severity / 50 ) + moderateValue;
                            }
                            else
                            {
                                ret = ( expectedVar.SevereValue - (double)expectedVar.ModerateValue ) * ( ( current_severity - 50 ) / 50 ) + (double)expectedVar.ModerateValue;
                            }
                        }
                        else if (expectedVar.ModerateValue == null)
                        {
                            // With MildValue but no ModerateValue, the value moves linearly from
                            // mild at 0 to severe at 100; mild 10 and severe 30 give 20 at
                            // severity 50.
                            ret = ( expectedVar.SevereValue -
                                            (double)expectedVar.MildValue ) * (current_severity / 100) +
                                          (double)expectedVar.MildValue;
                        }
                        else
                        {
                            // With all three set, 0 to 50 goes from mild to moderate and 50 to 100
                            // from moderate to severe. Mild 10, moderate 20 and severe 40 give 15
                            // at severity 25 and 30 at 75.
                            if (current_severity <= 50)
                            {
                                ret = ( (double)expectedVar.ModerateValue -
                                                (double)expectedVar.MildValue ) * (current_severity / 50) +
                                              (double)expectedVar.MildValue;
                            }
                            else
                            {
                                ret = ( (double)expectedVar.SevereValue -
                                                (double)expectedVar.ModerateValue ) *
                                              ( ( current_severity - 50 ) / 50 ) +
                                              (double)expectedVar.ModerateValue;
                            }
                        }
                    }
                }
            }

            return ret;
        }

        private void UpdatePassiveSlider(object sender, EventArgs e)
        {
            // A spont_insp_pressure of exactly 0 marks the patient as passive, and any other value
            // marks an active one. The backing field is set directly, so PropertyChanged is raised
            // here by hand.
            if (Convert.ToDouble(parameter_handler.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value, System.Globalization.CultureInfo.InvariantCulture) == 0.0)
            {
                _passivePatient = true;
            }
            else
            {
                _passivePatient = false;
            }
            OnPropertyChanged("PassivePatient");
        }

        #region Remove
        private void RemoveType(PatientTypes type)
        {
            // A custom type is removed after one confirmation, together with all its states,
            // without asking again for each state; the caller saves. Standard types get the
            // information message and stay.
            if (type.Immutable == 0 && RemoveDialog(""))
            {
                RemoveStates(type, true);
                entities.PatientTypes.Remove(type);
            }
            else
            {
                MessageBox.Show("This is a standard state, which cannot be removed",
                                "Information",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
            }
        }

        private void RemoveType(PatientTypes type, bool Force)
        {
            // With Force the confirmation is skipped; a type with Immutable other than 0 is left
            // in place whatever Force says.
            if (type.Immutable == 0)
            {
                if (Force)
                {
                    RemoveStates(type, true);
                    entities.PatientTypes.Remove(type);
                }
                else if (RemoveDialog(""))
                {
                    RemoveStates(type, true);
                    entities.PatientTypes.Remove(type);
                }
            }
            else
            {
                MessageBox.Show("This is a standard state, which cannot be removed",
                                "Information",
                                MessageBoxButton.OK,
                                MessageBoxImage.Asterisk);
            }

        }

        private void RemoveStates(PatientTypes Type)
        {
            if (RemoveDialog(""))
            {
                // Each pass removes the first state until the list is empty, so the loop depends
                // on each removal also taking the state out of Type.States.
                while (Type.States.Count > 0)
                {
                    RemoveState(Type.States[0], true);
                }
            }
        }

        private void RemoveStates(PatientTypes Type, bool Force)
        {
            // Force skips the confirmation; otherwise one dialog covers all the states of the
            // type.
            if (Force)
            {
                while (Type.States.Count > 0)
                {
                    RemoveState(Type.States[0], true);
                }
            }
            else if (RemoveDialog(""))
            {
                while (Type.States.Count > 0)
                {
                    RemoveState(Type.States[0], true);
                }
            }
        }

        public void RemoveState(States State)
        {
            // Used by ShowOptions. It asks once, removes the state's parameters and then the
            // state, saves, and reloads and rebuilds the list.
            if (State.Immutable == 0)
            {
                if (RemoveDialog(State.Name))
                {
                    RemoveParameters(State, true);
                    entities.States.Remove(State);
                    entities.SaveChanges();
                    Refresh();
                    UpdateStates(null);
                }
            }
            else
            {
                MessageBox.Show("This is a standard state, which cannot be removed", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
            }
        }

        private void RemoveState(States State, bool Force)
        {
            // Without Force this asks and checks Immutable; with Force the state is removed
            // whatever its Immutable value. It does not save, so callers must.
            if (!Force)
            {
                if (State.Immutable == 0)
                {
                    if (RemoveDialog(State.Name))
                    {
                        RemoveParameters(State, true);
                        entities.States.Remove(State);
                    }
                }
                else
                {
                    MessageBox.Show("This is a standard state, which cannot be removed", "Information", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
            }
            else
            {
                RemoveParameters(State, true);
                entities.States.Remove(State);
            }
        }

        private void RemoveParameters(States State)
        {
            if (State.Immutable == 0)
            {
                if (RemoveDialog(State.Name))
                {
                    while (State.AffectedParameters.Count > 0)
                    {
                        entities.AffectedParameters.Remove(State.AffectedParameters[0]);
                    }
                }
            }
        }

        private void RemoveParameters(States State, bool Force)
        {
            // Only custom states lose their parameters here; for a state with Immutable other than
            // 0 nothing is removed, even with Force.
            if (State.Immutable == 0)
            {
                if (Force)
                {
                    while (State.AffectedParameters.Count > 0)
                    {
                        entities.AffectedParameters.Remove(State.AffectedParameters[0]);
                    }
                }
                else
                {
                    if (RemoveDialog(State.Name))
                    {
                        while (State.AffectedParameters.Count > 0)
                        {
                            entities.AffectedParameters.Remove(State.AffectedParameters[0]);
                        }
                    }
                }
            }
        }

        private bool RemoveDialog(string StateName)
        {
            // Only an explicit Yes returns true; every other result returns false.
            MessageBoxResult result = CustomMessageBox.CustomDialog.Show("Do you really want to delete " + StateName + "?", CustomMessageBox.MessageBoxType.YesNo);
            {
                if (result == MessageBoxResult.Yes)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        private int GetNormalStateIdx(ObservableCollection<States> states)
        {
            // Index of the first state named Normal, or 0 when there is none or the list is empty.
            int ret = 0;
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].Name == "Normal")
                {
                    return i;
                }
            }
            return ret;
        }

        private int GetAppliedStateIdx(ObservableCollection<States> states)
        {
            // Index of the first state whose name equals AppliedState, or 0 when none matches.
            int ret = 0;
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].Name == AppliedState)
                {
                    return i;
                }
            }
            return ret;
        }

        public void EndViewModel(object sender, EventArgs e)
        {
            // The signature matches EventHandler, so it can be attached to a window event; it
            // closes the pipe opened by DataPipeThread.
            datapipe.Close();
        }


        /// <summary>
        /// Static, so every instance shares it and each constructor replaces it.
        /// </summary>
        private static IManikin _manikin;
        public string GetSimType(ManikinNameEnum manikinEnum)
        {
            // Each group of ManikinNameEnum values maps to one type name used by the patient
            // types: Adult, Pediatric, Baby or Unknown. Values not listed get the default text.
            switch (manikinEnum)
            {   
                case ManikinNameEnum.SimBaby:
                    return "Unknown";
                case ManikinNameEnum.SimMan:
                case ManikinNameEnum.SimMan3G:
                case ManikinNameEnum.SimMan3GTrauma:
                case ManikinNameEnum.SimJunior:
                case ManikinNameEnum.SimMom:
                    {
                        return "Adult";
                    }
                case ManikinNameEnum.SimChild:
                    {
                        return "Pediatric";
                    }
                case ManikinNameEnum.SimNewB:
                case ManikinNameEnum.SimInfant:
                case ManikinNameEnum.SimNewBorn:
                case ManikinNameEnum.SimToddler:
                    {
                        return "Baby";
                    }
                default:
                    return "Uknown";
            }
        }
    }
}

#endregion
