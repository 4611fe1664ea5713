using ASLFileHandler;
using Xunit;

namespace SdkDevice.Tests
{
    /// <summary>
    /// ConfigHandler's row parser, through the VR3 file reader the SDK loads its lung model with.
    /// </summary>
    public class ConfigHandlerTests
    {
        [Fact]
        public void RowWithoutDescriptionIsRead()
        {
            string folder = Directory.CreateTempSubdirectory("vr3").FullName;
            try
            {
                string file = Path.Combine(folder, "lung.vr3");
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
    }
}
