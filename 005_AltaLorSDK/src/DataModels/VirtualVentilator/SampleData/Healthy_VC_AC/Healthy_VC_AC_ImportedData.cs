/*
 * Holds a sample simulation scenario as an embedded JSON string and turns it into a typed object
 * graph when the class is constructed. The constructor deserializes the string with
 * System.Text.Json into Rootobject, whose nested classes mirror the JSON tree property for
 * property, and stores the result in a public field. Two getters then reach into the AnyAction
 * array by fixed position to return the respiratory mechanics settings and the volume-control
 * ventilator block, so they depend on the order of actions in the string. Values the JSON leaves
 * out stay null or zero in the model, and JSON properties with no matching C# property are
 * dropped.
 */
namespace AltaLor.SDK.DataModels.VirtualVentilator.SampleData.Healthy_VC_AC
{
    /// <summary>
    /// Each instance parses its own object graph from the same string, so changes a caller makes to
    /// returned objects affect only that instance.
    /// </summary>
    public class Healthy_VC_AC_ImportedData
    {
        /// <summary>
        /// Set by the constructor and read by both getters, so reassigning it or editing its
        /// AnyAction array changes what the getters return.
        /// </summary>
        public Rootobject healthy_vc_ac;

        /// <summary>
        /// The raw string literal removes the closing delimiter's indentation from every line, so
        /// any edited non-blank content line must be indented at least that far or the file will
        /// not compile. Keep property names in their exact casing, because the default serializer
        /// options match names case-sensitively. The AnyAction order (mechanics configuration,
        /// intubation, volume control, leak, time advance) is what the getters' fixed indexes rely
        /// on.
        /// </summary>
        private readonly string healthy_vc_ac_string = """
            {
             "PatientConfiguration": {
              "DataRoot": "./",
              "Patient": {}
             },
             "DataRequestManager": {
              "DataRequest": [
               {
                "DecimalFormat": {
                 "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "AirwayPressure",
                "Unit": "cmH2O"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "DynamicPulmonaryCompliance",
                "Unit": "L/cmH2O"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "EndTidalCarbonDioxideFraction"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "EndTidalCarbonDioxidePressure",
                "Unit": "mmHg"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "EndTidalOxygenFraction"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "EndTidalOxygenPressure",
                "Unit": "mmHg"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "ExpiratoryFlow",
                "Unit": "L/s"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "ExpiratoryTidalVolume",
                "Unit": "mL"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "InspiratoryExpiratoryRatio"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "InspiratoryFlow",
                "Unit": "L/min"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "InspiratoryTidalVolume",
                "Unit": "mL"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "IntrinsicPositiveEndExpiredPressure",
                "Unit": "cmH2O"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "LeakFraction"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "MeanAirwayPressure",
                "Unit": "cmH2O"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "PeakInspiratoryPressure",
                "Unit": "cmH2O"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "PlateauPressure",
                "Unit": "cmH2O"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "PositiveEndExpiratoryPressure",
                "Unit": "cmH2O"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "PulmonaryResistance",
                "Unit": "cmH2O s/L"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "RespirationRate",
                "Unit": "1/min"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "StaticPulmonaryCompliance",
                "Unit": "L/cmH2O"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "TidalVolume",
                "Unit": "mL"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "TotalLungVolume",
                "Unit": "mL"
               },
               {
                "DecimalFormat": {
                    "Precision": 6
                },
                "Category": "MechanicalVentilator",
                "PropertyName": "TotalPulmonaryVentilation",
                "Unit": "L/s"
               }
              ]
             },
             "AnyAction": [
              {
               "PatientAction": {
                "RespiratoryMechanicsConfiguration": {
                 "PatientAction": {
                  "Action": {}
                 },
                 "Settings": {
                    "Active": "On",
                  "LeftComplianceCurve": {
                    "Segment": [
                     {
                        "ConstantSegment": {
                            "BeginVolume": {
                                "ScalarVolume": {
                                    "Value": "-Infinity",
                                    "Unit": "mL"
                                }
                            },
                            "EndVolume": {
                                "ScalarVolume": {
                                    "Value": "Infinity",
                                    "Unit": "mL"
                                }
                            },
                            "Compliance": {
                                "ScalarVolumePerPressure": {
                                    "Value": 25,
                                    "Unit": "mL/cmH2O"
                                }
                            }
                        }
                    }
                   ]
                  },
                  "RightComplianceCurve": {
                    "Segment": [
                     {
                        "ConstantSegment": {
                            "BeginVolume": {
                                "ScalarVolume": {
                                    "Value": "-Infinity",
                                    "Unit": "mL"
                                }
                            },
                            "EndVolume": {
                                "ScalarVolume": {
                                    "Value": "Infinity",
                                    "Unit": "mL"
                                }
                            },
                            "Compliance": {
                                "ScalarVolumePerPressure": {
                                    "Value": 25,
                                    "Unit": "mL/cmH2O"
                                }
                            }
                        }
                    }
                   ]
                  },
                  "LeftExpiratoryResistance": {
                    "ScalarPressureTimePerVolume": {
                        "Value": 6.5,
                        "Unit": "cmH2O s/L"
                    }
                },
                  "LeftInspiratoryResistance": {
                    "ScalarPressureTimePerVolume": {
                        "Value": 6.5,
                        "Unit": "cmH2O s/L"
                    }
                },
                  "RightExpiratoryResistance": {
                    "ScalarPressureTimePerVolume": {
                        "Value": 6.5,
                        "Unit": "cmH2O s/L"
                    }
                },
                  "RightInspiratoryResistance": {
                    "ScalarPressureTimePerVolume": {
                        "Value": 6.5,
                        "Unit": "cmH2O s/L"
                    }
                },
                  "UpperExpiratoryResistance": {
                    "ScalarPressureTimePerVolume": {
                        "Value": 9.75,
                        "Unit": "cmH2O s/L"
                    }
                },
                  "UpperInspiratoryResistance": {
                    "ScalarPressureTimePerVolume": {
                        "Value": 9.75,
                        "Unit": "cmH2O s/L"
                    }
                },
                  "InspiratoryPeakPressure": {
                    "ScalarPressure": {
                        "Value": -13,
                        "Unit": "cmH2O"
                    }
                },
                  "ExpiratoryPeakPressure": {
                    "ScalarPressure": {
                        "Unit": "cmH2O"
                    }
                },
                  "InspiratoryRiseTime": {
                    "ScalarTime": {
                        "Value": 0.9,
                        "Unit": "s"
                    }
                },
                  "InspiratoryHoldTime": {
                    "ScalarTime": {
                        "Unit": "s"
                    }
                },
                  "InspiratoryReleaseTime": {
                    "ScalarTime": {
                        "Value": 0.4,
                        "Unit": "s"
                    }
                },
                  "InspiratoryToExpiratoryPauseTime": {
                    "ScalarTime": {
                        "Value": 2.7,
                        "Unit": "s"
                    }
                },
                  "ExpiratoryRiseTime": {
                    "ScalarTime": {
                        "Unit": "s"
                    }
                },
                  "ExpiratoryHoldTime": {
                    "ScalarTime": {
                        "Unit": "s"
                    }
                },
                  "ExpiratoryReleaseTime": {
                    "ScalarTime": {
                        "Unit": "s"
                    }
                }
            }
                }
               }
             },
              {
                "PatientAction": {
                    "Intubation": {
                        "PatientAction": {
                            "Action": { }
                        },
                        "Type": "Tracheal"
                    }
                }
            },
              {
                "EquipmentAction": {
                    "MechanicalVentilatorVolumeControl": {
                        "MechanicalVentilatorMode": {
                            "MechanicalVentilatorAction": {
                                "EquipmentAction": {
                                    "Action": { }
                                }
                            },
                            "Connection": "On"
                        },
                 "Flow": {
                            "ScalarVolumePerTime": {
                                "Value": 60,
                                "Unit": "L/min"
                            }
                        },
                 "FractionInspiredOxygen": {
                            "Scalar0To1": {
                                "Value": 0.21
                            }
                        },
                 "InspiratoryPeriod": {
                            "ScalarTime": {
                                "Value": 1,
                                "Unit": "s"
                            }
                        },
                 "PositiveEndExpiredPressure": {
                            "ScalarPressure": {
                                "Value": 5,
                                "Unit": "cmH2O"
                            }
                        },
                 "RespirationRate": {
                            "ScalarFrequency": {
                                "Value": 12,
                                "Unit": "1/min"
                            }
                        },
                 "TidalVolume": {
                            "ScalarVolume": {
                                "Value": 900,
                                "Unit": "mL"
                            }
                        }
                    }
                }
            },
              {
                "EquipmentAction": {
                    "MechanicalVentilatorLeak": {
                        "MechanicalVentilatorAction": {
                            "EquipmentAction": {
                                "Action": { }
                            }
                        },
                        "Severity": {
                            "Scalar0To1": {
                                "Value": 0.49
                            }
                        }
                    }
                }
            },
              {
                "AdvanceTime": {
                    "Action": { },
                    "Time": {
                        "ScalarTime": {
                            "Value": 35,
                            "Unit": "s"
                        }
                    }
                }
            }
             ]
            }

            """;

        /// <summary>
        /// Parsing happens here, so a malformed edit to the string, or a value that does not fit
        /// its model type (for example a fractional compliance where the model uses int), throws
        /// JsonException when the object is created rather than when a getter is called.
        /// </summary>
        public Healthy_VC_AC_ImportedData()
        {
            var jstr = healthy_vc_ac_string;
            // Under the default options, quoted numbers are not converted to numeric types. The
            // volume values "-Infinity" and "Infinity" are therefore modeled as strings, and a
            // numeric property type there would make this call throw.
            healthy_vc_ac = System.Text.Json.JsonSerializer.Deserialize<Rootobject>(healthy_vc_ac_string);
        }

        /// <summary>
        /// Returns the volume-control block of the third action. In the string that block sets flow
        /// 60 L/min, FiO2 0.21, a 1 s inspiratory period, PEEP 5 cmH2O, rate 12 per minute and
        /// tidal volume 900 mL.
        /// </summary>
        public Mechanicalventilatorvolumecontrol Get_normal_vc_ac_settings()
        {
            // The index 2 is fixed. If actions are inserted or reordered, this element may no
            // longer be the volume-control action. An array with fewer than three elements makes
            // ElementAt throw ArgumentOutOfRangeException.
            var item2 = healthy_vc_ac.AnyAction.ElementAt(2);
            var mrc = item2.EquipmentAction.MechanicalVentilatorVolumeControl;
            return mrc;
        }

        /// <summary>
        /// Returns the Settings of the first action. In the string, both compliance curves are 25
        /// mL/cmH2O, the left and right resistances are 6.5 and the upper ones 9.75 cmH2O s/L, the
        /// inspiratory peak pressure is -13 cmH2O, and the rise, release and pause times are 0.9,
        /// 0.4 and 2.7 s. The returned object is the one held in healthy_vc_ac, so a caller's
        /// changes show up in later calls on this instance.
        /// </summary>
        public Settings GetPatientSettings()
        {
            // Index 0 must be the mechanics configuration. The intubation action at index 1 also
            // fills PatientAction but leaves RespiratoryMechanicsConfiguration null, so pointing
            // this index at it would throw NullReferenceException when Settings is read.
            var item0 = healthy_vc_ac.AnyAction.ElementAt(0);
            var respiratoryMechanicsConfiguration = item0.PatientAction.RespiratoryMechanicsConfiguration;
            var settings = respiratoryMechanicsConfiguration.Settings;
            return settings;
        }

    }


    /// <summary>
    /// Root of the deserialized scenario. Its three properties match the top-level JSON keys
    /// exactly.
    /// </summary>
    public class Rootobject
    {
        public Patientconfiguration PatientConfiguration { get; set; }
        public Datarequestmanager DataRequestManager { get; set; }
        /// <summary>
        /// Ordered scenario steps. The getters index into this array by position, so element order
        /// matters.
        /// </summary>
        public Anyaction[] AnyAction { get; set; }
    }

    public class Patientconfiguration
    {
        /// <summary>
        /// Holds the path text as given in the JSON ("./"). Nothing here resolves or checks it.
        /// </summary>
        public string DataRoot { get; set; }
        public Patient Patient { get; set; }
    }

    /// <summary>
    /// Empty because the JSON object is {}. Deserializing still creates a non-null instance, and
    /// any keys added to that JSON object are ignored until matching properties are declared here.
    /// </summary>
    public class Patient
    {
    }

    public class Datarequestmanager
    {
        /// <summary>
        /// The sample lists 23 requests, all in the MechanicalVentilator category and all with
        /// precision 6.
        /// </summary>
        public Datarequest[] DataRequest { get; set; }
    }

    public class Datarequest
    {
        public Decimalformat DecimalFormat { get; set; }
        public string Category { get; set; }
        public string PropertyName { get; set; }
        /// <summary>
        /// Null for the entries that omit a unit in the JSON: the two end-tidal fractions, the
        /// inspiratory-expiratory ratio and the leak fraction.
        /// </summary>
        public string Unit { get; set; }
    }

    public class Decimalformat
    {
        /// <summary>
        /// Whole number only. A fractional precision in the JSON would make deserialization throw.
        /// </summary>
        public int Precision { get; set; }
    }

    /// <summary>
    /// Works as a one-of wrapper. In the sample, each element sets exactly one of these three
    /// properties and the other two stay null, so code reading an element has to test which one is
    /// present.
    /// </summary>
    public class Anyaction
    {
        public Patientaction PatientAction { get; set; }
        public Equipmentaction EquipmentAction { get; set; }
        public Advancetime AdvanceTime { get; set; }
    }

    /// <summary>
    /// Only one of these is filled per element: the first action fills
    /// RespiratoryMechanicsConfiguration and the second fills Intubation.
    /// </summary>
    public class Patientaction
    {
        public Respiratorymechanicsconfiguration RespiratoryMechanicsConfiguration { get; set; }
        public Intubation Intubation { get; set; }
    }

    public class Respiratorymechanicsconfiguration
    {
        /// <summary>
        /// Maps the nested PatientAction wrapper inside the configuration, which holds only an
        /// empty Action. It uses the separate type Patientaction1, not the outer Patientaction.
        /// </summary>
        public Patientaction1 PatientAction { get; set; }
        public Settings Settings { get; set; }
    }

    public class Patientaction1
    {
        public Action Action { get; set; }
    }

    /// <summary>
    /// Empty because every Action in the JSON is {}. It still deserializes to a non-null instance.
    /// </summary>
    public class Action
    {
    }

    /// <summary>
    /// Mirrors the mechanics Settings object, where each property wraps a single scalar object.
    /// Several of these scalars (expiratory peak pressure and inspiratory hold time among them)
    /// carry only a Unit in the JSON, so they hold no value.
    /// </summary>
    public class Settings
    {
        /// <summary>
        /// Kept as the raw text "On" rather than a bool, so any check against it must compare the
        /// exact string.
        /// </summary>
        public string Active { get; set; }
        public Leftcompliancecurve LeftComplianceCurve { get; set; }
        public Rightcompliancecurve RightComplianceCurve { get; set; }
        public Leftexpiratoryresistance LeftExpiratoryResistance { get; set; }
        public Leftinspiratoryresistance LeftInspiratoryResistance { get; set; }
        public Rightexpiratoryresistance RightExpiratoryResistance { get; set; }
        public Rightinspiratoryresistance RightInspiratoryResistance { get; set; }
        public Upperexpiratoryresistance UpperExpiratoryResistance { get; set; }
        public Upperinspiratoryresistance UpperInspiratoryResistance { get; set; }
        public Inspiratorypeakpressure InspiratoryPeakPressure { get; set; }
        public Expiratorypeakpressure ExpiratoryPeakPressure { get; set; }
        public Inspiratoryrisetime InspiratoryRiseTime { get; set; }
        public Inspiratoryholdtime InspiratoryHoldTime { get; set; }
        public Inspiratoryreleasetime InspiratoryReleaseTime { get; set; }
        public Inspiratorytoexpiratorypausetime InspiratoryToExpiratoryPauseTime { get; set; }
        public Expiratoryrisetime ExpiratoryRiseTime { get; set; }
        public Expiratoryholdtime ExpiratoryHoldTime { get; set; }
        public Expiratoryreleasetime ExpiratoryReleaseTime { get; set; }
    }

    /// <summary>
    /// Left and right curves use separate but identically shaped types (Segment versus Segment1,
    /// and so on down the tree), so editing one type does not alter the other.
    /// </summary>
    public class Leftcompliancecurve
    {
        /// <summary>
        /// The sample has one constant segment spanning -Infinity to Infinity mL, so compliance is
        /// 25 mL/cmH2O at every volume.
        /// </summary>
        public Segment[] Segment { get; set; }
    }

    public class Segment
    {
        public Constantsegment ConstantSegment { get; set; }
    }

    public class Constantsegment
    {
        public Beginvolume BeginVolume { get; set; }
        public Endvolume EndVolume { get; set; }
        public Compliance Compliance { get; set; }
    }

    public class Beginvolume
    {
        public Scalarvolume ScalarVolume { get; set; }
    }

    public class Scalarvolume
    {
        /// <summary>
        /// A string because the JSON quotes "-Infinity". A caller that needs a number must parse
        /// the text itself.
        /// </summary>
        public string Value { get; set; }
        public string Unit { get; set; }
    }

    public class Endvolume
    {
        public Scalarvolume1 ScalarVolume { get; set; }
    }

    public class Scalarvolume1
    {
        /// <summary>
        /// Holds "Infinity" as text in the sample, for the same reason as the begin volume.
        /// </summary>
        public string Value { get; set; }
        public string Unit { get; set; }
    }

    public class Compliance
    {
        public Scalarvolumeperpressure ScalarVolumePerPressure { get; set; }
    }

    public class Scalarvolumeperpressure
    {
        /// <summary>
        /// The int type accepts the sample's 25, but a fractional compliance such as 25.5 would
        /// make deserialization throw.
        /// </summary>
        public int Value { get; set; }
        public string Unit { get; set; }
    }

    public class Rightcompliancecurve
    {
        /// <summary>
        /// Same shape as the left curve: one segment with 25 mL/cmH2O over an unbounded volume
        /// range.
        /// </summary>
        public Segment1[] Segment { get; set; }
    }

    public class Segment1
    {
        public Constantsegment1 ConstantSegment { get; set; }
    }

    public class Constantsegment1
    {
        public Beginvolume1 BeginVolume { get; set; }
        public Endvolume1 EndVolume { get; set; }
        public Compliance1 Compliance { get; set; }
    }

    public class Beginvolume1
    {
        public Scalarvolume2 ScalarVolume { get; set; }
    }

    public class Scalarvolume2
    {
        public string Value { get; set; }
        public string Unit { get; set; }
    }

    public class Endvolume1
    {
        public Scalarvolume3 ScalarVolume { get; set; }
    }

    public class Scalarvolume3
    {
        public string Value { get; set; }
        public string Unit { get; set; }
    }

    public class Compliance1
    {
        public Scalarvolumeperpressure1 ScalarVolumePerPressure { get; set; }
    }

    public class Scalarvolumeperpressure1
    {
        /// <summary>
        /// Must stay a whole number for the same reason as the left compliance value.
        /// </summary>
        public int Value { get; set; }
        public string Unit { get; set; }
    }

    public class Leftexpiratoryresistance
    {
        public Scalarpressuretimepervolume ScalarPressureTimePerVolume { get; set; }
    }

    public class Scalarpressuretimepervolume
    {
        /// <summary>
        /// Float holds the sample's 6.5 exactly. The upper airway values of 9.75 are also exact in
        /// float.
        /// </summary>
        public float Value { get; set; }
        public string Unit { get; set; }
    }

    public class Leftinspiratoryresistance
    {
        public Scalarpressuretimepervolume1 ScalarPressureTimePerVolume { get; set; }
    }

    public class Scalarpressuretimepervolume1
    {
        public float Value { get; set; }
        public string Unit { get; set; }
    }

    public class Rightexpiratoryresistance
    {
        public Scalarpressuretimepervolume2 ScalarPressureTimePerVolume { get; set; }
    }

    public class Scalarpressuretimepervolume2
    {
        public float Value { get; set; }
        public string Unit { get; set; }
    }

    public class Rightinspiratoryresistance
    {
        public Scalarpressuretimepervolume3 ScalarPressureTimePerVolume { get; set; }
    }

    public class Scalarpressuretimepervolume3
    {
        public float Value { get; set; }
        public string Unit { get; set; }
    }

    public class Upperexpiratoryresistance
    {
        public Scalarpressuretimepervolume4 ScalarPressureTimePerVolume { get; set; }
    }

    public class Scalarpressuretimepervolume4
    {
        public float Value { get; set; }
        public string Unit { get; set; }
    }

    public class Upperinspiratoryresistance
    {
        public Scalarpressuretimepervolume5 ScalarPressureTimePerVolume { get; set; }
    }

    public class Scalarpressuretimepervolume5
    {
        /// <summary>
        /// Upper inspiratory resistance is 9.75 cmH2O s/L in the sample, 1.5 times the 6.5 used on
        /// each side.
        /// </summary>
        public float Value { get; set; }
        public string Unit { get; set; }
    }

    public class Inspiratorypeakpressure
    {
        public Scalarpressure ScalarPressure { get; set; }
    }

    public class Scalarpressure
    {
        /// <summary>
        /// The int type accepts the negative sample value -13. A fractional pressure would make
        /// deserialization throw.
        /// </summary>
        public int Value { get; set; }
        public string Unit { get; set; }
    }

    public class Expiratorypeakpressure
    {
        public Scalarpressure1 ScalarPressure { get; set; }
    }

    public class Scalarpressure1
    {
        /// <summary>
        /// Only Unit is declared because the JSON gives no Value here. If a Value were added to the
        /// JSON, it would be ignored.
        /// </summary>
        public string Unit { get; set; }
    }

    public class Inspiratoryrisetime
    {
        public Scalartime ScalarTime { get; set; }
    }

    public class Scalartime
    {
        /// <summary>
        /// The inspiratory rise time of 0.9 s is stored as a float approximation of 0.9.
        /// </summary>
        public float Value { get; set; }
        public string Unit { get; set; }
    }

    public class Inspiratoryholdtime
    {
        public Scalartime1 ScalarTime { get; set; }
    }

    public class Scalartime1
    {
        /// <summary>
        /// Only Unit is declared because the inspiratory hold time in the JSON has no Value.
        /// </summary>
        public string Unit { get; set; }
    }

    public class Inspiratoryreleasetime
    {
        public Scalartime2 ScalarTime { get; set; }
    }

    public class Scalartime2
    {
        public float Value { get; set; }
        public string Unit { get; set; }
    }

    public class Inspiratorytoexpiratorypausetime
    {
        public Scalartime3 ScalarTime { get; set; }
    }

    public class Scalartime3
    {
        /// <summary>
        /// The inspiratory-to-expiratory pause is 2.7 s in the sample, the longest of the timing
        /// values.
        /// </summary>
        public float Value { get; set; }
        public string Unit { get; set; }
    }
}
