using AltaLor.Isl;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.PipeLines;
using Xunit;

#nullable enable

namespace SdkDevice.Tests
{
    [Collection("SDK statics")]
    public class PipeLineTests
    {
        [Fact]
        public async Task A_steady_piston_stroke_gives_its_flow_in_litres_a_minute()
        {
            // 1 mL every sample of 4 loop ticks (2 ms): 0.5 L/s, 30 L/min.
            var pipeline = new PipeLine(null);
            var model = new LungModel();
            model.SetCompliances(12.5f, 12.5f);
            while (await pipeline.Analyser.GetRawData() != null) { }
            for (int n = 1; n <= 40; n++)
                await pipeline.Process(new LungData(new LungDataMessage { LoopTime = 4 * n, BreathCount = 1, PistonVolumePrimary = n / 1000f }), model);

            List<RawData>? batch = null;
            for (var until = DateTime.UtcNow.AddSeconds(5); batch == null && DateTime.UtcNow < until; await Task.Delay(1))
                batch = await pipeline.Analyser.GetRawData();
            Assert.NotNull(batch);
            Assert.All(batch, raw => Assert.Equal(30, raw.Flow, 0.5));
        }
    }
}
