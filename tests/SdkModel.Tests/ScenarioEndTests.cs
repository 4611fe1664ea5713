using Xunit;
using AltaLor.SDK.FunctionClasses;
using AltaLor.SDK.Models;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

/// <summary>A scenario run on the device (002's emulator).</summary>
public class ScenarioEndTests : IClassFixture<GraphOnEmulator>
{
    readonly SdkGraph g = Shared;

    /// <summary>
    /// The fixture is taken only so it is in place for this class's tests.
    /// </summary>
    public ScenarioEndTests(GraphOnEmulator device) { }

    [Fact]
    public async Task ARunEndedByALearnerActionStoresItsResultsOnce()
    {
        var ended = new List<StoreScenarioArgs>();
        // Locked because the stop may raise the event on another thread.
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
            WaitFor(() => ASLControl.State == ASLControl.AslStateEnum.STOPSIMULATION);
            Thread.Sleep(500); // the stop's own handlers have run
            // The end is stored once, not once more by the stop that follows it.
            Assert.Single(ended);
        }
        finally
        {
            ScenarioControl.StoreScenario -= onEnd;
            // Restores the mode on the shared graph, so later tests run in lung model mode.
            ASLControl.Mode = ASLControl.AslRunMode.LungModel;
        }
    }
}
