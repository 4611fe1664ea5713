using Xunit;
using PipeConnector.ClientDataHandler;
using PipeConnector.Tests;
using Plugin_ASLBreathEffort;

namespace PluginASLBreathEffort.Tests
{
    public class BreathEffortTests
    {
        private static readonly string[] Names = { "breathing_rate", "spont_pause_percent", "spont_insp_pressure", "spont_exp_pressure",
            "insp_rise", "insp_hold", "insp_release", "exp_rise", "exp_hold", "exp_release" };

        private static void Compute(BreathEffortHandler Handler, string Form)
        {
            switch (Form)
            {
                case "sinusoidal": Handler.SinusoidalEffort(); break;
                case "first": Handler.FirstOrderEffort(); break;
                case "second": Handler.SecondOrderEffort(); break;
            }
        }

        /// <summary>
        /// 20 breaths a minute (3 s, 1536 samples); effort 10 in, 4 out; rise 20 %, hold 10 %,
        /// release 20 %, pause 10 %, expiratory rise, hold and release 10 % each, then zeros.
        /// Samples 40 (insp rise) and 1000 (exp rise) show the form; 400 is the insp hold, 1150
        /// the exp hold, 1500 the padding.
        /// </summary>
        [Theory]
        [InlineData("sinusoidal", -2.0311, 2.8629)]
        [InlineData("first", -7.2804, 3.9751)]
        [InlineData("second", -3.7510, 3.8493)]
        public void EffortCurveFollowsRateEffortAndTiming(string Form, double InspRising, double ExpRising)
        {
            var handler = new BreathEffortHandler
            {
                Rate = 20, InspPressure = 10, ExpPressure = 4, InspRise = 20, InspHold = 10, InspRelease = 20,
                Pause = 10, ExpRise = 10, ExpHold = 10, ExpRelease = 10
            };

            Compute(handler, Form);

            List<BreathEffortHandler.Data> curve = handler.PressureProfile;
            Assert.Equal(1536, curve.Count);
            Assert.Equal(1000 / 512.0, curve[1000].Time, 9);
            Assert.Equal(InspRising, curve[40].Pressure, 3);
            Assert.Equal(-10, curve[400].Pressure, 9);
            Assert.Equal(ExpRising, curve[1000].Pressure, 3);
            Assert.Equal(4, curve[1150].Pressure, 9);
            Assert.Equal(0, curve[1500].Pressure, 9);
        }

        /// <summary>
        /// A breath at rate 0 has no length: each form gives a flat curve of a 12-a-minute breath.
        /// </summary>
        [Theory]
        [InlineData("sinusoidal")]
        [InlineData("first")]
        [InlineData("second")]
        public void RateZeroGivesAFlatCurve(string Form)
        {
            var handler = new BreathEffortHandler { InspPressure = 20, Rate = 0 };

            Compute(handler, Form);

            Assert.Equal(2560, handler.PressureProfile.Count);
            Assert.All(handler.PressureProfile, sample => Assert.Equal(0, sample.Pressure));
        }

        /// <summary>
        /// A dial's edits are handed on once, half a second after the last, with the last value
        /// (as the view model joins each dial's NewData to the curve).
        /// </summary>
        [Fact]
        public void DialEditsAreHandedOnOnceWithTheLastValue()
        {
            var effort = new BreathEffortHandler();
            var dial = new RadialSliderProperties("spont_insp_pressure");
            int handed = 0;
            dial.NewData += (sender, e) => Interlocked.Increment(ref handed);
            dial.NewData += effort.UpdateData;

            dial.SliderValue = 10;
            dial.SliderValue = 15;
            dial.SliderValue = 25;

            StandIn.WaitFor(() => Volatile.Read(ref handed) == 1 && effort.InspPressure == 25);
            Thread.Sleep(700);
            Assert.Equal(1, Volatile.Read(ref handed));
            Assert.Equal(-25, effort.PressureProfile.Min(sample => sample.Pressure), 3);
        }

        /// <summary>
        /// The plug-in's view model, made as its view makes it (Plugin.Create: the simple panel's
        /// two dials and the advanced panel's ten), on a connector that already holds a rate, an
        /// effort and steps per change: the dials and the effort curve show them. Another client
        /// then changes the rate and ends the effort, which disables the rate dial.
        /// </summary>
        [Fact]
        public void TheHeldAndLaterSpontBreathValuesReachTheDialsAndTheEffortCurve()
        {
            using var standIn = new StandIn();
            var other = new ParameterHandler(StandIn.Connect("ALSMonitor"));
            other.Subscribe("(spont_breath)", new[] { "breathing_rate", "spont_insp_pressure" }, true);
            other.Subscribe("(lung_model)", new[] { "steps_per_change" }, true);
            other.Set("(spont_breath)", new[] { "breathing_rate", "spont_insp_pressure" }, new[] { "30", "20" });
            other.Set("(lung_model)", new[] { "steps_per_change" }, new[] { "3" });
            StandIn.WaitFor(() => other.Modules["(spont_breath)"].Variables["spont_insp_pressure"].Value == "20"
                && other.Modules["(lung_model)"].Variables["steps_per_change"].Value == "3");

            var models = new[]
            {
                new[] { "breathing_rate", "spont_insp_pressure" }.ToDictionary(name => name, name => new RadialSliderProperties(name)),
                Names.ToDictionary(name => name, name => new RadialSliderProperties(name))
            };
            var viewModel = new InteractiveControlViewModel(models, true);
            try
            {
                StandIn.WaitFor(() => models.All(dials => dials["breathing_rate"].SliderValue == 30 && dials["spont_insp_pressure"].SliderValue == 20));
                StandIn.WaitFor(() => viewModel.StepsPerChange == 3 && viewModel.Effort.PressureProfile.Count == 1024
                    && Math.Abs(viewModel.Effort.PressureProfile.Min(sample => sample.Pressure) + 20) < 0.01);

                other.Set("(spont_breath)", new[] { "breathing_rate", "spont_insp_pressure" }, new[] { "20", "0" });
                StandIn.WaitFor(() => models.All(dials => dials["breathing_rate"].SliderValue == 20 && dials["spont_insp_pressure"].SliderValue == 0));
                StandIn.WaitFor(() => !viewModel.EnableRate && viewModel.Effort.PressureProfile.Count == 1536);
            }
            finally
            {
                viewModel.EndViewModel();
            }
        }
    }
}
