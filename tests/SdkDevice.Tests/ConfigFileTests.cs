/*
 * Checks that the VR3 and lung.ini readers keep importing when a row has fewer columns than usual.
 * Each test writes its file into a fresh temporary folder, loads it, and reads values back through
 * Modules and Variables. The folder is then deleted recursively, even when an assertion fails.
 */
using ASLFileHandler;
using Handlers;
using Xunit;

namespace SdkDevice.Tests
{
    /// <summary>
    /// The row parsers of the VR3 file reader the SDK loads its lung model with, and of lung.ini as
    /// the SDK's device control reads it at start (INIConfigHandler on the folder).
    /// </summary>
    public class ConfigFileTests
    {
        [Fact]
        public void RowWithoutDescriptionIsRead()
        {
            string folder = Directory.CreateTempSubdirectory("vr3").FullName;
            try
            {
                string file = Path.Combine(folder, "lung.vr3");
                // The second row has no name column, yet its variable must still be found as
                // insp_rise, taken from the assignment "insp_rise = 20".
                File.WriteAllLines(file, new[]
                {
                    "(spont_breath)\tbreathing_rate\t(int)\tbreathing_rate = 12 (bpm)",
                    "(spont_breath)\t(int)\tinsp_rise = 20 (%)",
                });
                var vr3 = new VR3ConfigHandler();

                vr3.MakeFromFile(file);

                Assert.Equal("12", vr3.Modules["(spont_breath)"].Variables["breathing_rate"].Value);
                Assert.Equal("20", vr3.Modules["(spont_breath)"].Variables["insp_rise"].Value);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void RowsWithoutTypeOrUnitDoNotStopTheImport()
        {
            string folder = Directory.CreateTempSubdirectory("ini").FullName;
            try
            {
                // Columns here are separated by runs of spaces; the second row holds only a module
                // and a name, with no type, value or unit.
                File.WriteAllLines(Path.Combine(folder, "lung.ini"), new[]
                {
                    "(_ini_computer)   serial_comm_port   (int)   serial_comm_port   =   9   ()   ()   ()",
                    "(_ini_computer)   labview_setting",
                    "(_ini_ad)   data_rate_divider   (int)   data_rate_divider   =   1",
                    "(_ini_mechanical)   lead_screw_pitch   (float)   lead_screw_pitch   =   2.5   (mm)   ()   ()",
                });
                var ini = new INIConfigHandler(folder);

                // MakeFromFile takes no path: the handler reads lung.ini from the folder it was
                // constructed with.
                ini.MakeFromFile();

                Assert.Equal("9", ini.Modules["(_ini_computer)"].Variables["serial_comm_port"].Value);
                Assert.Equal("1", ini.Modules["(_ini_ad)"].Variables["data_rate_divider"].Value);
                // The rows after the short one are still read, so one incomplete row does not end
                // the import.
                Assert.Equal("2.5", ini.Modules["(_ini_mechanical)"].Variables["lead_screw_pitch"].Value);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
