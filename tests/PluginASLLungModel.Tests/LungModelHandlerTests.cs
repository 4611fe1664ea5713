using Xunit;
using System.ComponentModel;
using PipeConnector.ClientDataHandler;
using PipeConnector.Tests;
using Plugin_ASLLungModel;

namespace PluginASLLungModel.Tests
{
    /// <summary>
    /// The handler connected as the plug-in connects it (pipe ASLLungModel), and a second client
    /// on another pipe that watches and changes the same (lung_model) variables.
    /// </summary>
    public class LungModelHandlerTests
    {
        private const string Module = "(lung_model)";
        /// <summary>
        /// The ten lung_model variables the watcher follows.
        /// </summary>
        private static readonly string[] Names = { "r_trachea_in", "r_trachea_out", "r_left_in", "r_right_in", "r_left_out", "r_right_out",
            "c_left_s0_a1", "c_right_s0_a1", "one_compartment", "in_equal_out_parameters" };

        private static LungModelHandler Handler()
        {
            var handler = new LungModelHandler();
            handler.Connect(StandIn.Connect("ASLLungModel"));
            return handler;
        }

        private static ParameterHandler Watcher()
        {
            var watcher = new ParameterHandler(StandIn.Connect("ALSMonitor"));
            watcher.Subscribe(Module, Names, true);
            return watcher;
        }

        /// <summary>
        /// Sets a flag through the handler and waits until the connector's echo of it has been
        /// handled on the pipe's thread as well, which raises the flag's change a second time.
        /// </summary>
        private static void SetFlag(LungModelHandler Handler, string Flag, Action Set)
        {
            int seen = 0;
            PropertyChangedEventHandler count = (sender, e) => { if (e.PropertyName == Flag) Interlocked.Increment(ref seen); };
            Handler.PropertyChanged += count;
            Set();
            StandIn.WaitFor(() => Volatile.Read(ref seen) == 2);
            // Removed so that the next SetFlag on the same handler counts from zero.
            Handler.PropertyChanged -= count;
        }

        /// <summary>
        /// Reads the watcher's current string for a lung_model variable.
        /// </summary>
        private static string Value(ParameterHandler Parameters, string Name) => Parameters.Modules[Module].Variables[Name].Value;

        [Fact]
        public void ComplianceAndTheOneCompartmentMergeReachTheLungModel()
        {
            using var standIn = new StandIn();
            LungModelHandler handler = Handler();
            ParameterHandler watcher = Watcher();

            handler.Compliance = "80";
            // A total of 80 shows as 25 on both sides. Below, 40 on the left also gives 25, and 20
            // on the right gives 50, so the sent value falls as the compliance rises.
            StandIn.WaitFor(() => Value(watcher, "c_left_s0_a1") == "25" && Value(watcher, "c_right_s0_a1") == "25");

            // Two compartments: the connector's echo of the flag restarts the branches at 1.
            SetFlag(handler, "OneCompartment", () => handler.OneCompartment = false);
            StandIn.WaitFor(() => Value(watcher, "r_left_in") == "1" && Value(watcher, "r_right_out") == "1");
            handler.CLeft = "40";
            handler.CRight = "20";
            StandIn.WaitFor(() => Value(watcher, "c_left_s0_a1") == "25" && Value(watcher, "c_right_s0_a1") == "50");

            // Back to one: both sides get 2 * 25 * 50 / 75, the branches 0.
            SetFlag(handler, "OneCompartment", () => handler.OneCompartment = true);
            // Twice the product over the sum of the two sent values, 25 and 50. The invariant
            // culture keeps a decimal point so the string matches the connector's.
            string merged = (2 * 25.0 * 50.0 / 75.0).ToString(System.Globalization.CultureInfo.InvariantCulture);
            StandIn.WaitFor(() => Value(watcher, "c_left_s0_a1") == merged && Value(watcher, "c_right_s0_a1") == merged);
            Assert.All(new[] { "r_left_in", "r_right_in", "r_left_out", "r_right_out" }, name => Assert.Equal("0", Value(watcher, name)));
            // The flag reaches the connector as bool's text, "True".
            Assert.Equal("True", Value(watcher, "one_compartment"));
        }

        [Fact]
        public void ChangesFromAnotherClientComeBackIntoTheHandler()
        {
            using var standIn = new StandIn();
            LungModelHandler handler = Handler();
            ParameterHandler watcher = Watcher();
            var raised = new System.Collections.Concurrent.ConcurrentDictionary<string, bool>();
            // Records each raised property name, whatever thread raises it.
            handler.PropertyChanged += (sender, e) => raised[e.PropertyName] = true;

            // One batch from the other client sets both flags and the trachea's in-resistance.
            watcher.Set(Module, new[] { "one_compartment", "in_equal_out_parameters", "r_trachea_in" }, new[] { "False", "False", "12" });

            StandIn.WaitFor(() => !handler.OneCompartment && !handler.InEqualsOut && handler.RTracheaIn == "12");
            // With both flags false, all six resistances are active, each with an insp. and an
            // exp. name.
            Assert.Equal(new[] { "Trachea insp.", "Trachea exp.", "Left Branch insp.", "Left Branch exp.", "Right Branch insp.", "Right Branch exp." },
                handler.ActiveResistances.Select(variable => variable.Name));
            StandIn.WaitFor(() => raised.ContainsKey("OneCompartment") && raised.ContainsKey("InEqualsOut") && raised.ContainsKey("RTracheaIn"));
        }

        [Theory]
        [InlineData(true, true, "Trachea", "Compliance")]
        [InlineData(true, false, "Trachea insp.,Trachea exp.", "Compliance")]
        [InlineData(false, true, "Trachea,Left Branch,Right Branch", "Left Compliance,Right Compliance")]
        [InlineData(false, false, "Trachea insp.,Trachea exp.,Left Branch insp.,Left Branch exp.,Right Branch insp.,Right Branch exp.", "Left Compliance,Right Compliance")]
        public void CompartmentsAndSeparateResistancesChooseTheActiveValues(bool OneCompartment, bool InEqualsOut, string Resistances, string Compliances)
        {
            using var standIn = new StandIn();
            LungModelHandler handler = Handler();

            // Both flags are set through SetFlag, so the active lists are read only after each
            // echo is handled.
            SetFlag(handler, "OneCompartment", () => handler.OneCompartment = OneCompartment);
            SetFlag(handler, "InEqualsOut", () => handler.InEqualsOut = InEqualsOut);

            // One compartment keeps only the trachea. Equal in and out leaves one name for each
            // place instead of an insp. and exp. pair.
            Assert.Equal(Resistances, string.Join(",", handler.ActiveResistances.Select(variable => variable.Name)));
            Assert.Equal(Compliances, string.Join(",", handler.ActiveCompliances.Select(variable => variable.Name)));
        }

        [Fact]
        public void EqualInAndOutCopiesEachInspiratoryResistanceToItsExpiratory()
        {
            using var standIn = new StandIn();
            LungModelHandler handler = Handler();
            ParameterHandler watcher = Watcher();
            // Separate in and out first, so that the trachea can hold 30 and 10.
            SetFlag(handler, "InEqualsOut", () => handler.InEqualsOut = false);
            handler.RTracheaIn = "30";
            handler.RTracheaOut = "10";
            StandIn.WaitFor(() => Value(watcher, "r_trachea_in") == "30" && Value(watcher, "r_trachea_out") == "10");

            // Turning equal in and out on copies the in-value 30 to the out-value.
            SetFlag(handler, "InEqualsOut", () => handler.InEqualsOut = true);

            StandIn.WaitFor(() => Value(watcher, "r_trachea_out") == "30" && Value(watcher, "in_equal_out_parameters") == "True");
        }

        /// <summary>
        /// The manikin sets the limits (and, off the ISL, the trachea offset) that clamp what is
        /// sent: resistance 200 and compliance 100 asked for each time.
        /// </summary>
        [Theory]
        [InlineData(true, "Baby", "157", "133.33333333333334")]
        [InlineData(false, "Baby", "180", "133.33333333333334")]
        [InlineData(false, "Adult", "157", "20")]
        public void ManikinTypeLimitsTheValuesSent(bool IslMode, string Manikin, string Trachea, string Elastance)
        {
            // ISLMODE is static, so it is saved here and restored in finally. The next test then
            // starts from the old value.
            bool wasIsl = LungModelHandler.ISLMODE;
            try
            {
                using var standIn = new StandIn();
                // Set before the handler is made and the limits are applied.
                LungModelHandler.ISLMODE = IslMode;
                LungModelHandler handler = Handler();
                ParameterHandler watcher = Watcher();

                handler.ManikinType = Manikin;
                handler.Resistance = "200";
                handler.Compliance = "100";

                // Baby on the ISL gives 157 on the trachea, off the ISL 180. Adult gives 157. For
                // 100 asked on compliance, Baby gives 133.33333333333334 and Adult 20.
                StandIn.WaitFor(() => Value(watcher, "r_trachea_in") == Trachea && Value(watcher, "r_trachea_out") == Trachea && Value(watcher, "c_left_s0_a1") == Elastance);
            }
            finally
            {
                LungModelHandler.ISLMODE = wasIsl;
            }
        }

        [Fact]
        public void ResistanceTypeTakesOnlyTheKnownNames()
        {
            // Only the exact lowercase name is taken, and it sets ResitanceType to the MIXED byte.
            var handler = new LungModelHandler { ResistanceType = "mixed" };
            Assert.Equal((byte)LungModelHandler.ResistanceTypeEnum.MIXED, handler.ResitanceType);
            // "Mixed" throws, and the earlier value "mixed" is kept.
            Assert.Throws<ArgumentException>(() => handler.ResistanceType = "Mixed");
            Assert.Equal("mixed", handler.ResistanceType);
        }
    }
}
