using Xunit;
using AltaLor.SDK.Models;
using static SdkModel.Tests.SdkGraph;

namespace SdkModel.Tests;

public class ScenarioControlTests : IClassFixture<GraphOnEmulator>
{
    readonly SdkGraph g = Shared;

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
            await g.Scen.SetLungModel(condition);
            Assert.Equal(13, Vr3("(lung_model)", "r_trachea_in"));
            Assert.Equal(13, Vr3("(lung_model)", "r_trachea_out"));
        }
        finally
        {
            g.SettingsHandler.UpdateManikinConnection(false);
        }
    }
}
