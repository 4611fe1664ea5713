using Handlers;
using Xunit;

namespace SdkDevice.Tests
{
    /// <summary>
    /// lung.ini as the SDK's device control reads it at start (INIConfigHandler on the folder).
    /// </summary>
    public class INIConfigHandlerTests
    {
        [Fact]
        public void RowsWithoutTypeOrUnitDoNotStopTheImport()
        {
            string folder = Directory.CreateTempSubdirectory("ini").FullName;
            try
            {
                File.WriteAllLines(Path.Combine(folder, "lung.ini"), new[]
                {
                    "(_ini_computer)   serial_comm_port   (int)   serial_comm_port   =   9   ()   ()   ()",
                    "(_ini_computer)   labview_setting",
                    "(_ini_ad)   data_rate_divider   (int)   data_rate_divider   =   1",
                    "(_ini_mechanical)   lead_screw_pitch   (float)   lead_screw_pitch   =   2.5   (mm)   ()   ()",
                });
                var ini = new INIConfigHandler(folder);

                ini.MakeFromFile();

                Assert.Equal("9", ini.Modules["(_ini_computer)"].Variables["serial_comm_port"].Value);
                Assert.Equal("1", ini.Modules["(_ini_ad)"].Variables["data_rate_divider"].Value);
                Assert.Equal("2.5", ini.Modules["(_ini_mechanical)"].Variables["lead_screw_pitch"].Value);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
