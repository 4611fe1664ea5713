using System.Data.Entity;
using System.Text;
using System.Windows;
using DiseaseStateDB;
using Microsoft.Win32;
using ModelTransferUtility;
using ModelTransferUtility.Model;
using Xunit;

/// <summary>
/// 011's export and import of states as .pat files, through its own view model (built here, its
/// dialogs answered by the stand-ins of Wpf.cs and Dialogs.cs) on a DiseaseState.db made from the
/// shipped SQL where 011 opens it: its connection string names C:\Program Files (x86)\AltaLor
/// Medical\Disease States\DiseaseState.db, which on Linux is a file of that name in the working
/// folder, so each database is linked under that name and the working folder picks one.
/// </summary>
public class ModelTransferTests : IDisposable
{
    private const string DbPath = @"C:\Program Files (x86)\AltaLor Medical\Disease States\DiseaseState.db";
    private readonly string workingFolder = Environment.CurrentDirectory;
    private readonly string home = Environment.GetEnvironmentVariable("HOME");
    private readonly TempDatabase db = new TempDatabase(), target = new TempDatabase();

    public ModelTransferTests()
    {
        File.CreateSymbolicLink(Path.Combine(db.Folder, DbPath), db.File);
        File.CreateSymbolicLink(Path.Combine(target.Folder, DbPath), target.File);
        // The user's profile, in which export makes its folder.
        Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(Path.Combine(db.Folder, "home")).FullName);
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = workingFolder;
        Environment.SetEnvironmentVariable("HOME", home);
        db.Dispose();
        target.Dispose();
    }

    private static long AddCustomState(TempDatabase database, string name, double severe, params long[] variableIds)
    {
        using var entities = new DiseaseStateEntities(database.EntitiesConnectionString);
        entities.PatientTypes.Load();
        PatientTypes pediatric = entities.PatientTypes.Local.First(t => t.Name == "Pediatric");
        var state = new States { Name = name, ImageSource = "Images/Picture.png", Immutable = 0, PatientTypeID = pediatric.PatientTypeID };
        foreach (long variableId in variableIds)
            state.AffectedParameters.Add(new AffectedParameters { VariableID = variableId, MildValue = severe / 2, SevereValue = severe });
        pediatric.States.Add(state);
        entities.SaveChanges();
        return state.StateID;
    }

    /// <summary>
    /// Export moves every custom state right and saves them to the file picked in 006's folder;
    /// import into another database reads the file, adds a state it lacks and, once confirmed,
    /// overwrites the custom state of the same name in any letter case (UpdateAllParams).
    /// </summary>
    [Fact]
    public void ExportedStatesImportIntoAnotherDatabaseAddingNewAndOverwritingSameNamedStates()
    {
        AddCustomState(db, "Asthma", 30, 2, 13);
        AddCustomState(db, "Croup", 50, 2);
        long asthmaId = AddCustomState(target, "asthma", 10, 2);
        FileDialog.Chosen = Path.Combine(db.Folder, "MyPatientModels.pat");
        MessageBox.Answer = MessageBoxResult.Yes;
        MessageBox.Shown.Clear();

        Environment.CurrentDirectory = db.Folder;
        var export = new ModelTransferUtilityViewModel("export");
        export.SelectedLeftStates = export.LeftStates.ToList();
        export.MoveRightCommand.Execute(null);
        export.ExportCommand.Execute(null);

        Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\Laerdal Simulation\ASL Lung Models", FileDialog.OpenedIn);
        // Saved files name the assembly, so it must keep its name.
        Assert.Contains("ModelTransferUtility, Version=", Encoding.UTF8.GetString(File.ReadAllBytes(FileDialog.Chosen)));

        Environment.CurrentDirectory = target.Folder;
        var import = new ModelTransferUtilityViewModel("import");
        Assert.Equal(new[] { "Asthma", "Croup" }, import.LeftStates.Select(s => s.Name));
        import.SelectedLeftStates = import.LeftStates.ToList();
        import.MoveRightCommand.Execute(null);
        import.ImportCommand.Execute(null);

        Assert.Equal(new[] { "2 model(s) have been saved to MyPatientModels.pat.", "Do you want to overwrite Asthma?", "2 model(s) have been imported." }, MessageBox.Shown);
        Assert.Equal(5L, target.Scalar("SELECT COUNT(*) FROM States"));
        Assert.Equal(2L, target.Scalar("SELECT COUNT(*) FROM AffectedParameters WHERE StateID = ? AND MildValue = 15 AND SevereValue = 30", asthmaId));
        using var entities = new DiseaseStateEntities(target.EntitiesConnectionString);
        States croup = entities.States.Single(s => s.Name == "Croup");
        Assert.Equal(("Pediatric", 0L), (croup.PatientTypes.Name, croup.Immutable));
        AffectedParameters parameter = Assert.Single(croup.AffectedParameters);
        Assert.Equal((25.0, (double?)null, 50.0), (parameter.MildValue, parameter.ModerateValue, parameter.SevereValue));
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
}
