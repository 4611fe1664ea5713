using System.Collections;
using System.Resources;
using DiseaseStateConfigurator;
using Xunit;

public class StartupTests
{
    /// <summary>
    /// App.xaml's StartupUri="MainWindow.xaml" is looked up as mainwindow.baml at the root of the
    /// assembly's compiled resources.
    /// </summary>
    [Fact]
    public void MainWindowIsBuiltWhereTheStartupUriLooks()
    {
        var assembly = typeof(DiseaseStateEntities).Assembly;
        using var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")!);

        Assert.Contains("mainwindow.baml", reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
    }
}
