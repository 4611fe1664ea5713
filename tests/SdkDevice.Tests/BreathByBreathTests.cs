using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing;
using Xunit;

namespace SdkDevice.Tests
{
    [Collection("SDK statics")]
    public class BreathByBreathTests
    {
        [Fact]
        public async Task P01IsTheAirwayPressureATenthOfASecondIntoInspiration()
        {
            // 20 breaths a minute of 500 mL at 2 ms a sample: the airway holds 15 cmH2O while the
            // volume rises for the first second, then 5 cmH2O while it falls.
            const double samplePeriod = 0.002;
            var processed = Enumerable.Range(0, 3 * 1500).Select(n =>
            {
                int i = n % 1500;
                return new ProcessedData
                {
                    Time = n * samplePeriod,
                    TotalVolume = i < 500 ? i : 500 * Math.Exp(-(i - 500) * samplePeriod / 0.25),
                    AirwayPressure = i < 500 ? 15 : 5,
                };
            }).ToList();
            var indices = await BreathParsing.GetBreathIndices(processed, 4.0, 4.0, 0.5, false, samplePeriod);
            var breaths = await BreathByBreath.GetBreathByBreathData(processed, indices, samplePeriod);

            Assert.NotEmpty(breaths);
            Assert.All(breaths, breath => Assert.Equal(15, DataProcessingTests.Value(breath, "P_0.1")));
        }
    }
}
