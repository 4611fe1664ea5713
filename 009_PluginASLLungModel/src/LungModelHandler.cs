/*
 * Exposes the simulator's lung model to a WPF view as bindable properties: trachea, left and right
 * resistances and compliances, their enabled flags, slider maxima and tick spacing. Each
 * resistance and compliance is a Variable object kept in the variables dictionary. Connect wires
 * those Variables and this handler to a ParameterHandler, subscribes to the (lung_model) module
 * and builds the active lists. Mode switches (one compartment, in equals out) can come from the
 * bound setters or from simulator ValueChanged events. Both paths rebuild the affected active
 * list, raise change notices for dependent properties and write dependent parameters between
 * BeginSet and EndSet. The static ISLMODE flag is read once from the current user's registry; it
 * pins both slider maxima at 150 and removes the trachea offset.
 */
using PipeConnector.ClientDataHandler;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Diagnostics;
using Microsoft.Win32;
using Syncfusion.Windows.Shared;

namespace Plugin_ASLLungModel
{
    /// <summary>
    /// The UI binds to this object through PropertyChanged. The constructor also makes each
    /// Variable relay its own changes by raising the matching property name here.
    /// </summary>
    public class LungModelHandler : INotifyPropertyChanged
    {
        //---------------------------------------
        //---------------------------------------
        // Static variables
        public static bool ISLMODE;

        //---------------------------------------
        //---------------------------------------
        // Static methods

        static LungModelHandler()
        {
            // Starts as true, so the mode is ISL unless the registry says otherwise. The static
            // constructor runs before any instance exists, so the instance constructor already
            // sees the final value.
            ISLMODE = true;
            // Need to retrieve the device type from registry
            GetDeviceType();
        }
        private static void GetDeviceType()
        {
            // CreateSubKey opens the key for writing and creates it when absent, so the read does
            // not fail on a machine without the key. A missing Mode value yields the default ISL.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\AltaLor Medical\ALMSupport", true))
            {
                object key_value = key.GetValue("Mode", "ISL");
                // The comparison is exact and case sensitive. Any other string, or a value stored
                // as a non-string type (where the as cast gives null), selects non-ISL mode.
                if (key_value as string == "ISL")
                {
                    ISLMODE = true;
                }
                else
                {
                    ISLMODE = false;
                }
            }
        }
       


        //---------------------------------------
        //---------------------------------------
        // Events
        public event PropertyChangedEventHandler PropertyChanged;

        //---------------------------------------
        //---------------------------------------
        // Private methods
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // The null check skips raising the event while nothing is subscribed.
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }


        //---------------------------------------
        //---------------------------------------
        // Private variables
        private string _manikinType = "Adult";
        /// <summary>
        /// These defaults describe one compartment with equal inflow and outflow resistances. They
        /// hold until a setter or a simulator ValueChanged event replaces them.
        /// </summary>
        private bool _oneCompartment = true;
        private bool _inEqualsOut = true;
        private bool _linearCompliance;
        /// <summary>
        /// Index into _resistanceTypes; 1 selects parabolic.
        /// </summary>
        private byte _resistanceType = 1;

        // Connection to the simulator parameters
        public ParameterHandler Parameters = new ParameterHandler();


        //---------------------------------------
        //---------------------------------------
        // Public properties
        
        public string ManikinType
        {
            get { return _manikinType; }
            set
            {
                // Any string is accepted. The two update methods treat values other than Adult and
                // Baby as adult. Both run before this notice, so MaxResistance and MaxCompliance
                // have already raised their own notices.
                _manikinType = value;
                UpdateMaxRValues();
                UpdateMaxCValues();
                OnPropertyChanged(new PropertyChangedEventArgs("ManikinType"));
            }
        }

        public bool OneCompartment
        {
            get { return _oneCompartment; }
            set
            {
                _oneCompartment = value;
                Parameters.BeginSet();
                // The flag is written straight into the module's Variable after BeginSet. EndSet
                // comes only after the dependent values below are written too.
                Parameters.Modules["(lung_model)"].Variables["one_compartment"].Value = _oneCompartment.ToString(CultureInfo.InvariantCulture);
                // Recreate active lists
                createActiveResistances();
                createActiveCompliances();
                // Trigger property events
                OnPropertyChanged(new PropertyChangedEventArgs("OneCompartment"));
                // Every enabled flag that reads _oneCompartment is renotified so bound controls
                // re-evaluate. The trachea in/out flags do not depend on it and are left out.
                OnPropertyChanged(new PropertyChangedEventArgs("ResistanceEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftInEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftOutEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightInEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightOutEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("ComplianceEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("CLeftEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("CRightEnabled"));
                if (_oneCompartment)
                {
                    double c_l = Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value, CultureInfo.InvariantCulture);
                    double c_r = Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["c_right_s0_a1"].Value, CultureInfo.InvariantCulture);
                    // Merges the two compliances into 2*cL*cR/(cL+cR), the harmonic mean. Example:
                    // cL 20 and cR 30 give 1200/50 = 24, written to both sides. If both are 0, the
                    // result is NaN.
                    string har_ser = (2 * (c_l * c_r) / (c_l + c_r)).ToString(CultureInfo.InvariantCulture);
                    // All four branch resistances are zeroed, so only the trachea resistance
                    // remains in the single compartment. Both compliance entries get the merged
                    // value.
                    Parameters.Set("(lung_model)",
                                 new string[] { "r_left_in", "r_right_in", "r_left_out", "r_right_out", "c_left_s0_a1", "c_right_s0_a1" },
                                 new string[] { "0", "0", "0", "0", har_ser, har_ser
                    });
                    // Notices for the values just overwritten so their sliders refresh.
                    OnPropertyChanged(new PropertyChangedEventArgs("RLeftIn"));
                    OnPropertyChanged(new PropertyChangedEventArgs("RLeftOut"));
                    OnPropertyChanged(new PropertyChangedEventArgs("RRightIn"));
                    OnPropertyChanged(new PropertyChangedEventArgs("RRightOut"));
                    OnPropertyChanged(new PropertyChangedEventArgs("Compliance"));
                    OnPropertyChanged(new PropertyChangedEventArgs("CLeft"));
                    OnPropertyChanged(new PropertyChangedEventArgs("CRight"));
                }
                Parameters.EndSet();
            }
        }

        public bool InEqualsOut
        {
            get { return _inEqualsOut; }
            set
            {
                _inEqualsOut = value;
                // Update simulator
                Parameters.BeginSet();
                Parameters.Modules["(lung_model)"].Variables["in_equal_out_parameters"].Value = _inEqualsOut.ToString(CultureInfo.InvariantCulture);
                // Only the resistance list is rebuilt; the compliance list depends on
                // _oneCompartment alone.
                createActiveResistances();
                OnPropertyChanged(new PropertyChangedEventArgs("InEqualsOut"));
                OnPropertyChanged(new PropertyChangedEventArgs("RTracheaInEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RTracheaOutEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("ResistanceEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftInEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftOutEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightInEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightOutEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("ComplianceEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("CLeftEnabled"));
                OnPropertyChanged(new PropertyChangedEventArgs("CRightEnabled"));
                if (_inEqualsOut)
                {
                    // When in equals out turns on, each outflow resistance is overwritten with its
                    // inflow value, so one slider per segment governs both. Example: r_trachea_in
                    // "12" makes r_trachea_out "12". The strings are copied without parsing.
                    Parameters.Set("(lung_model)",
                    new string[] { "r_trachea_out", "r_left_out", "r_right_out" },
                    new string[] { Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].Value,
                                   Parameters.Modules["(lung_model)"].Variables["r_left_in"].Value,
                                   Parameters.Modules["(lung_model)"].Variables["r_right_in"].Value });
                    OnPropertyChanged(new PropertyChangedEventArgs("RTracheaOut"));
                    OnPropertyChanged(new PropertyChangedEventArgs("RLeftOut"));
                    OnPropertyChanged(new PropertyChangedEventArgs("RRightOut"));
                }
                Parameters.EndSet();
            }
        }

        public bool LinearCompliance
        {
            get
            {
                return _linearCompliance;
            }
            set
            {
                _linearCompliance = value;
                // Raises the ActiveCompliances notice without rebuilding the list, which depends
                // only on _oneCompartment.
                OnPropertyChanged(new PropertyChangedEventArgs("ActiveCompliances"));

                if (_linearCompliance)
                {
                    // Linear mode drops the subscriptions to the c_left and c_right v and s/a
                    // curve parameters. It keeps c_left_s0_a1 and c_right_s0_a1, which Connect
                    // subscribes and the one-compartment merge reads.
                    Parameters.Unsubscribe("(lung_model)",
                            new string[] {"c_left_v0", "c_left_v1", "c_left_v2", "c_left_v3", "c_left_s0_a0", "c_left_s1_a0",
                                  "c_left_s1_a1", "c_left_s1_a2", "c_left_s1_a3", "c_left_s2_a0", "c_left_s2_a1", "c_left_s3_a0",
                                  "c_left_s3_a1", "c_left_s3_a2", "c_left_s3_a3", "c_left_s4_a0", "c_left_s4_a1", "c_right_v0",
                                  "c_right_v1", "c_right_v2", "c_right_v3", "c_right_s0_a0", "c_right_s1_a0", "c_right_s1_a1",
                                  "c_right_s1_a2", "c_right_s1_a3", "c_right_s2_a0", "c_right_s2_a1", "c_right_s3_a0", "c_right_s3_a1",
                                  "c_right_s3_a2", "c_right_s3_a3", "c_right_s4_a0", "c_right_s4_a1" },
                    true);
                }
                else
                {
                    // Non-linear mode subscribes the full set, including the two s0_a1 entries
                    // that Connect already subscribed.
                    Parameters.Subscribe("(lung_model)",
                            new string[] {"c_left_v0", "c_left_v1", "c_left_v2", "c_left_v3", "c_left_s0_a0", "c_left_s0_a1", "c_left_s1_a0",
                                  "c_left_s1_a1", "c_left_s1_a2", "c_left_s1_a3", "c_left_s2_a0", "c_left_s2_a1", "c_left_s3_a0",
                                  "c_left_s3_a1", "c_left_s3_a2", "c_left_s3_a3", "c_left_s4_a0", "c_left_s4_a1", "c_right_v0",
                                  "c_right_v1", "c_right_v2", "c_right_v3", "c_right_s0_a0", "c_right_s0_a1",  "c_right_s1_a0", "c_right_s1_a1",
                                  "c_right_s1_a2", "c_right_s1_a3", "c_right_s2_a0", "c_right_s2_a1", "c_right_s3_a0", "c_right_s3_a1",
                                  "c_right_s3_a2", "c_right_s3_a3", "c_right_s4_a0", "c_right_s4_a1" },
                    true);
                }
            }
        }

        /// <summary>
        /// Member order matches _resistanceTypes, so an enum value cast to byte indexes the
        /// matching name: PARABOLIC (1) gives "parabolic".
        /// </summary>
        public enum ResistanceTypeEnum : byte { LINEAR = 0, PARABOLIC = 1, MIXED = 2 };
        public int ResistanceOffset
        {
            get
            {
                // ISL mode has no trachea offset. Otherwise simManResistanceOffset (3) is
                // reported, truncated to int, even when ManikinType is Baby and the Variables were
                // given the Baby offset of 20.
                if (ISLMODE) return 0;
                return (int)simManResistanceOffset;
            }
        }
        private List<string> _resistanceTypes = new List<string> { "linear", "parabolic", "mixed" };
        /// <summary>
        /// Raw index setter with no range check. A value above 2 makes the ResistanceType getter
        /// throw ArgumentOutOfRangeException.
        /// </summary>
        public byte ResitanceType
        {
            get { return _resistanceType; }
            set { _resistanceType = value; }
        }
        public string ResistanceType
        {
            get { return _resistanceTypes[_resistanceType]; }
            // Only the exact lower-case names are accepted. Storing the index keeps ResitanceType
            // and ResistanceType in step.
            set { if (_resistanceTypes.Contains(value)) _resistanceType = (byte)_resistanceTypes.IndexOf(value); else throw new ArgumentException("LungModelHandler: ERROR: Invalid resistance type"); }
        }

        /// <summary>
        /// One Variable per slider. The constructor registers each in variables under the keys the
        /// active lists use, and Connect hands each the shared Parameters.
        /// </summary>
        private Variable _resistance = new Rtrachea();
        private Variable _rtrachea_in = new Rtrachea_in();
        private Variable _rtrachea_out = new Rtrachea_out();
        private Variable _rleft = new Rleft();
        private Variable _rleft_in = new Rleft_in();
        private Variable _rleft_out = new Rleft_out();
        private Variable _rright = new Rright();
        private Variable _rright_in = new Rright_in();
        private Variable _rright_out = new Rright_out();
        private Variable _c = new C();
        private Variable _cleft = new Cleft();
        private Variable _cright = new Cright();

        // Returns all active resistance variables
        private List<Variable> _activeResistances;
        public List<Variable> ActiveResistances
        {
            get
            {
                // Null until Connect, a mode setter or a mode change event calls
                // createActiveResistances.
                return _activeResistances;
            }
        }
        private void createActiveResistances()
        {
            // A new list instance is built each time rather than cleared, so a bound view sees a
            // new object when the ActiveResistances notice fires.
            if (_activeResistances != null) _activeResistances = null;
            _activeResistances = new List<Variable>();
            // Add non-special variables
            if (_inEqualsOut)
            {
                _activeResistances.Add(variables["Rtrachea"]);
            }
            else
            {
                _activeResistances.Add(variables["Rtrachea_in"]);
                _activeResistances.Add(variables["Rtrachea_out"]);
            }

            // Add special variables
            if (!_oneCompartment)
            {

                // Order is always trachea first, then left before right. Example: one compartment
                // with in equals out yields only Rtrachea. Two compartments with separate in/out
                // yields six entries, from Rtrachea_in through Rright_out.
                if (_inEqualsOut)
                {
                    _activeResistances.Add(variables["Rleft"]);
                    _activeResistances.Add(variables["Rright"]);
                }
                else
                {
                    _activeResistances.Add(variables["Rleft_in"]);
                    _activeResistances.Add(variables["Rleft_out"]);
                    _activeResistances.Add(variables["Rright_in"]);
                    _activeResistances.Add(variables["Rright_out"]);
                }
            }
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveResistances"));
        }


        // Resistance
        public string Resistance
        {
            get { return _resistance.Value; }
            set
            {
                _resistance.Value = value;
            }
        }
        public bool ResistanceEnabled
        {
            // The single trachea slider is editable whenever in/out values are equal.
            get { return _inEqualsOut; }
        }
        // RTracheaIn
        public string RTracheaIn
        {
            get { return _rtrachea_in.Value; }
            set
            {
                _rtrachea_in.Value = value;
            }
        }
        public bool RTracheaInEnabled
        {
            // The separate inflow and outflow trachea sliders are editable only when the two are
            // allowed to differ, the inverse of ResistanceEnabled.
            get { return !_inEqualsOut; }
        }
        // RTracheaOut
        public string RTracheaOut
        {
            get { return _rtrachea_out.Value; }
            set
            {
                _rtrachea_out.Value = value;
            }
        }
        public bool RTracheaOutEnabled
        {
            get { return !_inEqualsOut; }
        }
        // Rleft
        public string RLeft
        {
            get { return _rleft.Value; }
            set
            {
                _rleft.Value = value;
            }
        }
        public bool RLeftEnabled
        {
            // Per-lung sliders apply only with two compartments. The combined left slider is used
            // when in equals out; the in/out pair is used otherwise.
            get { return !_oneCompartment && _inEqualsOut; }
        }
        // Rleft_in
        public string RLeftIn
        {
            get { return _rleft_in.Value; }
            set
            {
                _rleft_in.Value = value;
            }
        }
        public bool RLeftInEnabled
        {
            // Exactly one of RLeftEnabled and RLeftInEnabled can be true, and both are false in
            // one compartment mode.
            get { return !_oneCompartment && !_inEqualsOut; }
        }
        // Rleft_out
        public string RLeftOut
        {
            get { return _rleft_out.Value; }
            set
            {
                _rleft_out.Value = value;
            }
        }
        public bool RLeftOutEnabled
        {
            get { return !_oneCompartment && !_inEqualsOut; }
        }
        // Rright
        public string RRight
        {
            get { return _rright.Value; }
            set
            {
                _rright.Value = value;
            }
        }
        public bool RRightEnabled
        {
            get { return !_oneCompartment && _inEqualsOut; }
        }
        // Rright_in
        public string RRightIn
        {
            get { return _rright_in.Value; }
            set
            {
                _rright_in.Value = value;
            }
        }
        public bool RRightInEnabled
        {
            get { return !_oneCompartment && !_inEqualsOut; }
        }
        // Rright_out
        public string RRightOut
        {
            get { return _rright_out.Value; }
            set
            {
                _rright_out.Value = value;
            }
        }
        public bool RRightOutEnabled
        {
            get { return !_oneCompartment && !_inEqualsOut; }
        }
        // Returns all active compliance variables
        private List<Variable> _activeCompliances;
        public List<Variable> ActiveCompliances
        {
            get
            {
                // Null until Connect, the OneCompartment setter or OneCompChanged calls
                // createActiveCompliances.
                return _activeCompliances;
            }
        }
        /// <summary>
        /// Holds exactly one entry (C) in one compartment mode, otherwise Cleft then Cright.
        /// _inEqualsOut is not consulted.
        /// </summary>
        private void createActiveCompliances()
        {
            if (_activeCompliances != null) _activeCompliances = null;
            _activeCompliances = new List<Variable>();

            // Add special variables
            if (_oneCompartment)
            {
                _activeCompliances.Add(variables["C"]);
            }
            else
            {
                _activeCompliances.Add(variables["Cleft"]);
                _activeCompliances.Add(variables["Cright"]);
            }
            OnPropertyChanged(new PropertyChangedEventArgs("ActiveCompliances"));
        }

        // Compliance
        public string Compliance
        {
            get { return _c.Value; }
            set
            {
                _c.Value = value;
            }
        }

        public bool ComplianceEnabled
        {
            // The single compliance slider and the per-lung pair are mutually exclusive, switched
            // only by _oneCompartment.
            get { return _oneCompartment; }
        }
        // CLeft
        public string CLeft
        {
            get { return _cleft.Value; }
            set
            {
                _cleft.Value = value;
            }
        }

        public bool CLeftEnabled
        {
            get { return !_oneCompartment; }
        }
        // CRight
        public string CRight
        {
            get { return _cright.Value; }
            set
            {
                _cright.Value = value;
            }
        }
        public bool CRightEnabled
        {
            get { return !_oneCompartment; }
        }


        // Variables
        private IDictionary<string, Variable> variables;

        // Handle whether it's an ISL or simman/simbaby etc.
        int adultMaxC = 250;
        /// <summary>
        /// Slider maxima per manikin. The Baby resistance maximum is higher than the adult one,
        /// while its compliance maximum is far lower. The Max setters compare against these values
        /// to choose tick spacing.
        /// </summary>
        int infantMaxC = 15;
        int adultMaxR = 157;
        int infantMaxR = 250;

        /// <summary>
        /// Passed to resistance Variables as TrachResOffs by UpdateMaxRValues. The constructor sets
        /// simManResistanceOffset to 0 in ISL mode.
        /// </summary>
        double simManResistanceOffset = 3;
        double simBabyResistanceOffset = 20;

        private double _maxResistance = 157; // Default 
        public double MaxResistance
        {
            get
            {
                // In ISL mode the getter returns 150 whatever the manikin. The stored value is
                // still updated and only shows when ISLMODE is false.
                if (ISLMODE) return 150;
                return _maxResistance;
            }
            set
            {
                _maxResistance = value;
                // Tick spacing follows only the two known maxima: 250 gives 50 and 157 gives 15.
                // Any other value keeps the previous spacing. Exact double comparison works
                // because the values come from these int fields.
                if (_maxResistance == infantMaxR) ResistanceTickFrequency = 50;
                else if (_maxResistance == adultMaxR) ResistanceTickFrequency = 15;
                OnPropertyChanged(new PropertyChangedEventArgs("MaxResistance"));
            }
        }
        private double _maxCompliance = 250; // Default 
        public double MaxCompliance
        {
            get
            {
                if (ISLMODE) return 150;
                return _maxCompliance;
            }
            set
            {
                _maxCompliance = value;
                // A maximum of 15 gives a spacing of 3; 250 gives 25. Other values keep the
                // previous spacing.
                if (_maxCompliance == infantMaxC) ComplianceTickFrequency = 3;
                else if (_maxCompliance == adultMaxC) ComplianceTickFrequency = 25;
                OnPropertyChanged(new PropertyChangedEventArgs("MaxCompliance"));
            }
        }

        /// <summary>
        /// The starting value of 10 is replaced by 15 when the constructor assigns MaxResistance.
        /// </summary>
        private double _resistanceTickFrequency = 10; // Default 
        public double ResistanceTickFrequency
        {
            get { return _resistanceTickFrequency; }
            set
            {
                _resistanceTickFrequency = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ResistanceTickFrequency"));
            }
        }

        /// <summary>
        /// The starting value of 10 is replaced by 25 when the constructor assigns MaxCompliance.
        /// </summary>
        private double _complianceTickFrequency = 10; // Default 
        public double ComplianceTickFrequency
        {
            get { return _complianceTickFrequency; }
            set
            {
                _complianceTickFrequency = value;
                OnPropertyChanged(new PropertyChangedEventArgs("ComplianceTickFrequency"));
            }
        }

          //-------------------------------------------
        public LungModelHandler()
        {
            // Mapping all variable names to objects in memory
            variables = new Dictionary<string, Variable>();
            // Rtrachea variants
            variables.Add("Rtrachea", _resistance); 
            // Each Variable's own change is forwarded under the handler's property name, so
            // bindings to Resistance, RLeftIn and the rest refresh. Dictionary.Add throws on a
            // repeated key, so each key must stay unique.
            _resistance.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Resistance"));
            };
            variables.Add("Rtrachea_in", _rtrachea_in);
            _rtrachea_in.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("RTracheaIn"));
            };
            // Variant 1
            variables.Add("Rtrachea_out", _rtrachea_out);
            _rtrachea_out.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("RTracheaOut"));
            };

            // Rleft variants
            variables.Add("Rleft", _rleft);
            _rleft.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("RLeft"));
            };
            // Variant 1
            variables.Add("Rleft_in", _rleft_in);
            _rleft_in.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftIn"));
            };
            // Variant 2
            variables.Add("Rleft_out", _rleft_out);
            _rleft_out.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftOut"));
            };

            // Rright variants
            variables.Add("Rright", _rright);
            _rright.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("RRight"));
            };
            // Variant 1
            variables.Add("Rright_in", _rright_in);
            _rright_in.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("RRightIn"));
            };
            // Variant 2
            variables.Add("Rright_out", _rright_out);
            _rright_out.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("RRightOut"));
            };

            // C variants
            variables.Add("C", _c);
            _c.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("Compliance"));
            };
            variables.Add("Cleft", _cleft);
            _cleft.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("CLeft"));
            };
            variables.Add("Cright", _cright);
            _cright.PropertyChanged += delegate
            {
                OnPropertyChanged(new PropertyChangedEventArgs("CRight"));
            };
            // Maximum resistances and compliances
            MaxResistance = adultMaxR;
            // Assigning through the properties rather than the fields also sets the tick spacing:
            // 15 for resistance and 25 for compliance.
            MaxCompliance = adultMaxC;
            // Zeroed in ISL mode. ResistanceOffset and UpdateMaxRValues check ISLMODE separately
            // as well.
            if (ISLMODE) simManResistanceOffset = 0;
        }

        public void Connect(MainHandler Handler)
        {
            // Must run before the mode properties or Variables are used. It attaches Parameters to
            // the main handler and subscribes to the lung_model values this class reads. It then
            // hooks the two mode flags so simulator-side changes update this object, connects
            // every Variable and builds the active lists.
            Parameters.ConnectMainHandler(Handler);

            // Subscribe to ALERTs
            Parameters.Subscribe("(lung_model)", new String[] {
                  "r_trachea_in", "r_trachea_out", "c_left_s0_a1", "c_right_s0_a1", "r_left_in",
                  "r_right_in", "r_left_out", "r_right_out", "one_compartment", "in_equal_out_parameters", "steps_per_change", }, true);

            // Switch between static and non-static arrays on one-compartment change
            Parameters.Modules["(lung_model)"].Variables["in_equal_out_parameters"].ValueChanged += new EventHandler(RinEqualOutChanged);
            // Both handlers rebuild the active lists and renotify the bound flags, mirroring the
            // matching setters.
            Parameters.Modules["(lung_model)"].Variables["one_compartment"].ValueChanged += new EventHandler(OneCompChanged);

            // Connect to all variables
            foreach (KeyValuePair<string, Variable> var in variables)
            {
                // Every Variable receives the same ParameterHandler, so all of them share one
                // connection.
                var.Value.Connect(Parameters);
            }

            // Create active lists
            createActiveResistances();
            createActiveCompliances();
        }

        private void UpdateMaxRValues()
        {
            // Change maximum resistance values in model based on manikin
            double maxR = 0;
             double tracheaResOffs = 0;
            // ISL mode always takes the adult branch with offset 0, whatever ManikinType holds.
            // Unknown manikin names fall to the last branch: adult maximum with offset 3.
            if (ISLMODE || _manikinType == "Adult")
            {
                maxR = adultMaxR;
                if (!ISLMODE) tracheaResOffs = simManResistanceOffset;
                else tracheaResOffs = 0;
            }
            else if (_manikinType == "Baby")
            {
                maxR = infantMaxR;
                // Example outside ISL mode: Baby gives maxR 250 and offset 20. Assigning 250 to
                // MaxResistance then switches tick spacing to 50.
                tracheaResOffs = simBabyResistanceOffset;
            }
            else
            {
                // Default to adult max
                maxR = adultMaxR;
                tracheaResOffs = simManResistanceOffset;
            }
            foreach (KeyValuePair<string, Variable> var in variables)
            {
                // Keys starting with R are the nine resistance Variables: Rtrachea, Rleft, Rright
                // and their in/out variants.
                if (var.Key.Substring(0, 1) == "R")
                {
                    var.Value.MaxResistance = maxR;
                    var.Value.TrachResOffs = ISLMODE?0:tracheaResOffs;
                }
            }
            MaxResistance = maxR; // Store so we can update graph
        }

        private void UpdateMaxCValues()
        {
            // Change maximum compliance values in model based on manikin
            double maxC = 0;
            // No ISLMODE test here. A Baby manikin sets 15 on the compliance Variables in every
            // mode, while the MaxCompliance getter still returns 150 in ISL mode.
            if (_manikinType == "Adult")
            {
                maxC = adultMaxC;
            }
            else if (_manikinType == "Baby")
            {
                maxC = infantMaxC;
            }
            else
            {
                // Default to adult max
                maxC = adultMaxC;
            }
            foreach (KeyValuePair<string, Variable> var in variables)
            {
                // Keys starting with C are C, Cleft and Cright.
                if (var.Key.Substring(0, 1) == "C")
                {
                    var.Value.maxCompliance = maxC;
                }
            }
            MaxCompliance = maxC; // Store so we can update graph
        }


        private void RinEqualOutChanged(Object sender, EventArgs e)
        {
            // Runs when the simulator reports a new in_equal_out_parameters value. It mirrors the
            // InEqualsOut setter but reads the flag instead of writing it. Convert.ToBoolean
            // accepts True or False in any letter case and throws FormatException on other text.
            _inEqualsOut = Convert.ToBoolean(Parameters.Modules["(lung_model)"].Variables["in_equal_out_parameters"].Value);

            // Update simulator
            Parameters.BeginSet();
            createActiveResistances();
            OnPropertyChanged(new PropertyChangedEventArgs("InEqualsOut"));
            OnPropertyChanged(new PropertyChangedEventArgs("RTracheaInEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RTracheaOutEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("ResistanceEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RLeftEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RLeftInEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RLeftOutEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RRightEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RRightInEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RRightOutEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("ComplianceEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("CLeftEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("CRightEnabled"));
            if (_inEqualsOut)
            {
                // Same copy as the setter: each outflow resistance takes its inflow value while
                // BeginSet is open.
                Parameters.Set("(lung_model)",
                new string[] { "r_trachea_out", "r_left_out", "r_right_out" },
                new string[] { Parameters.Modules["(lung_model)"].Variables["r_trachea_in"].Value,
                                   Parameters.Modules["(lung_model)"].Variables["r_left_in"].Value,
                                   Parameters.Modules["(lung_model)"].Variables["r_right_in"].Value });
                OnPropertyChanged(new PropertyChangedEventArgs("RTracheaOut"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftOut"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightOut"));
            }
            Parameters.EndSet();
        }

        private void OneCompChanged(Object sender, EventArgs e)
        {
            // Handles a one_compartment change from the simulator like the OneCompartment setter,
            // plus the two-compartment branch below.
            _oneCompartment = Convert.ToBoolean(Parameters.Modules["(lung_model)"].Variables["one_compartment"].Value);
            Parameters.BeginSet();
            // Recreate active lists
            createActiveResistances();
            createActiveCompliances();
            OnPropertyChanged(new PropertyChangedEventArgs("OneCompartment"));
            OnPropertyChanged(new PropertyChangedEventArgs("ResistanceEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RLeftEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RLeftInEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RLeftOutEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RRightEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RRightInEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("RRightOutEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("ComplianceEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("CLeftEnabled"));
            OnPropertyChanged(new PropertyChangedEventArgs("CRightEnabled"));
            if (_oneCompartment)
            {
                // Same harmonic merge as the setter. Example: 20 and 30 give 24 on both sides.
                double c_l = Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value, CultureInfo.InvariantCulture);
                double c_r = Convert.ToDouble(Parameters.Modules["(lung_model)"].Variables["c_right_s0_a1"].Value, CultureInfo.InvariantCulture);
                string har_ser = (2 * (c_l * c_r) / (c_l + c_r)).ToString(CultureInfo.InvariantCulture);
                Parameters.Set("(lung_model)",
                             new string[] { "r_left_in", "r_right_in", "r_left_out", "r_right_out", "c_left_s0_a1", "c_right_s0_a1" },
                             new string[] { "0", "0", "0", "0", har_ser, har_ser
                });
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftIn"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftOut"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightIn"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightOut"));
                OnPropertyChanged(new PropertyChangedEventArgs("Compliance"));
                OnPropertyChanged(new PropertyChangedEventArgs("CLeft"));
                OnPropertyChanged(new PropertyChangedEventArgs("CRight"));
            }
            else
            {
                // Switching to two compartments here resets all four branch resistances to 1, so
                // both lungs start equal instead of at the zeros written by the merge. The
                // OneCompartment setter has no such branch.
                Parameters.Set("(lung_model)",
                new string[] { "r_left_in", "r_right_in", "r_left_out", "r_right_out" },
                new string[] { "1", "1", "1", "1" });
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftIn"));
                OnPropertyChanged(new PropertyChangedEventArgs("RLeftOut"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightIn"));
                OnPropertyChanged(new PropertyChangedEventArgs("RRightOut"));
            }
            Parameters.EndSet();

        }

    }
}
