using System.Data.Entity;
using System.Data.Entity.Validation;
using System.Data.SQLite;
using System.Reflection;
using System.Runtime.CompilerServices;
using DiseaseStateConfigurator;
using Xunit;

/// <summary>
/// 001's view model on a DiseaseState.db made from the shipped SQL. Its constructor needs the
/// window and the registry, and its commands open message boxes, so the tests give it a context
/// through its field and call the steps that run without a dialog (the forced removals, and the
/// SaveChanges that SaveExecute makes after Yes). The context reads App.config's connection string.
/// </summary>
public class MainWindowViewModelTests : IDisposable
{
    private static readonly Type ViewModelType = typeof(DiseaseStateEntities).Assembly.GetType("DiseaseStateConfigurator.MainWindowViewModel")!;
    private readonly string folder = Directory.CreateTempSubdirectory("diseasestate").FullName;
    private readonly object viewModel = RuntimeHelpers.GetUninitializedObject(ViewModelType);
    private readonly DiseaseStateEntities entities;

    public MainWindowViewModelTests()
    {
        Execute(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DiseaseState.sql")));
        // As the view model's constructor does, with the start folder.
        AppDomain.CurrentDomain.SetData("DataDirectory", folder);
        entities = new DiseaseStateEntities();
        ViewModelType.GetField("entities", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(viewModel, entities);
        entities.PatientTypes.Load();
        entities.Variables.Load();
    }

    public void Dispose()
    {
        entities.Dispose();
        SQLiteConnection.ClearAllPools();
        Directory.Delete(folder, true);
    }

    private object Execute(string sql, params object[] values)
    {
        using var connection = new SQLiteConnection("data source=" + Path.Combine(folder, "DiseaseState.db"));
        connection.Open();
        using var command = new SQLiteCommand(sql, connection);
        foreach (object value in values)
            command.Parameters.Add(new SQLiteParameter { Value = value });
        return command.ExecuteScalar();
    }

    // RemoveState(State, bool Force) and RemoveType(PatientType, bool Force), forced: no dialog.
    private void Remove(State state) => Remove("RemoveState", typeof(State), state);
    private void Remove(PatientType type) => Remove("RemoveType", typeof(PatientType), type);
    private void Remove(string method, Type rowType, object row) =>
        ViewModelType.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, new[] { rowType, typeof(bool) })!
            .Invoke(viewModel, new[] { row, true });

    private State AddState(PatientType type, string name, string severe)
    {
        var state = new State { Name = name, ImageSource = "Images/Picture.png" };
        state.AffectedParameters.Add(new AffectedParameter { Variable = entities.Variables.Local.First(v => v.Name == "breathing_rate"), SevereValue = severe });
        type.States.Add(state);
        return state;
    }

    [Fact]
    public void AddedStateAndParameterLandInTheSharedSchema()
    {
        PatientType adult = entities.PatientTypes.Local.First(t => t.Name == "Adult");
        State state = AddState(adult, "Asthma", "30.5");
        state.AffectedParameters[0].ModerateValue = "22";

        entities.SaveChanges();

        Assert.Equal(1L, Execute("SELECT PatientTypeID FROM States WHERE Name = 'Asthma' AND Immutable = 0"));
        // Entered as text, stored as numbers, as DiseaseStateDB's model reads them.
        Assert.Equal("real real null", Execute("SELECT typeof(SevereValue) || ' ' || typeof(ModerateValue) || ' ' || typeof(MildValue) FROM AffectedParameters WHERE StateID = ?", state.StateID));
        Assert.Equal(30.5, Execute("SELECT SevereValue FROM AffectedParameters WHERE StateID = ?", state.StateID));
        Assert.Equal("12.0", adult.States.First(s => s.Name == "Normal").AffectedParameters[0].SevereValue);
    }

    [Fact]
    public void RemovalSkipsImmutableRowsAndTakesMutableOnesWithTheirParameters()
    {
        PatientType adult = entities.PatientTypes.Local.First(t => t.Name == "Adult");
        State asthma = AddState(adult, "Asthma", "30");
        var custom = new PatientType { Name = "Custom", NormalVR3 = "Adult_Normal.vr3" };
        AddState(custom, "Custom state", "14");
        entities.PatientTypes.Add(custom);
        entities.SaveChanges();

        Remove(adult);
        Remove(adult.States.First(s => s.Name == "Normal"));
        Remove(asthma);
        Remove(custom);
        entities.SaveChanges();

        Assert.Equal(3L, Execute("SELECT COUNT(*) FROM PatientTypes"));
        Assert.Equal("Normal Normal Normal", Execute("SELECT group_concat(Name, ' ') FROM States"));
        Assert.Equal(3L, Execute("SELECT COUNT(*) FROM AffectedParameters"));
    }

    [Fact]
    public void StateWithoutNameIsRefusedAndNothingIsWritten()
    {
        // SaveExecute catches this and keeps the pending changes for the user to correct.
        entities.PatientTypes.Local.First().States.Add(new State { ImageSource = "Images/Picture.png" });

        Assert.Throws<DbEntityValidationException>(() => entities.SaveChanges());
        Assert.Equal(3L, Execute("SELECT COUNT(*) FROM States"));
    }
}
