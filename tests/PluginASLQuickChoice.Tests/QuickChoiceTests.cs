using System.Data.Entity;
using System.Globalization;
using System.Windows;
using DiseaseStateDB;
using PipeConnector.ClientDataHandler;
using PipeConnector.Tests;
using Plugin_ASLQuickChoice;
using Xunit;

namespace PluginASLQuickChoice.Tests
{
    /// <summary>
    /// The plug-in's side as QuickChoiceViewModel.DataPipeThread joins it (pipe "QuickChoice",
    /// parameter, config and severity handlers, the normal values from the connector's VR3 and the
    /// same subscriptions), on a fresh stand-in, and the database where 006 opens it: its
    /// connection string names C:\Program Files (x86)\AltaLor Medical\Disease States\DiseaseState.db,
    /// which on Linux is a file of that name in the working folder, so the working folder is a
    /// TempDatabase's folder holding the database under that name.
    /// </summary>
    public sealed class QuickChoiceSide : IDisposable
    {
        private const string DbPath = @"C:\Program Files (x86)\AltaLor Medical\Disease States\DiseaseState.db";
        public const string ConnectionString = @"metadata=res://*/DiseaseStateDBModel.csdl|res://*/DiseaseStateDBModel.ssdl|res://*/DiseaseStateDBModel.msl;provider=System.Data.SQLite.EF6;provider connection string='data source=" + DbPath + ";'";

        private readonly string workingFolder = Environment.CurrentDirectory;
        public readonly StandIn StandIn = new StandIn();
        public readonly TempDatabase Db = new TempDatabase();
        public readonly ParameterHandler Parameters;
        public readonly ConfigHandler Config;
        public readonly SeverityHandler Severity;

        public QuickChoiceSide()
        {
            File.Move(Db.File, Path.Combine(Db.Folder, DbPath));
            Environment.CurrentDirectory = Db.Folder;

            MainHandler main = StandIn.Connect("QuickChoice");
            Parameters = new ParameterHandler(main);
            Config = new ConfigHandler(main);
            Severity = new SeverityHandler(Parameters);
            Severity.SetNormValues(Config.SetConfigFile("", true));
            Parameters.Subscribe("(spont_breath)", new[] { "spont_insp_pressure" }, true);
            Parameters.Subscribe("(lung_model)", new[] { "in_equal_out_parameters", "one_compartment" }, true);
            Parameters.Subscribe("(spont_breath)", new[] { "breathing_rate", "spont_pause_percent", "spont_exp_pressure", "insp_rise", "insp_hold", "insp_release", "exp_rise", "exp_hold", "exp_release" }, true);
            Parameters.Subscribe("(lung_model)", new[] { "r_trachea_in", "r_trachea_out", "c_left_s0_a1", "c_right_s0_a1", "r_left_in", "r_right_in", "r_left_out", "r_right_out", "steps_per_change" }, true);
        }

        /// <summary>
        /// Another plug-in's view of the lung's variables, to see what reaches the connector.
        /// </summary>
        public ParameterHandler Lung(string Module, params string[] Names)
        {
            var lung = new ParameterHandler(StandIn.Connect("ASLLungModel"));
            lung.Subscribe(Module, Names, true);
            return lung;
        }

        /// <summary>
        /// Sets the lung's variables as the other plug-ins do and waits until this side holds them.
        /// </summary>
        public void SetLung(string Module, string[] Names, string[] Values)
        {
            Parameters.Set(Module, Names, Values);
            StandIn.WaitFor(() => Names.Select((name, i) => Parameters.Modules[Module].Variables[name].Value == Values[i]).All(same => same));
        }

        /// <summary>
        /// QuickChoiceViewModel.SaveCurrentModel's new state for the type, saved under Name as
        /// SaveCustomView_Closing saves it. Returns whether it was saved.
        /// </summary>
        public bool SaveCustom(DiseaseStateEntities Entities, string TypeName, string Name)
        {
            PatientTypes type = Entities.PatientTypes.Local.First(t => t.Name == TypeName);
            var state = new States
            {
                Name = Name,
                ImageSource = "Images/Picture.png",
                Immutable = 0,
                AffectedParameters = new System.Collections.ObjectModel.ObservableCollection<AffectedParameters>(),
                PatientTypeID = type.PatientTypeID,
                PatientTypes = type
            };
            var save = new SaveCustomViewModel(Entities, type, state, Parameters);
            save.SaveExecute();
            if (save.ToSave)
            {
                Entities.SaveChanges();
            }
            return save.ToSave;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = workingFolder;
            StandIn.Dispose();
            Db.Dispose();
        }
    }

    public class QuickChoiceTests : IDisposable
    {
        private readonly QuickChoiceSide side = new QuickChoiceSide();

        public void Dispose() => side.Dispose();

        private static double Number(string Value) => double.Parse(Value, CultureInfo.InvariantCulture);

        /// <summary>
        /// ApplyExecute then the severity slider, for a state whose parameters take each way
        /// between the stages (mild-moderate-severe, severe only, moderate-severe, mild-severe)
        /// plus one variable the lung doesn't hold, which drops only itself. The adult Normal
        /// state's breathing rate (12 at every stage), which the state doesn't set, is reset first.
        /// Values land rounded outside the lung model, zero efforts for a passive patient.
        /// </summary>
        [Theory]
        [InlineData(25, false, 15, 25.00075, 15, 8)]
        [InlineData(75, false, 30, 15.00025, 30, 10)]
        [InlineData(75, true, 30, 15.00025, 30, 0)]
        public void AppliedStateReachesTheLungAtTheSeverity(double Severity, bool Passive, double TracheaIn, double ComplianceLeft, double InspRise, double InspEffort)
        {
            using (var entities = new DiseaseStateEntities(QuickChoiceSide.ConnectionString))
            {
                entities.PatientTypes.Load();
                entities.Variables.Add(new Variables { Name = "x_not_on_the_lung", ModuleID = 2 });
                entities.SaveChanges();
                entities.Variables.Load();
                long Id(string name) => entities.Variables.Local.First(v => v.Name == name).VariableID;
                var state = new States { Name = "Asthma", ImageSource = "Images/Picture.png", Immutable = 1 };
                state.AffectedParameters.Add(new AffectedParameters { VariableID = Id("r_trachea_in"), MildValue = 10, ModerateValue = 20, SevereValue = 40 });
                state.AffectedParameters.Add(new AffectedParameters { VariableID = Id("x_not_on_the_lung"), SevereValue = 3 });
                state.AffectedParameters.Add(new AffectedParameters { VariableID = Id("c_left_s0_a1"), SevereValue = 10 });
                state.AffectedParameters.Add(new AffectedParameters { VariableID = Id("insp_rise"), ModerateValue = 10, SevereValue = 50 });
                state.AffectedParameters.Add(new AffectedParameters { VariableID = Id("spont_insp_pressure"), MildValue = 6, SevereValue = 12 });
                entities.PatientTypes.Local.First(t => t.Name == "Adult").States.Add(state);
                entities.SaveChanges();
            }
            ParameterHandler lung = side.Lung("(lung_model)", "r_trachea_in", "c_left_s0_a1");
            lung.Subscribe("(spont_breath)", new[] { "insp_rise", "spont_insp_pressure", "breathing_rate" }, true);

            using (var entities = new DiseaseStateEntities(QuickChoiceSide.ConnectionString))
            {
                entities.PatientTypes.Load();
                PatientTypes adult = entities.PatientTypes.Local.First(t => t.Name == "Adult");
                States current = adult.States.First(s => s.Name == "Asthma");
                // ApplyExecute: the type's first (Normal) state's parameters the state leaves out.
                var baseParams = new System.Collections.ObjectModel.ObservableCollection<AffectedParameters>(
                    adult.States[0].AffectedParameters.Where(p => !current.AffectedParameters.Any(v => v.VariableID == p.VariableID)));
                side.Severity.SetNormValues(baseParams, Passive);
                side.Severity.SetAffectedParameters(current.AffectedParameters);
                side.Severity.SetSeverity(0);
                // Slider_ValueChanged
                side.Severity.SetSeverity(Severity, silent: Passive);
            }

            var spont = lung.Modules["(spont_breath)"].Variables;
            var model = lung.Modules["(lung_model)"].Variables;
            StandIn.WaitFor(() => Number(spont["spont_insp_pressure"].Value) == InspEffort && Number(spont["insp_rise"].Value) == InspRise);
            Assert.Equal(TracheaIn, Number(model["r_trachea_in"].Value));
            Assert.Equal(ComplianceLeft, Number(model["c_left_s0_a1"].Value), 6);
            Assert.Equal("12", spont["breathing_rate"].Value);
        }

        /// <summary>
        /// Save the lung's settings as a custom state (SaveCustom), then set its mild stage from
        /// what differs from the type's normal VR3 (StateEdit's Mild, through DiffAgainst), a
        /// boolean switched off among them.
        /// </summary>
        [Fact]
        public void CustomStateIsSavedAndItsStageSetFromTheDifferenceToTheNormalVr3()
        {
            using var entities = new DiseaseStateEntities(QuickChoiceSide.ConnectionString);
            // Another module holding a variable of the same name, listed first.
            entities.Database.ExecuteSqlCommand("INSERT INTO Modules (ModuleID, Name) VALUES (3, '(other)'); INSERT INTO Variables (VariableID, Name, ModuleID) VALUES (0, 'r_trachea_in', 3)");
            entities.PatientTypes.Load();
            side.SetLung("(lung_model)", new[] { "r_trachea_in", "one_compartment" }, new[] { "20", "false" });

            Assert.True(side.SaveCustom(entities, "Adult", "Asthma"));
            States saved = entities.States.Local.Single(s => s.Name == "Asthma");
            Assert.Equal(0, saved.Immutable);
            // Every variable the plug-in holds, at its current value; booleans as 1 and 0.
            Assert.Equal(21, saved.AffectedParameters.Count);
            Assert.Equal((20, "(lung_model)"), saved.AffectedParameters.Where(p => p.Variables.Name == "r_trachea_in").Select(p => (p.SevereValue, p.Variables.Modules.Name)).Single());
            Assert.Equal(0, saved.AffectedParameters.Single(p => p.Variables.Name == "one_compartment").SevereValue);
            Assert.Equal(15, saved.AffectedParameters.Single(p => p.Variables.Name == "breathing_rate").SevereValue);

            side.SetLung("(lung_model)", new[] { "r_trachea_in" }, new[] { "12" });
            side.SetLung("(spont_breath)", new[] { "breathing_rate" }, new[] { "18" });
            var edit = new StateEditViewModel(saved, side.Config, side.Severity);
            MessageBox.Answer = MessageBoxResult.Yes;
            edit.ExecuteParameterSet(0);
            edit.SaveExecute();
            Assert.True(edit.ToSave);
            entities.SaveChanges();

            using var reread = new DiseaseStateEntities(QuickChoiceSide.ConnectionString);
            var mild = reread.States.Single(s => s.Name == "Asthma").AffectedParameters.Where(p => p.MildValue != null)
                .ToDictionary(p => p.Variables.Name, p => (p.MildValue, p.SevereValue));
            Assert.Equal(3, mild.Count);
            Assert.Equal((12.0, 20.0), mild["r_trachea_in"]);
            Assert.Equal((0.0, 0.0), mild["one_compartment"]);
            Assert.Equal((18.0, 15.0), mild["breathing_rate"]);
        }

        /// <summary>
        /// A name already taken (in any letter case): a shipped state's is refused, a custom one's
        /// is overwritten with the current settings once confirmed; no second state either way.
        /// </summary>
        [Theory]
        [InlineData("normal", "Unable to overwrite the default AltaLor normal model. Please use a different name.", false, 12)]
        [InlineData("ASTHMA", "Do you want to overwrite ASTHMA?", true, 30)]
        public void SavingUnderATakenNameRefusesShippedStatesAndOverwritesCustomOnes(string Name, string Asked, bool Saved, double BreathingRate)
        {
            using var entities = new DiseaseStateEntities(QuickChoiceSide.ConnectionString);
            entities.PatientTypes.Load();
            Assert.True(side.SaveCustom(entities, "Adult", "Asthma"));
            side.SetLung("(spont_breath)", new[] { "breathing_rate" }, new[] { "30" });
            MessageBox.Shown.Clear();
            MessageBox.Answer = MessageBoxResult.Yes;

            Assert.Equal(Saved, side.SaveCustom(entities, "Adult", Name));

            Assert.Equal(Asked, Assert.Single(MessageBox.Shown));
            using var reread = new DiseaseStateEntities(QuickChoiceSide.ConnectionString);
            var adultStates = reread.States.Where(s => s.PatientTypeID == 1).ToList();
            Assert.Equal(new[] { "Normal", "Asthma" }, adultStates.Select(s => s.Name));
            var rate = adultStates.First(s => s.Name.ToLower() == Name.ToLower()).AffectedParameters.Single(p => p.Variables.Name == "breathing_rate");
            Assert.Equal(BreathingRate, rate.SevereValue);
        }

        /// <summary>
        /// Duplicate (ShowOptions' StateEdit on a copy): Cancel saves nothing; Save adds the copy,
        /// with the state's values and the stage set from the lung, as a custom state of the same
        /// type, and the original keeps its values.
        /// </summary>
        [Fact]
        public void DuplicateSavesAnEditedCustomCopyInTheSameTypeAndNothingOnCancel()
        {
            using var entities = new DiseaseStateEntities(QuickChoiceSide.ConnectionString);
            entities.PatientTypes.Load();
            States normal = entities.PatientTypes.Local.First(t => t.Name == "Adult").States.Single();
            new StateEditViewModel(normal, side.Config, side.Severity, true).CancelExecute();
            entities.SaveChanges();

            var edit = new StateEditViewModel(normal, side.Config, side.Severity, true);
            edit.DiseaseState.Name = "Slow";
            side.SetLung("(lung_model)", new[] { "one_compartment" }, new[] { "false" });
            side.SetLung("(spont_breath)", new[] { "breathing_rate" }, new[] { "8" });
            MessageBox.Answer = MessageBoxResult.Yes;
            edit.ExecuteParameterSet(0);
            edit.SaveExecute();
            entities.SaveChanges();

            using var reread = new DiseaseStateEntities(QuickChoiceSide.ConnectionString);
            var adultStates = reread.States.Where(s => s.PatientTypeID == 1).ToList();
            Assert.Equal(new[] { "Normal", "Slow" }, adultStates.Select(s => s.Name));
            Assert.Equal((0L, (long?)normal.StateID), (adultStates[1].Immutable, adultStates[1].PatTypStateID));
            var copied = adultStates[1].AffectedParameters.ToDictionary(p => p.Variables.Name, p => (p.MildValue, p.ModerateValue, p.SevereValue));
            Assert.Equal(2, copied.Count);
            Assert.Equal((8.0, 12.0, 12.0), copied["breathing_rate"]);
            // Added at the mild stage, severe at the normal VR3's value.
            Assert.Equal((0.0, (double?)null, 1.0), copied["one_compartment"]);
            Assert.Equal(12.0, adultStates[0].AffectedParameters.Single().MildValue);
        }
    }
}
