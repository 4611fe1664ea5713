/*
 * Checks the shipped disease-state data, and a save-and-remove round trip through the Entity
 * Framework context DiseaseStateEntities. xUnit makes a new instance of the class for each test
 * and disposes it afterwards, so each test gets its own database built from the shipped SQL and
 * sees no other test's writes.
 */
using System.Collections.ObjectModel;
using System.Data.Entity;
using DiseaseStateDB;
using Xunit;

public class DiseaseStateDBTests : IDisposable
{
    private readonly TempDatabase db = new TempDatabase();

    public void Dispose() => db.Dispose();

    [Fact]
    public void ShippedTypesStatesAndParametersReadAsQuickChoiceReadsThem()
    {
        using var entities = new DiseaseStateEntities(db.EntitiesConnectionString);
        // Load fills the Local collections that the ordered check and the loop below read, in the
        // order the rows come back.
        entities.States.Load();
        entities.PatientTypes.Load();

        // QuickChoice picks its carousel index by this order: Adult, Pediatric, then Baby.
        Assert.Equal(new[] { "Adult", "Pediatric", "Baby" }, entities.PatientTypes.Local.Select(t => t.Name));
        foreach (PatientTypes type in entities.PatientTypes.Local)
        {
            Assert.Equal(1, type.Immutable);
            States normal = Assert.Single(type.States);
            // Each shipped type has exactly one state, Normal, and it is immutable like its type.
            Assert.Equal(("Normal", 1L), (normal.Name, normal.Immutable));
            // SeverityHandler reaches the module through the lazily loaded navigation properties.
            AffectedParameters parameter = Assert.Single(normal.AffectedParameters);
            Assert.Equal(("(spont_breath)", "breathing_rate"), (parameter.Variables.Modules.Name, parameter.Variables.Name));
        }
        // Only the first type, Adult, has its NormalVR3 checked.
        Assert.Equal("Adult_Normal.vr3", entities.PatientTypes.Local[0].NormalVR3);
    }

    [Fact]
    public void EveryVariableQuickChoiceSubscribesResolvesByNameAndModule()
    {
        var named = new Dictionary<string, string[]>
        {
            ["(spont_breath)"] = new[] { "spont_insp_pressure", "breathing_rate", "spont_pause_percent", "spont_exp_pressure", "insp_rise", "insp_hold", "insp_release", "exp_rise", "exp_hold", "exp_release" },
            ["(lung_model)"] = new[] { "in_equal_out_parameters", "one_compartment", "r_trachea_in", "r_trachea_out", "c_left_s0_a1", "c_right_s0_a1", "r_left_in", "r_right_in", "r_left_out", "r_right_out", "steps_per_change" },
        };
        using var entities = new DiseaseStateEntities(db.EntitiesConnectionString);
        foreach (var module in named)
            foreach (string name in module.Value)
                Assert.NotNull(entities.Variables.FirstOrDefault(var => var.Name == name && var.Modules.Name == module.Key));
    }

    [Fact]
    public void CustomStateIsSavedWithItsParametersAndRemovedWithThem()
    {
        long stateId;
        using (var entities = new DiseaseStateEntities(db.EntitiesConnectionString))
        {
            entities.PatientTypes.Load();
            entities.Variables.Load();
            PatientTypes adult = entities.PatientTypes.Local.First(t => t.Name == "Adult");
            // Both the key and the navigation property are set; Immutable 0 marks the state as
            // custom.
            var state = new States { Name = "Asthma", ImageSource = "Images/Picture.png", Immutable = 0, PatientTypeID = adult.PatientTypeID, PatientTypes = adult };
            state.AffectedParameters.Add(new AffectedParameters { VariableID = entities.Variables.Local.First(v => v.Name == "r_trachea_in").VariableID, SevereValue = 40, ModerateValue = 25 });
            adult.States.Add(state);
            entities.SaveChanges();
            // SaveChanges fills in the generated StateID, which is kept so the second context can
            // find the row.
            stateId = state.StateID;
        }

        // A fresh context, so the reads below come from the database and not from the first
        // context's tracked objects.
        using (var entities = new DiseaseStateEntities(db.EntitiesConnectionString))
        {
            States saved = entities.States.Single(s => s.StateID == stateId);
            Assert.Equal(("Asthma", 1L, 0L), (saved.Name, saved.PatientTypeID, saved.Immutable));
            AffectedParameters parameter = Assert.Single(saved.AffectedParameters);
            // MildValue was never set, so it reads back as null.
            Assert.Equal((null, 25.0, 40.0, "r_trachea_in"), (parameter.MildValue, parameter.ModerateValue, parameter.SevereValue, parameter.Variables.Name));

            // QuickChoice's RemoveState: the parameters first, then the state.
            while (saved.AffectedParameters.Count > 0)
                entities.AffectedParameters.Remove(saved.AffectedParameters[0]);
            entities.States.Remove(saved);
            entities.SaveChanges();
        }
        // Three states and three parameters remain, one of each per shipped type, so nothing of
        // Asthma is left.
        Assert.Equal(3L, db.Scalar("SELECT COUNT(*) FROM States"));
        Assert.Equal(3L, db.Scalar("SELECT COUNT(*) FROM AffectedParameters"));
    }
}
