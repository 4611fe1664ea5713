/*
 * Exercises ScenarioHandler on the shared SdkGraph: creating a scenario from a lung model, adding
 * phases and conditions, pasting and opening copies, and running learner actions through
 * ScenarioControl. NewScenario creates a scenario and reads it back with GetCurrentScenario.
 * Connect wires conditions together by hand, adding each connection to both the scenario's list
 * and the starting condition's list. Results are checked through the events the graph records, the
 * static ScenarioControl events, Vr3 values, and the current condition and checked learner actions
 * held in g.Scen.
 */
using Xunit;
using AltaLor.SDK.DTO;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

public class ScenarioTests
{
    readonly SdkGraph g = Shared;

    /// <summary>A new scenario whose initial condition runs the given lung model.</summary>
    internal static async Task<Scenarios> NewScenario(SdkGraph g, LungModel start)
    {
        // The existing list already holds "New Scenario2", so the new scenario is saved as "New
        // Scenario3", as the run test asserts.
        await g.ScenarioHandler.NewScenario(new List<Scenarios> { new() { ScenarioTitle = "New Scenario2" }, new() { ScenarioTitle = "Ward" } },
            null, start, Worksheet(), new(), new(), new(), new());
        return g.ScenarioHandler.GetCurrentScenario();
    }

    /// <summary>
    /// Each connection gets its own LearnerActionId, the key MarkLearnerAction is later called
    /// with; a null target gives a connection that ends the scenario.
    /// </summary>
    static PatientConditionConnections Connect(Scenarios scenario, PatientConditions from, PatientConditions? to)
    {
        var connection = new PatientConditionConnections
        {
            ConnectionId = Guid.NewGuid(), StartingCondition = from.PatientConditionId, TargetCondition = to?.PatientConditionId,
            LearnerActionId = Guid.NewGuid(), ImmediateTransition = true, ScenarioId = scenario.ScenarioId,
        };
        // Added to both lists so the connection can be found from the scenario and from its
        // starting condition.
        scenario.PatientConditionConnections.Add(connection);
        from.PatientConditionConnections.Add(connection);
        return connection;
    }

    [Fact]
    public async Task AScenarioIsBuiltSavedAndRunThroughItsConditions()
    {
        var learnerActions = new List<StoreLearnerActionArgs>();
        var stored = new List<PatientConditionDTO>();
        var ended = new List<StoreScenarioArgs>();
        // The handlers are kept in locals so the finally block can remove these same delegates
        // from the static events.
        EventHandler<StoreLearnerActionArgs> onAction = (_, a) => learnerActions.Add(a);
        EventHandler<StorePatientConditionArgs> onCondition = (_, a) => stored.Add(a.ActivatedPatientCondition);
        EventHandler<StoreScenarioArgs> onEnd = (_, a) => ended.Add(a);
        ScenarioControl.StoreLearnerAction += onAction;
        ScenarioControl.StorePatientCondition += onCondition;
        ScenarioControl.StoreScenario += onEnd;
        try
        {
            g.ClearEvents();
            var start = Model("Start");
            SetParam(start, "r_trachea_in", "5");
            SetParam(start, "r_trachea_out", "5");
            var scenario = await NewScenario(g, start);

            // Saved under the next free "New Scenario" name, then its initial condition is active.
            var save = Assert.Single(g.Events("SaveNewScenario"));
            Assert.Equal(("DbApiCall", "New Scenario3"), (save.CallType, ((Scenarios)save.Data).ScenarioTitle));
            var initial = scenario.PatientConditions.Single();
            Assert.Equal(initial.PatientConditionId, ((PatientConditionDTO)g.Events("SendActiveCondition").Last().Data).ConditionID);
            Assert.Equal(5, Vr3("(lung_model)", "r_trachea_in"));

            // The label is passed percent-encoded and is stored decoded, as "Phase 2".
            g.ScenarioHandler.AddPhase("Phase%202");
            var phase = (ScenarioPhases)Assert.Single(g.Events("AddPhase")).Data;
            Assert.Equal(("Phase 2", 2), (phase.PhaseLabel, phase.PhaseNumber));

            var worse = Model("Worse");
            SetParam(worse, "r_trachea_in", "25");
            SetParam(worse, "r_trachea_out", "25");
            g.ScenarioHandler.AddCondition(phase.PhaseId, worse.LungModelId, "Worse", 1, worse, phase);
            var second = (PatientConditions)Assert.Single(g.Events("AddCondition")).Data;
            Assert.Equal((phase.PhaseId, "Worse"), (second.PhaseId, second.Name));
            // Called with the returned condition so the scenario takes it in, which triggers
            // SaveScenarioMetaData.
            g.ScenarioHandler.UpdateScenatio(second, worse, scenario); // as it comes back from the database
            Assert.Equal("DbApiCall", g.Events("SaveScenarioMetaData").Last().CallType);

            var toWorse = Connect(scenario, initial, second);
            var toEnd = Connect(scenario, second, null);
            // Mode is static and shared, so the finally block sets it back to LungModel.
            ASLControl.Mode = ASLControl.AslRunMode.Scenario;

            // Marking toWorse records the action, adds it to the checked list and moves the
            // current condition to second. The move is sent, stored and applied, which puts the
            // Worse model's trachea of 25 into Vr3.
            await g.ScenarioHandler.MarkLearnerAction(toWorse.LearnerActionId!.Value, true);
            Assert.Equal((toWorse.LearnerActionId.Value, true), (learnerActions[0].LearnerActionId, learnerActions[0].Completed));
            Assert.Contains(toWorse.LearnerActionId.Value, g.Scen.CheckedLearnerActions);
            Assert.Equal(second.PatientConditionId, g.Scen.CurrentCondition.PatientConditionId);
            Assert.Equal(second.PatientConditionId, ((PatientConditionDTO)g.Events("SendActiveCondition").Last().Data).ConditionID);
            Assert.Equal(second.PatientConditionId, stored.Last().ConditionID);
            Assert.Equal(25, Vr3("(lung_model)", "r_trachea_in"));

            // A connection without a target ends the scenario, which hands the results over for storing.
            await g.ScenarioHandler.MarkLearnerAction(toEnd.LearnerActionId!.Value, true);
            Assert.Equal(2, learnerActions.Count);
            Assert.Single(ended);
        }
        finally
        {
            // Restored in finally so a failed assertion cannot leave scenario mode or these
            // handlers in place for later tests.
            ASLControl.Mode = ASLControl.AslRunMode.LungModel;
            ScenarioControl.StoreLearnerAction -= onAction;
            ScenarioControl.StorePatientCondition -= onCondition;
            ScenarioControl.StoreScenario -= onEnd;
        }
    }

    [Fact]
    public async Task ANewPhaseStartsEmptyAndAPastedConditionPointsAtItsNewVitalsRecords()
    {
        var scenario = await NewScenario(g, Model("Start"));
        var initial = scenario.PatientConditions.Single();
        g.ClearEvents();

        g.ScenarioHandler.AddPhase("Phase%202");
        var phase = (ScenarioPhases)Assert.Single(g.Events("AddPhase")).Data;
        Assert.Empty(phase.PatientConditions);

        // A copied condition with its vitals records, as the clipboard hands it back.
        var old = Guid.NewGuid();
        // Each vitals record and its id share one old Guid so the test can see that every one is
        // replaced.
        var pasted = new PatientConditions
        {
            Name = "Copy", VitalsParametersId = old, VitalsParameters = new() { VitalsParametersId = old },
            VitalsWaveformsId = old, VitalsWaveforms = new() { VitalsWaveformsId = old },
            VitalsLabsAbgId = old, VitalsLabsAbg = new() { LabsAbgId = old }, VitalsLabsBioId = old, VitalsLabsBio = new() { LabsBioId = old },
            VitalsLabsHemaId = old, VitalsLabsHema = new() { LabsHemaId = old }, VitalsImagesId = old, VitalsImages = new() { VitalsImagesId = old },
        };
        g.ScenarioHandler.Paste(initial.PatientConditionId, phase.PhaseId, pasted);

        // After pasting, each nested record carries a new key, and each id field on the condition
        // matches its record.
        var keys = new[] { pasted.VitalsParameters.VitalsParametersId, pasted.VitalsWaveforms.VitalsWaveformsId, pasted.VitalsLabsAbg.LabsAbgId,
            pasted.VitalsLabsBio.LabsBioId, pasted.VitalsLabsHema.LabsHemaId, pasted.VitalsImages.VitalsImagesId };
        Assert.DoesNotContain(old, keys);
        Assert.Equal(keys, new[] { pasted.VitalsParametersId, pasted.VitalsWaveformsId, pasted.VitalsLabsAbgId,
            pasted.VitalsLabsBioId, pasted.VitalsLabsHemaId, pasted.VitalsImagesId });
    }

    [Fact]
    public async Task OpeningASavedScenarioWorksOnACopyUnderNewIds()
    {
        var scenario = await NewScenario(g, Model("Start"));
        var initial = scenario.PatientConditions.Single();
        var end = Connect(scenario, initial, null);
        var (scenarioId, conditionId) = (scenario.ScenarioId, initial.PatientConditionId);
        // Marked as stored so Get works on a temporary copy instead of the scenario itself.
        scenario.IsTemp = false; // as stored
        g.ClearEvents();

        g.ScenarioHandler.Get(scenario, Worksheet(), new List<ConnectionTypes>());
        var copy = (Scenarios)Assert.Single(g.Events("CreateTempScenario")).Data;
        Assert.Equal((true, scenarioId), (copy.IsTemp, copy.OriginalScenarioId!.Value));
        Assert.NotEqual(scenarioId, copy.ScenarioId);
        var first = (PatientConditions)Assert.Single(g.Events("GetLungModel")).Data;
        // The copy's first condition is loaded through a database call and keeps the stored
        // condition's id as its original.
        Assert.Equal(("DbApiCall", conditionId), (g.Events("GetLungModel")[0].CallType, first.OriginalConditionId!.Value));
        Assert.NotEqual(conditionId, first.PatientConditionId);
        // The existing connection is re-pointed at the copied condition's new id.
        Assert.Equal(first.PatientConditionId, end.StartingCondition);
        Assert.Same(copy, g.ScenarioHandler.GetCurrentScenario());
    }

    [Fact]
    public async Task AnUnknownLearnerActionIsRecordedButMovesNothing()
    {
        await NewScenario(g, Model("Start"));
        var current = g.Scen.CurrentCondition;
        g.ClearEvents();
        var unknown = Guid.NewGuid();

        // An action with no matching connection is still checked but leaves the condition and the
        // sent events unchanged.
        await g.ScenarioHandler.MarkLearnerAction(unknown, true);
        Assert.Contains(unknown, g.Scen.CheckedLearnerActions);
        Assert.Same(current, g.Scen.CurrentCondition);
        Assert.Empty(g.Events("SendActiveCondition"));

        // Marking it false takes it off the checked list again.
        await g.ScenarioHandler.MarkLearnerAction(unknown, false);
        Assert.DoesNotContain(unknown, g.Scen.CheckedLearnerActions);
    }

    [Fact]
    public void FillingOutAScenarioInfoAddsTheDefaultSettingsAndRoles()
    {
        var info = new ScenarioInformation { ScenarioInfoId = Guid.NewGuid() };
        var ward = new SettingEnvironment { SettingId = Guid.NewGuid(), SettingEnvironment1 = "Ward", IsDefault = true };
        var nurse = new LearnerRoles { LearnerRoleId = Guid.NewGuid(), Role = "Nurse", IsDefault = true };
        var parent = new ConfederateRoles { ConfederateRoleId = Guid.NewGuid(), Role = "Parent", IsDefault = true };

        // Only entries with IsDefault set end up mapped: Home and Porter leave it unset and Doctor
        // sets it false.
        g.ScenarioHandler.FillOutScenarioInfo(new List<ScenarioInformation> { info },
            new() { ward, new() { SettingId = Guid.NewGuid(), SettingEnvironment1 = "Home" } },
            new() { nurse, new() { LearnerRoleId = Guid.NewGuid(), Role = "Doctor", IsDefault = false } },
            new() { parent, new() { ConfederateRoleId = Guid.NewGuid(), Role = "Porter" } });
        Assert.Same(ward, Assert.Single(info.SettingEnvironmentToScenarioMapping).SettingEnvironment);
        Assert.Same(nurse, Assert.Single(info.LearnerRolesToScenarioMapping).LearnerRole);
        Assert.Same(parent, Assert.Single(info.ConfederateRoleToScenarioMapping).ConfederateRole);
    }
}
