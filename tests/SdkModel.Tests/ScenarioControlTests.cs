/*
 * Runs scenario control against the emulator through the shared SDK graph. One test checks that a
 * validated model with a manikin attached loses its tracheal offset only once. Another checks that
 * activating a condition with a transition time stops the previous condition's timer, so that
 * timer cannot end the run. A third checks that a run ended by a learner action stores its results
 * once. Static events hooked by a test are unhooked in finally, and the run mode is set back to
 * LungModel for later tests.
 */
using Xunit;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

/// <summary>Scenarios run on the device (002's emulator).</summary>
public class ScenarioControlTests : IClassFixture<GraphOnEmulator>
{
    readonly SdkGraph g = Shared;

    /// <summary>
    /// The fixture parameter is taken only so that the graph is connected to the emulator before
    /// any test runs.
    /// </summary>
    public ScenarioControlTests(GraphOnEmulator device) { }

    [Fact]
    public async Task AValidatedAdultModelWithAManikinLosesItsTracheaOffsetOnce_HoweverOftenItIsSet()
    {
        await LungModelTests.Baseline(g);
        var model = Model("Validated");
        model.Validated = true;
        SetParam(model, "r_trachea_in", "20");
        SetParam(model, "r_trachea_out", "20");
        var condition = new PatientConditions { PatientConditionId = Guid.NewGuid(), LungModel = model };
        g.SettingsHandler.UpdateManikinConnection(true);
        try
        {
            await g.Scen.SetLungModel(condition);
            // Setting the same condition twice must not subtract the offset twice: 20 becomes 13,
            // not 6.
            await g.Scen.SetLungModel(condition);
            Assert.Equal(13, Vr3("(lung_model)", "r_trachea_in"));
            Assert.Equal(13, Vr3("(lung_model)", "r_trachea_out"));
        }
        finally
        {
            // The graph and its manikin flag are shared, so the flag is cleared whatever the
            // outcome.
            g.SettingsHandler.UpdateManikinConnection(false);
        }
    }

    [Fact]
    public async Task ActivatingAConditionWithATransitionTimeStopsThePreviousConditionsTimer()
    {
        var scenario = await ScenarioTests.NewScenario(g, Model("Start"));
        var initial = scenario.PatientConditions.Single();
        // The initial condition's default connection has a 1 s timer and no target: when it fires, the scenario ends.
        var timed = new PatientConditionConnections { ConnectionId = Guid.NewGuid(), StartingCondition = initial.PatientConditionId, IsDefault = true, TimerLength = 1, ScenarioId = scenario.ScenarioId };
        scenario.PatientConditionConnections.Add(timed);
        initial.PatientConditionConnections.Add(timed);
        var worse = Model("Worse");
        SetParam(worse, "r_trachea_in", "25");
        SetParam(worse, "r_trachea_out", "25");
        var next = new PatientConditions { PatientConditionId = Guid.NewGuid(), LungModel = worse, TransitionTime = 10 };
        var started = false;
        // The host answers the start by activating the first condition.
        ScenarioControl.SimStartedEvent onStart = e => g.Scen.SimStartedExtented((PatientConditions)e.Data);
        // The |= keeps started true once the initial condition has been stored, whatever is stored
        // after it.
        EventHandler<StorePatientConditionArgs> onStored = (_, a) => started |= a.ActivatedPatientCondition.ConditionID == initial.PatientConditionId;
        ScenarioControl.OnSimStarted += onStart;
        ScenarioControl.StorePatientCondition += onStored;
        try
        {
            // The run starts here, and onStart then activates the first condition.
            Assert.True(await g.AslHandler.StartScenario());
            WaitFor(() => started);
            Thread.Sleep(100); // its timer is started after it is stored

            await g.Scen.ActivateCondition(next);
            // This wait is longer than the old condition's 1 s timer, so had that timer kept
            // running it would already have ended the scenario.
            Thread.Sleep(1500);
            Assert.True(ScenarioControl.IsSimStarted);
            Assert.Same(next, g.Scen.CurrentCondition);
        }
        finally
        {
            ScenarioControl.OnSimStarted -= onStart;
            ScenarioControl.StorePatientCondition -= onStored;
            // Stopping the simulation, clearing transitions and stopping the timer leave nothing
            // from this run active in later tests.
            await g.AslHandler.StopSim();
            await g.Trans.ClearTransitions();
            await g.Trans.StopTimer();
            ASLControl.Mode = ASLControl.AslRunMode.LungModel;
        }
    }

    [Fact]
    public async Task ARunEndedByALearnerActionStoresItsResultsOnce()
    {
        var ended = new List<StoreScenarioArgs>();
        // The lock guards the list against a store raised on another thread.
        EventHandler<StoreScenarioArgs> onEnd = (_, a) => { lock (ended) ended.Add(a); };
        ScenarioControl.StoreScenario += onEnd;
        try
        {
            var scenario = await ScenarioTests.NewScenario(g, Model("Start"));
            // The learner action's connection has no target: it ends the scenario.
            var end = new PatientConditionConnections { ConnectionId = Guid.NewGuid(), StartingCondition = scenario.PatientConditions.Single().PatientConditionId, LearnerActionId = Guid.NewGuid(), ScenarioId = scenario.ScenarioId };
            scenario.PatientConditionConnections.Add(end);
            Assert.True(await g.AslHandler.StartScenario());

            await g.ScenarioHandler.MarkLearnerAction(end.LearnerActionId.Value, true);
            // The run must stop on the marked action alone.
            WaitFor(() => ASLControl.State == ASLControl.AslStateEnum.STOPSIMULATION);
            Thread.Sleep(500); // the stop's own handlers have run
            Assert.Single(ended);
        }
        finally
        {
            ScenarioControl.StoreScenario -= onEnd;
            ASLControl.Mode = ASLControl.AslRunMode.LungModel;
        }
    }
}
