/*
 * Each test runs the built DisabledPluginsRemover.dll as a child process with HOME set to a fresh
 * folder, writes or omits the profile XML it edits, and checks the text left behind. RunWith also
 * requires exit code 0 and no error output, so every test checks a clean run too.
 */
using System.Diagnostics;
using System.Xml;
using Xunit;

namespace DisabledPluginsRemover.Tests
{
    public class DisabledPluginsRemoverTests
    {
        // On Linux the backslashed tail of the program's path is one file name beside the home folder.
        const string Tail = @"\Laerdal Simulation\Other files\Profiles\TELRAVIOPluginConfiguration.xml";

        static string RunWith(string xml)
        {
            var root = Directory.CreateTempSubdirectory().FullName;
            var home = Path.Combine(root, "home");
            Directory.CreateDirectory(home);
            // Plain concatenation keeps the backslashes as literal characters instead of turning
            // them into path separators.
            var file = home + Tail;
            if (xml != null) File.WriteAllText(file, xml);
            var exe = Path.Combine(AppContext.BaseDirectory, "DisabledPluginsRemover.dll");
            var psi = new ProcessStartInfo("dotnet", $"\"{exe}\"") { RedirectStandardOutput = true, RedirectStandardError = true };
            psi.Environment["HOME"] = home;
            using var p = Process.Start(psi)!;
            // Error output is read to its end before waiting for the exit, then must be empty.
            var err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            Assert.Equal(0, p.ExitCode);
            Assert.Equal("", err);
            // Null when no file exists, which NoFileIsNoError expects.
            return File.Exists(file) ? File.ReadAllText(file) : null;
        }

        [Fact]
        public void RemovesAslEntriesAndKeepsTheOthers()
        {
            var result = RunWith("<Config><DisabledPlugins><Plugin>ASLMonitor</Plugin><Plugin>Other</Plugin><Plugin>aslLower</Plugin></DisabledPlugins></Config>");
            var doc = new XmlDocument();
            doc.LoadXml(result);
            var names = doc.SelectNodes("/Config/DisabledPlugins/Plugin")!.Cast<XmlNode>().Select(n => n.InnerText).ToArray();
            Assert.Equal(new[] { "Other", "aslLower" }, names);
        }

        [Fact]
        public void FileWithoutDisabledPluginsIsLeftUnchanged()
        {
            // There is no DisabledPlugins element, so even this ASLMonitor entry under Plugins
            // must survive, and the text must stay exactly as written.
            const string xml = "<Config>\n  <Plugins><Plugin>ASLMonitor</Plugin></Plugins>\n</Config>";
            Assert.Equal(xml, RunWith(xml));
        }

        [Fact]
        public void NoFileIsNoError()
        {
            Assert.Null(RunWith(null));
        }
    }
}
