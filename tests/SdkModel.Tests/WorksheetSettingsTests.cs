/*
 * Tests the SDK's worksheet and settings handlers through the shared SdkGraph: each test changes
 * state through a handler, then checks what the graph's recorded events carry (read with g.Events
 * after g.ClearEvents) or what the handler hands back. Every test works on the same graph, so a
 * scenario, a setting or a manikin flag left by one test is what the next one starts from. For
 * that reason the tests that change a setting put it back: the volume conversion is returned to
 * BTPS, and the manikin connection is switched off in a finally block.
 */
using Xunit;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.DTO;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing;
using AltaLor.SDK.Models;
using AltaLor.SDK.PipeLines;
using static SdkModel.Tests.SdkGraph;
using Conditions = AltaLor.SDK.Settings.Settings.ConditionsEnum;

namespace SdkModel.Tests;

public class WorksheetSettingsTests
{
    /// <summary>
    /// Shared is one static graph, so each instance of this class gets the same handlers, scenario
    /// and event log.
    /// </summary>
    readonly SdkGraph g = Shared;

    /// <summary>
    /// Flattens a field tree depth first, with each field ahead of its subfields: for A with
    /// subfields B (which holds C) and D, it yields A, B, C, D. A field with an empty Subfields
    /// list adds only itself.
    /// </summary>
    static IEnumerable<FieldDTO> All(IEnumerable<FieldDTO> fields) => fields.SelectMany(f => All(f.Subfields).Prepend(f));

    [Fact]
    public async Task EditingTheWorksheetMarksTheScenarioUnsaved_AndItsFieldsCarryTheEdits()
    {
        var scenario = await ScenarioTests.NewScenario(g, Model("Start"));
        var ws = g.WorksheetHandler;
        // Checking the tube returns false here, while unchecking it at the end of the third test
        // returns true.
        Assert.False(ws.SetEtTubeEquipmentInfoChecked(true));
        ws.SetEtTubeEquipmentInfoSize("7.5");
        // The flag arrives as text and is read back as the bool true further down; the third test
        // shows that "true" in lower case is accepted too and that "yes" throws.
        ws.SetEtTubeEquipmentInfoAttachedPrior("True");
        var goalId = Guid.NewGuid();
        ws.AddLearningGoalsToScenarioMapping(new LearningGoalsToScenarioMapping
        {
            LearningGoalId = goalId, ScenarioInfoId = ws.GetScenarioInfoId(), LearningGoal = new LearningGoals { GoalId = goalId, Goal = "Recognise hypoxia" },
        });
        // Clearing the log and setting Saved isolates the next call, so the log must then hold
        // exactly one UpdateScenarioMetaData event and Saved must turn false.
        g.ClearEvents();
        scenario.Saved = true;

        ws.updateScenarioMetadata();
        var update = Assert.Single(g.Events("UpdateScenarioMetaData"));
        Assert.Equal(("DbApiCall", scenario.ScenarioId, false), (update.CallType, update.ScenarioId!.Value, update.IsSaved!.Value));
        Assert.False(scenario.Saved);

        // No clear happens before the refresh, so Last picks the newest RefreshScenario event and
        // its worksheet.
        await g.ScenarioHandler.RefreshScenario();
        var sheet = (ScenarioWorksheetDTO)g.Events("RefreshScenario").Last().WorkSheets;
        var fields = All(sheet.Worksheet).ToList();
        Assert.Equal("7.5", fields.Single(f => f.Label == "ET tube size").Data);
        Assert.Contains(fields.Single(f => f.Label == "Learning Goals").Subfields, f => f.Label == "Recognise hypoxia");
        Assert.Equal(true, ws.GetCurrentScenarioInformation().EtTubeEquipmentInfo.AttachedPrior);

        // The scenario's single mapping is removed, and after the next refresh the goal's label
        // must be gone from every level of the tree.
        ws.RemoveLearningGoalsToScenarioMapping(ws.GetCurrentScenarioInformation().LearningGoalsToScenarioMapping.Single());
        await g.ScenarioHandler.RefreshScenario();
        sheet = (ScenarioWorksheetDTO)g.Events("RefreshScenario").Last().WorkSheets;
        Assert.DoesNotContain(All(sheet.Worksheet), f => f.Label == "Recognise hypoxia");
    }

    [Fact]
    public async Task AWorksheetRefreshedTwiceListsEachSettingOnce()
    {
        // Two settings are given in this order; the assertion below needs exactly Ward then Home,
        // so a setting listed twice or in another order fails it.
        var settings = new List<SettingEnvironment> { new() { SettingId = Guid.NewGuid(), SettingEnvironment1 = "Ward" }, new() { SettingId = Guid.NewGuid(), SettingEnvironment1 = "Home" } };
        await g.ScenarioHandler.NewScenario(new List<Scenarios>(), null, Model("Start"), Worksheet(), settings, new(), new(), new());
        await g.ScenarioHandler.RefreshScenario();
        var sheet = (ScenarioWorksheetDTO)g.Events("RefreshScenario").Last().WorkSheets;
        Assert.Equal(new[] { "Ward", "Home" }, sheet.Worksheet.Single(f => f.Label == "Setting Environment").Subfields.Select(f => f.Label));
    }

    [Fact]
    public async Task UncheckingEquipmentClearsItsDetails_AndAFlagThatIsNotTrueOrFalseIsRefused()
    {
        await ScenarioTests.NewScenario(g, Model("Start"));
        var ws = g.WorksheetHandler;
        // The reference is taken before the edits, so the tuple check after unchecking holds only
        // if the handler changes this same object.
        var tube = ws.GetCurrentScenarioInformation().EtTubeEquipmentInfo;
        ws.SetEtTubeEquipmentInfoChecked(true);
        ws.SetEtTubeEquipmentInfoSize("8");
        ws.SetEtTubeEquipmentInfoAttachedPrior("true");

        Assert.True(ws.SetEtTubeEquipmentInfoChecked(false));
        // Unchecking resets all three details: Size becomes an empty string and AttachedPrior
        // becomes false, not null.
        Assert.Equal((false, "", (bool?)false), (tube.Checked, tube.Size, tube.AttachedPrior));
        Assert.Throws<FormatException>(() => ws.SetEtTubeEquipmentInfoAttachedPrior("yes"));
        // A role name with no mapping gives null instead of throwing.
        Assert.Null(ws.GetLearnerRolesToScenarioMapping("No such role"));
    }

    /// <summary>One breath of samples as the device pipeline hands them over.</summary>
    static (List<RawData>, List<VarsForAnalysis>) Breath()
    {
        // One breath file sampled every 0.002 s (500 samples a second); the five samples run from
        // 0.002 s to 0.010 s, with each chamber rising by 0.1 a sample and TidalVolume equal to
        // the two chambers together, so the last sample holds 0.5, 0.5 and 1.0.
        var vars = new List<VarsForAnalysis> { new() { BreathFileNum = 1, Pbaro = 101.325, GasTemp = 22, SamplePeriod = 0.002, CLeft = 25, CRight = 25 } };
        var raw = Enumerable.Range(1, 5).Select(i => new RawData
        {
            Time = i * 0.002, BreathFileNumber = 1, AirwayPressure = 5, Chamber1Volume = 0.1 * i, Chamber2Volume = 0.1 * i, TidalVolume = 0.2 * i,
        }).ToList();
        return (raw, vars);
    }

    [Fact]
    public async Task TheVolumeConversionIsStoredAndSent_AndTheComputedVolumesFollowIt()
    {
        var (raw, vars) = Breath();
        var volumes = new Dictionary<Conditions, double>();
        // For each setting exactly one UpdateUserSettings call must go out, carrying the name and
        // the int value, and the same breath is then processed with the setting the handler reads
        // back.
        foreach (var setting in new[] { Conditions.AM, Conditions.BTPS, Conditions.STPD })
        {
            g.ClearEvents();
            g.SettingsHandler.SetVolumeConversion(setting);
            var sent = Assert.Single(g.Events("UpdateUserSettings"));
            Assert.Equal(("DbApiCall", setting.ToString(), (int)setting), (sent.CallType, sent.VolumeConversionSetting, ((UserSettings)sent.Data).VolumeConversionSetting));
            var processed = await CreateProcessedData.ProcessDataRealtime(raw, vars, g.SettingsHandler.GetVolumeConversionSetting());
            volumes[setting] = processed.Data.Last().TotalVolume;
        }
        // Ambient (AM) leaves the measured volume as it is; BTPS (body temperature, saturated) is larger, STPD smaller.
        Assert.True(volumes[Conditions.BTPS] > volumes[Conditions.AM] * 1.05);
        // The 5 % margins mean the conversion must change the volume noticeably at the 22 degree
        // gas temperature used, not just by rounding.
        Assert.True(volumes[Conditions.STPD] < volumes[Conditions.AM] * 0.95);
        // Restores BTPS on the shared graph so that later tests start from it.
        g.SettingsHandler.SetVolumeConversion(Conditions.BTPS);
    }

    [Fact]
    public async Task AConnectedManikinIsSentAndTakesItsResistanceOffAValidatedAdultModel()
    {
        // Starts from the state that LungModelTests.Baseline gives the shared graph.
        await LungModelTests.Baseline(g);
        g.SettingsHandler.UpdateManikinConnection(true);
        try
        {
            Assert.True(g.LungModelHandler.GetManikinConnectedValue());
            Assert.Equal(true, g.Events("SendManikinConnected").Last().Data);
            var model = Model("Validated adult");
            model.Validated = true;
            // Both tracheal resistances are sent as 20; the model read back must hold 13 for the
            // inflow resistance, 7 less than sent.
            SetParam(model, "r_trachea_in", "20");
            SetParam(model, "r_trachea_out", "20");
            await g.Scen.SetLungModel(new PatientConditions { LungModel = model });
            Assert.Equal(13, Vr3("(lung_model)", "r_trachea_in"));
        }
        finally
        {
            // The connection is switched off even when an assertion fails, so later tests on the
            // shared graph see no manikin.
            g.SettingsHandler.UpdateManikinConnection(false);
        }
    }

    [Fact]
    public void SettingsOfAnotherUserAreNotTaken()
    {
        var before = g.Settings.CurrentSettings;
        // The given user is not the current one, so the current settings must remain the very same
        // object.
        g.SettingsHandler.SetUser(new List<Users> { new() { Username = "Guest", UserSettings = new UserSettings { VolumeConversionSetting = 4 } } });
        Assert.Same(before, g.Settings.CurrentSettings);
    }
}
