using System.Globalization;
using AltaLor.Isl;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.DTO;
using AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing;
using AltaLor.SDK.PipeLines;
using Xunit;

#nullable enable

namespace SdkDevice.Tests
{
    /// <summary>
    /// LungData samples through the SDK's PipeLine, then the caller's part of the chain:
    /// raw batches to processed data (CreateProcessedData), breaths (BreathParsing) and their
    /// values (BreathByBreath).
    /// </summary>
    [Collection("SDK statics")]
    public class DataProcessingTests
    {
        const double SamplePeriod = 0.002;   // the pipeline's: LoopTime counts 2000 a second, 4 a sample

        /// <summary>
        /// Volume-controlled breaths: constant inspiratory flow for a third of the breath, then a
        /// passive exhalation (time constant R*C) with the airway at PEEP.
        /// </summary>
        static IEnumerable<LungData> Breaths(int count, double rate, double tidalMl, double peep, double peak, double complianceMl)
        {
            int perBreath = (int)Math.Round(60 / rate / SamplePeriod), insp = perBreath / 3;
            double flow = tidalMl / (insp * SamplePeriod);                       // mL/s
            double r = (peak - peep - tidalMl / complianceMl) / (flow / 1000);    // cmH2O/L/s
            double tau = r * complianceMl / 1000;
            for (int n = 0; n < count * perBreath; n++)
            {
                int i = n % perBreath;
                double v = i < insp ? tidalMl * i / insp : tidalMl * Math.Exp(-(i - insp) * SamplePeriod / tau);
                double paw = i < insp ? peep + v / complianceMl + r * flow / 1000 : peep;
                yield return new LungData(new LungDataMessage
                {
                    LoopTime = 4 * n, BreathCount = 1, AirwayPressure = (float)paw, TrachealPressure = (float)paw,
                    ModelVolumeLeft = (float)(v / 2000), ModelVolumeRight = (float)(v / 2000),
                    ModelPressureLeft = (float)(peep + v / complianceMl), ModelPressureRight = (float)(peep + v / complianceMl),
                    PistonVolumePrimary = (float)(v / 1000)
                });
            }
        }

        static LungModel Model()
        {
            var model = new LungModel { RTracheaIn = 10, RTracheaOut = 10 };
            model.SetCompliances(12.5f, 12.5f);
            return model;
        }

        /// <summary>
        /// What a caller does with the pipeline: feed every sample, take each raw batch it hands
        /// to its analyser, and turn the batches into processed samples.
        /// </summary>
        static async Task<List<ProcessedData>> Process(IEnumerable<LungData> samples)
        {
            var pipeline = new PipeLine(null);
            var model = Model();
            var processed = new List<ProcessedData>();
            int fed = 0;
            foreach (var sample in samples)
            {
                await pipeline.Process(sample, model);
                if (++fed % 40 != 0) continue;
                processed.AddRange(await ToProcessed(await NextBatch(pipeline)));
            }
            return processed;
        }

        internal static async Task<List<ProcessedData>> ToProcessed(List<RawData> batch)
        {
            var litres = await CreateProcessedData.ConvertmLtoL(batch);
            return (await CreateProcessedData.ProcessData(litres, batch.SelectMany(raw => raw.VarsForAnalysis).ToList(), 0)).Data;
        }

        /// <summary>
        /// The pipeline hands each 40 samples to its analyser on another task.
        /// </summary>
        static async Task<List<RawData>> NextBatch(PipeLine pipeline)
        {
            List<RawData>? batch = null;
            for (var until = DateTime.UtcNow.AddSeconds(5); batch == null && DateTime.UtcNow < until; await Task.Delay(1))
                batch = await pipeline.Analyser.GetRawData();
            Assert.NotNull(batch);
            return batch;
        }

        internal static double Value(BreathByBreathDTO breath, string name) =>
            double.Parse(breath.Mechanics.First(row => row.Name == name).Value, CultureInfo.CurrentCulture);

        [Fact]
        public async Task BreathValuesAreThoseOfTheBreathsFed()
        {
            // 20 breaths a minute of 500 mL, 30 cmH2O peak over 5 of PEEP, I:E 1:2.
            var processed = await Process(Breaths(4, rate: 20, tidalMl: 500, peep: 5, peak: 30, complianceMl: 25));
            var indices = await BreathParsing.GetBreathIndices(processed, 4.0, 4.0, 0.5, false, SamplePeriod);
            var breaths = await BreathByBreath.GetBreathByBreathData(processed, indices, SamplePeriod);

            // The first breath opens the recording and the last one is not closed: two are whole.
            Assert.Equal(2, breaths.Count);
            Assert.All(breaths, breath =>
            {
                Assert.Equal(20, Value(breath, "Breath Rate (total)"));
                Assert.Equal(500, Value(breath, "Inspiratory Vt"), 2.0);
                Assert.Equal(500, Value(breath, "Expiratory Vt"), 2.0);
                Assert.Equal(5, Value(breath, "PEEP"));
                Assert.Equal(30, Value(breath, "Ppeak"));
                Assert.Equal(10, Value(breath, "MV"), 0.1);
                Assert.Equal(" 1 : 2", breath.Mechanics.First(row => row.Name == "I:E").Value);
            });
            Assert.Equal(new[] { 3.0, 6.0 }, breaths.Select(breath => Value(breath, "Time")));
        }

        [Fact]
        public async Task APacketThePipelineCannotConvertIsDroppedAndTheRestGoOn()
        {
            // Without a model (none sent to the device yet) a packet has no analysis values.
            var pipeline = new PipeLine(null);
            var samples = Breaths(1, rate: 20, tidalMl: 500, peep: 5, peak: 30, complianceMl: 25).Take(80).ToList();
            while (await pipeline.Analyser.GetRawData() != null) { }
            foreach (var sample in samples.Take(40))
                await pipeline.Process(sample, null!);
            await Task.Delay(200);
            Assert.Null(await pipeline.Analyser.GetRawData());

            foreach (var sample in samples.Skip(40))
                await pipeline.Process(sample, Model());
            var batch = await NextBatch(pipeline);
            Assert.Equal(samples.Skip(40).Select(s => (double)(s.ModelVolumeLeft * 1000f)), batch.Select(raw => raw.Chamber1Volume));
        }

        [Fact]
        public async Task A_steady_piston_stroke_gives_its_flow_in_litres_a_minute()
        {
            // 1 mL every sample of 4 loop ticks (2 ms): 0.5 L/s, 30 L/min.
            var pipeline = new PipeLine(null);
            var model = Model();
            while (await pipeline.Analyser.GetRawData() != null) { }
            for (int n = 1; n <= 40; n++)
                await pipeline.Process(new LungData(new LungDataMessage { LoopTime = 4 * n, BreathCount = 1, PistonVolumePrimary = n / 1000f }), model);

            Assert.All(await NextBatch(pipeline), raw => Assert.Equal(30, raw.Flow, 0.5));
        }

        [Fact]
        public async Task P01IsTheAirwayPressureATenthOfASecondIntoInspiration()
        {
            // 20 breaths a minute of 500 mL: the airway holds 15 cmH2O while the volume rises for
            // the first second, then 5 cmH2O while it falls.
            var processed = Enumerable.Range(0, 3 * 1500).Select(n =>
            {
                int i = n % 1500;
                return new ProcessedData
                {
                    Time = n * SamplePeriod,
                    TotalVolume = i < 500 ? i : 500 * Math.Exp(-(i - 500) * SamplePeriod / 0.25),
                    AirwayPressure = i < 500 ? 15 : 5,
                };
            }).ToList();
            var indices = await BreathParsing.GetBreathIndices(processed, 4.0, 4.0, 0.5, false, SamplePeriod);
            var breaths = await BreathByBreath.GetBreathByBreathData(processed, indices, SamplePeriod);

            Assert.NotEmpty(breaths);
            Assert.All(breaths, breath => Assert.Equal(15, Value(breath, "P_0.1")));
        }
    }
}
