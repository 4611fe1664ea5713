using System.Collections.ObjectModel;
using System.Data.Entity;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using DiseaseStateDB;
using ModelTransferUtility.Model;
using Xunit;

/// <summary>
/// 011's export and import of states as .pat files. Its view model's methods show WPF dialogs
/// (file dialogs, message boxes) and so can't run here; these tests take the steps between them:
/// StateModel, the BinaryFormatter stream and DiseaseStateDB.
/// </summary>
public class ModelTransferTests : IDisposable
{
    private readonly TempDatabase db = new TempDatabase();

    public void Dispose() => db.Dispose();

    private long AddCustomState(string name, double severe)
    {
        using var entities = new DiseaseStateEntities(db.EntitiesConnectionString);
        entities.PatientTypes.Load();
        PatientTypes pediatric = entities.PatientTypes.Local.First(t => t.Name == "Pediatric");
        var state = new States { Name = name, ImageSource = "Images/Picture.png", Immutable = 0, PatientTypeID = pediatric.PatientTypeID };
        state.AffectedParameters.Add(new AffectedParameters { VariableID = 2, MildValue = severe / 2, SevereValue = severe });
        pediatric.States.Add(state);
        entities.SaveChanges();
        return state.StateID;
    }

    [Fact]
    public void ExportedStatesReadBackFromPatFileAndImportAsNewStates()
    {
        AddCustomState("Asthma", 30);
        AddCustomState("Croup", 50);
        string file = Path.Combine(db.Folder, "MyPatientModels.pat");

        // ExportModels: the mutable states, each serialized as a StateModel onto one stream.
        using (var entities = new DiseaseStateEntities(db.EntitiesConnectionString))
        {
            entities.States.Load();
            IFormatter formatter = new BinaryFormatter();
            using Stream stream = new FileStream(file, FileMode.Append, FileAccess.Write, FileShare.None);
            foreach (States state in entities.States.Local.Where(s => s.Immutable == 0))
                formatter.Serialize(stream, new StateModel(state));
        }
        // Saved files name the assembly, so it must keep its name.
        Assert.Contains("ModelTransferUtility, Version=", Encoding.UTF8.GetString(File.ReadAllBytes(file)));

        // LoadStatesFromFile, into a database that doesn't hold them yet.
        using var target = new TempDatabase();
        var loaded = new List<States>();
        using (Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            IFormatter formatter = new BinaryFormatter();
            while (stream.Position != stream.Length)
                loaded.Add(((StateModel)formatter.Deserialize(stream)).ConvertToDbState());
        }
        Assert.Equal(new[] { "Asthma", "Croup" }, loaded.Select(s => s.Name));

        // ImportModels for a name not among the mutable states: a new state under its type.
        using (var entities = new DiseaseStateEntities(target.EntitiesConnectionString))
        {
            entities.States.Load();
            entities.PatientTypes.Load();
            foreach (States stateIn in loaded)
            {
                Assert.DoesNotContain(entities.States.Local, s => s.Name.ToLower() == stateIn.Name.ToLower() && s.Immutable == 0);
                PatientTypes pType = entities.PatientTypes.Local.First(t => t.PatientTypeID == stateIn.PatientTypeID);
                var newState = new States { Name = stateIn.Name, ImageSource = stateIn.ImageSource, Immutable = stateIn.Immutable, PatientTypeID = stateIn.PatientTypeID, PatientTypes = pType, PatTypStateID = stateIn.PatTypStateID };
                foreach (AffectedParameters param in stateIn.AffectedParameters)
                    newState.AffectedParameters.Add(new AffectedParameters { VariableID = param.VariableID, MildValue = param.MildValue, ModerateValue = param.ModerateValue, SevereValue = param.SevereValue });
                pType.States.Add(newState);
            }
            entities.SaveChanges();
        }
        using (var entities = new DiseaseStateEntities(target.EntitiesConnectionString))
        {
            States croup = entities.States.Single(s => s.Name == "Croup");
            Assert.Equal(("Pediatric", 0L), (croup.PatientTypes.Name, croup.Immutable));
            AffectedParameters parameter = Assert.Single(croup.AffectedParameters);
            Assert.Equal((25.0, (double?)null, 50.0), (parameter.MildValue, parameter.ModerateValue, parameter.SevereValue));
        }
    }

    [Theory]
    [InlineData(null, 4L)]
    [InlineData(2L, 2L)]
    public void StateModelKeepsTheStateItWasMadeFromOrElseItsOwnId(long? patTypStateId, long expected)
    {
        var state = new States { StateID = 4, Name = "Asthma", PatTypStateID = patTypStateId };
        state.AffectedParameters.Add(new AffectedParameters { VariableID = 2, ModerateValue = 20, SevereValue = 30 });

        States back = new StateModel(state).ConvertToDbState();

        Assert.Equal(expected, back.PatTypStateID);
        AffectedParameters parameter = Assert.Single(back.AffectedParameters);
        Assert.Equal(((double?)null, 20.0, 30.0), (parameter.MildValue, parameter.ModerateValue, parameter.SevereValue));
    }

    [Fact]
    public void ImportOfAnExistingCustomNameOverwritesItsParametersInPlace()
    {
        long stateId = AddCustomState("Asthma", 30);
        var stateIn = new States { Name = "ASTHMA" };
        stateIn.AffectedParameters.Add(new AffectedParameters { VariableID = 2, SevereValue = 35 });
        stateIn.AffectedParameters.Add(new AffectedParameters { VariableID = 13, SevereValue = 8 });

        // ImportModels asks whether to overwrite; on Yes it looks the state up by name, whatever
        // the case, and UpdateAllParams updates or adds each parameter.
        using (var entities = new DiseaseStateEntities(db.EntitiesConnectionString))
        {
            entities.States.Load();
            Assert.Contains(entities.States.Local, s => s.Name.ToLower() == stateIn.Name.ToLower() && s.Immutable == 0);
            States existing = entities.States.FirstOrDefault(states => states.Name.ToLower() == stateIn.Name.ToLower());
            Assert.Equal(stateId, existing.StateID);
            foreach (AffectedParameters param in stateIn.AffectedParameters)
            {
                AffectedParameters affectedParam = existing.AffectedParameters.FirstOrDefault(p => p.VariableID == param.VariableID);
                if (affectedParam == null)
                    existing.AffectedParameters.Add(new AffectedParameters { VariableID = param.VariableID, SevereValue = param.SevereValue, StateID = existing.StateID });
                else
                    affectedParam.SevereValue = param.SevereValue;
            }
            entities.SaveChanges();
        }

        Assert.Equal(4L, db.Scalar("SELECT COUNT(*) FROM States"));
        Assert.Equal(35.0, db.Scalar("SELECT SevereValue FROM AffectedParameters WHERE StateID = ? AND VariableID = 2", stateId));
        Assert.Equal(8.0, db.Scalar("SELECT SevereValue FROM AffectedParameters WHERE StateID = ? AND VariableID = 13", stateId));
    }
}
