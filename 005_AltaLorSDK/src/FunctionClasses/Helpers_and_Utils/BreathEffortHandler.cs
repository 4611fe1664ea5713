/*
 * Builds one breath cycle of spontaneous-breathing pressure as a list of time/pressure samples at
 * 500 per second, from ten values read from the "(spont_breath)" section through Vr3Helper. The
 * period is 60 divided by the breathing rate. It is split into inspiratory rise, hold and release,
 * a zero pause, then expiratory rise, hold and release, each lasting its percentage of the period,
 * with zeros filling whatever time is left. Three generators shape the rise and release edges
 * differently: quarter sine waves that can optionally blend into an exponential, first-order
 * exponentials, and an exponentially damped sine. The first two store the result in
 * PressureProfile and raise NewBreathProfile. All three hold the shared static mutex while
 * building, and ComputeEffort reaches the first-order generator only through a 50 ms one-shot
 * timer.
 */
using AltaLor.SDK.DataModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Timer = System.Timers.Timer;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils
{
    /// <summary>
    /// All state is static, so every caller shares one PressureProfile, one timer, one mutex and
    /// one ExponentialDecay setting.
    /// </summary>
    public static class BreathEffortHandler
    {
        #region Variables

        /// <summary>
        /// Samples per second: sample k of a profile sits at k / 500 s, so a 5 s period (12 breaths
        /// per minute) holds 2500 samples.
        /// </summary>
        private const int SAMPLE_RATE_BASE = 500;

        /// <summary>
        /// Read only by SinusoidalEffort. When true, each of its two release segments leaves the
        /// falling quarter cosine partway through and continues along an exponential decay.
        /// </summary>
        public static bool ExponentialDecay { get; set; } = false;

        /// <summary>
        /// Raised with a null sender after SinusoidalEffort or FirstOrderEffort replaces
        /// PressureProfile, including in the zero-rate case. Handlers run on the generating thread
        /// while that thread still holds mutex.
        /// </summary>
        public static event EventHandler NewBreathProfile;
        /// <summary>
        /// Replaced by a newly built list on each run rather than edited in place, and assigned
        /// only once the list is complete.
        /// </summary>
        public static List<SpontBreathData.Data> PressureProfile;
        private static List<SpontBreathData.Data> SinusoidalDecayFunction;
        /// <summary>
        /// Exponential samples for the release segment currently being built when ExponentialDecay
        /// is on. It is cleared before the expiratory release, so indexes into it count from that
        /// segment's start.
        /// </summary>
        private static List<SpontBreathData.Data> ExponentialDecayFunction;
        /// <summary>
        /// Taken by each generator for its whole run and released in a finally block. A Mutex
        /// belongs to the thread that acquired it, so WaitOne and ReleaseMutex both happen on the
        /// same thread inside each method.
        /// </summary>
        public static Mutex mutex = new Mutex();
        /// <summary>
        /// One-shot 50 ms delay between a ComputeEffort call and the FirstOrderEffort run it
        /// triggers; it is configured in the static constructor.
        /// </summary>
        private static Timer waitToWrite = new Timer(50);

        #endregion


        #region P01 Lookup Table
        /// <summary>
        /// Column headings of Pmax_Lookup: 20 P01 values from 0.5 to 10 in steps of 0.5.
        /// </summary>
        private static double[] P01_Lookup_Col = { 0.5, 1, 1.5, 2, 2.5, 3, 3.5, 4, 4.5, 5, 5.5, 6, 6.5, 7, 7.5, 8, 8.5, 9, 9.5, 10 };
        /// <summary>
        /// Row headings of Pmax_Lookup: 21 whole breathing rates from 10 to 30. FindP01 locates a
        /// row with Array.IndexOf, so only a rate exactly equal to a heading matches.
        /// </summary>
        private static double[] Rate_Lookup_Row = { 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30 };
        /// <summary>
        /// Indexed as [rate row, P01 column], 21 rows by 20 columns. For rate 10 and P01 0.5, the
        /// formula iterated in FindP01 gives 0.5 / (1 - e^-0.12) ≈ 4.42, which matches the 4.4 in
        /// the first cell.
        /// </summary>
        private static double[,] Pmax_Lookup = new double[,] {
            {4.4,  7.7,  10.1, 12.1, 13.8, 15.2, 16.4, 17.5, 18.4, 19.3, 20.1, 20.8, 21.5, 22.1, 22.7, 23.3, 23.9, 24.4, 24.9, 25.4},
            {4.1,  7.2,  9.6,  11.6, 13.2, 14.6, 15.8, 16.9, 17.9, 18.8, 19.6, 20.3, 21,   21.7, 22.3, 22.9, 23.5, 24,   24.5, 25},
            {3.8,  6.8,  9.1,  11,   12.7, 14.1, 15.3, 16.4, 17.4, 18.3, 19.1, 19.8, 10.6, 21.2, 21.9, 22.5, 23.1, 23.6, 24.1, 24.7},
            {3.6,  6.4,  8.7,  10.6, 12.2, 13.6, 14.8, 15.9, 16.9, 17.8, 18.6, 19.4, 20.1, 20.8, 21.5, 22.1, 22.7, 23.2, 23.8, 24.3},
            {3.4,  6.1,  8.3,  10.1, 11.7, 13.1, 14.3, 15.4, 16.4, 17.3, 18.2, 19,   19.7, 20.4, 21.1, 21.7, 22.3, 22.9, 23.4, 24},
            {3.2,  5.8,  7.9,  9.7,  11.3, 12.7, 13.9, 15,   16,   16.9, 17.8, 18.6, 19.3, 20,   20.7, 21.3, 21.9, 22.5, 23.1, 23.6},
            {3,    5.5,  7.6,  9.4,  10.9, 12.3, 13.5, 14.6, 15.6, 16.5, 17.4, 18.2, 19,   19.7, 20.3, 21,   21.6, 22.2, 22.8, 23.3},
            {2.9,  5.3,  7.3,  9,    10.6, 11.9, 13.1, 14.2, 15.2, 16.2, 17,   17.8, 18.6, 19.3, 20,   20.7, 21.3, 21.9, 22.5, 23},
            {2.8,  5.1,  7,    8.7,  10.2, 11.6, 12.8, 13.9, 14.9, 15.8, 16.7, 17.5, 18.3, 19,   19.7, 20.3, 21,   21.6, 22.2, 22.7},
            {2.6,  4.9,  6.8,  8.5,  9.9,  11.3, 12.5, 13.5, 14.6, 15.5, 16.4, 17.2, 17.9, 18.7, 19.4, 20,   20.7, 21.3, 21.9, 22.4},
            {2.5,  4.7,  6.6,  8.2,  9.6,  11,   12.1, 13.2, 14.2, 15.2, 16,   16.9, 17.6, 18.4, 19.1, 19.7, 20.4, 21,   21.6, 22.2},
            {2.4,  4.5,  6.3,  7.9,  9.4,  10.7, 11.9, 12.9, 13.9, 14.9, 15.7, 16.6, 17.3, 18.1, 18.8, 19.4, 20.1, 20.7, 21.3, 21.9},
            {2.3,  4.4,  6.1,  7.7,  9.1,  10.4, 11.6, 12.7, 13.6, 14.6, 15.5, 16.3, 17.1, 17.8, 18.5, 19.2, 19.8, 20.4, 21.1, 21.6},
            {2.3,  4.2,  6,    7.5,  8.9,  10.2, 11.3, 12.4, 13.4, 14.3, 15.2, 16,   16.8, 17.5, 18.2, 18.9, 19.6, 20.2, 20.8, 21.4},
            {2.2,  4.1,  5.8,  7.3,  8.7,  9.9,  11.1, 12.1, 13.1, 14,   14.9, 15.7, 16.5, 17.3, 18,   18.7, 19.3, 19.9, 20.6, 21.2},
            {2.1,  4,    5.6,  7.1,  8.5,  9.7,  10.8, 11.9, 12.9, 13.8, 14.7, 15.5, 16.3, 17,   17.7, 18.4, 19.1, 19.7, 20.3, 20.9},
            {2,    3.9,  5.5,  6.9,  8.3,  9.5,  10.6, 11.7, 12.6, 13.6, 14.4, 15.2, 16,   16.8, 17.5, 18.2, 18.8, 19.5, 20.1, 20.7},
            {2,    3.8,  5.3,  6.8,  8.1,  9.3,  10.4, 11.4, 12.4, 13.3, 14.2, 15,   15.8, 16.5, 17.3, 17.7, 18.6, 19.3, 19.9, 20.5},
            {1.9,  3.7,  5.2,  6.6,  7.9,  9.1,  10.2, 11.2, 12.2, 13.1, 14,   14.8, 15.6, 16.3, 17,   17.7, 18.4, 19,   19.7, 20.3},
            {1.9,  3.6,  5.1,  6.5,  7.7,  8.9,  10,   11,   12,   12.9, 13.8, 14.6, 15.4, 16.1, 16.8, 17.5, 18.2, 18.8, 19.5, 20.1},
            {1.8,  3.5,  5,    6.3,  7.6,  8.7,  9.8,  10.8, 11.8, 12.7, 13.6, 14.4, 15.2, 15.9, 16.6, 17.3, 18,   18.6, 19.3, 19.9}
        };


        #endregion

        /// <summary>
        /// Wires the timer once. Elapsed runs FirstOrderEffort, AutoReset false makes each Start
        /// fire a single time, and the timer stays disabled until ComputeEffort starts it.
        /// </summary>
        static BreathEffortHandler()
        {
            waitToWrite.Elapsed += StartFirstOrderEffort;
            waitToWrite.AutoReset = false;
            waitToWrite.Enabled = false;
        }

        #region Event Handlers
        private static void StartSecondOrderEffort(object sender, ElapsedEventArgs e)
        {
            SecondOrderEffort();
        }

        /// <summary>
        /// Elapsed handler for waitToWrite. With no SynchronizingObject set, System.Timers.Timer
        /// raises it on a thread-pool thread, so FirstOrderEffort runs off the thread that called
        /// ComputeEffort.
        /// </summary>
        private static void StartFirstOrderEffort(object sender, ElapsedEventArgs e)
        {
            FirstOrderEffort();
        }
        #endregion

        #region Compute Pressure Profile

        /// <summary>
        /// Compute the breath waveform using a 1st order system
        /// </summary>
        public static void ComputeEffort()
        {
            Console.WriteLine("COMPUTE EFFORT!!!!!!!");
            // Stop then Start restarts the 50 ms countdown. Several calls less than 50 ms apart
            // therefore lead to a single FirstOrderEffort run, 50 ms after the last call. This
            // method returns at once, and the new profile appears later on a pool thread.
            waitToWrite.Stop();
            waitToWrite.Start();
        }

        /// <summary>
        /// Regenerates the profile synchronously on the caller's thread using the sinusoidal
        /// shapes, unlike ComputeEffort's delayed first-order run.
        /// </summary>
        public static void UpdateBreathProfile()
        {
            SinusoidalEffort();
        }

        /// <summary>
        /// Rises follow a quarter sine from 0 to full pressure, and releases follow a quarter
        /// cosine back to 0. With ExponentialDecay set, each release follows the cosine until its
        /// slope reaches the exponential's slope, then continues along that exponential. For a
        /// positive rate the result holds exactly (int)(500 * period) samples.
        /// </summary>
        public static void SinusoidalEffort()
        {
            // Only logs the mode; the branch that actually uses ExponentialDecay comes at each
            // release segment.
            if (ExponentialDecay)
            {
                Console.WriteLine("Exponential decay on");
            }

            // Blocks until no other generator holds the mutex. The early return for a zero rate
            // still releases it through finally.
            mutex.WaitOne();
            try
            {

            // get spontaneous breath parameters from WVR3
            string sectionName = "(spont_breath)";
            // Seven of these values (the rises, holds, releases and pause) are percentages of the
            // breath period. The two pressures are magnitudes, applied negative during inspiration
            // and positive during expiration.
            double breathRate = Vr3Helper.GetDouble(sectionName, "breathing_rate");
            double rate_insp_rise = Vr3Helper.GetDouble(sectionName, "insp_rise");
            double rate_insp_hold = Vr3Helper.GetDouble(sectionName, "insp_hold");
            double insp_pressure = Vr3Helper.GetDouble(sectionName, "spont_insp_pressure");
            double rate_insp_release = Vr3Helper.GetDouble(sectionName, "insp_release");
            double pause_percent = Vr3Helper.GetDouble(sectionName, "spont_pause_percent");
            double rate_exp_rise = Vr3Helper.GetDouble(sectionName, "exp_rise");
            double rate_exp_hold = Vr3Helper.GetDouble(sectionName, "exp_hold");
            double exp_pressure = Vr3Helper.GetDouble(sectionName, "spont_exp_pressure");
            double rate_exp_release = Vr3Helper.GetDouble(sectionName, "exp_release");

            // data collects the cycle in time order. ExponentialDecayFunction is rebuilt on every
            // run.
            List<SpontBreathData.Data> data = new List<SpontBreathData.Data>();
            SinusoidalDecayFunction = new List<SpontBreathData.Data>();
            ExponentialDecayFunction = new List<SpontBreathData.Data>();

            double[] x;
            double t;
            double insp_rise;           // duration of inspiratory rise
            double insp_hold;
            double insp_release;       // Lin: duration of inspiratory release period
            double past_decay = 0;
            double exp_rise;           // Lin: duration of expiratory rise
            double exp_hold;
            double exp_release;        // Lin: duration of expiratory release period

            // A zero rate publishes 2500 zero samples and notifies listeners. A negative rate
            // reaches the array allocation with a negative length.
            if (breathRate == 0)        // no breath
            {

                x = new double[SAMPLE_RATE_BASE * 5];
                // x is left at its default zeros here, so every one of the 2500 entries has Time 0
                // as well as Pressure 0.
                foreach (var t1 in x) { data.Add(new SpontBreathData.Data { Time = t1, Pressure = 0 }); }
                PressureProfile = data;
                NewBreathProfile?.Invoke(null, EventArgs.Empty);
                return;
            }

            // time in seconds calculated from user BPM
            t = 60 / breathRate;
            // The sample count is truncated: 60 / 7 ≈ 8.571 s gives (int)4285.7 = 4285 samples, so
            // the last sample sits at 8.568 s.
            x = new double[(int)(SAMPLE_RATE_BASE * t)];
            double pastPressureVal = 0;
            // Extra seconds appended to the current release segment by the exponential switch. The
            // loop bound rereads it on every pass, so setting it mid-loop lengthens the segment
            // already being generated.
            double past_pressure_difference = 0;
            int j;
            // x[j] is the time of sample j, j / 500 seconds from the cycle start.
            for (j = 0; j < x.Length; j++) { x[j] = j / (double)SAMPLE_RATE_BASE; }

            // cum_t is the end time of the segments built so far. Each segment loop runs k up to
            // (segment + cum_t) * 500, so consecutive segments join without gaps or overlap.
            double cum_t = 0;
            
            // inspiratory rise period
            insp_rise = (double)rate_insp_rise / 100 * t;
            // A quarter period of sin(2πa·x) is 1 / (4a) = insp_rise, so the sine runs from 0 to 1
            // exactly across the segment. For example, a 1 s rise gives a = 0.25, and the sine
            // peaks at x = 1 s.
            double a = 1 / (insp_rise * 4);   //  sin needs to proceed faster than exp
            int k;
            j = 0;
            // k counts samples through the whole cycle, while j restarts at 0 for each segment so
            // every wave starts at its own time zero. The bound can be fractional: a 150.5-sample
            // bound runs k from 0 to 150, producing 151 samples.
            for (k = 0; k < (insp_rise) * SAMPLE_RATE_BASE; k++, j++)
            {
                // Samples past the end of the cycle are dropped, so percentages summing above 100
                // cut the later segments short.
                if (k < x.Length)
                {
                    // Negated so that inspiration runs from 0 down to -insp_pressure.
                    double p = -insp_pressure * (Math.Sin(2 * Math.PI * a * x[j]));
                    data.Add(new SpontBreathData.Data { Time = x[k], Pressure = p });
                }
            }
            cum_t = cum_t + insp_rise;

            // inspiratory hold period
            insp_hold = (double)rate_insp_hold / 100 * t;
            // k carries on from where the rise stopped, and the hold keeps -insp_pressure until
            // cum_t + insp_hold seconds.
            for (; k < (insp_hold + cum_t) * SAMPLE_RATE_BASE; k++)
            {
                if (k < x.Length)
                {
                    data.Add(new SpontBreathData.Data { Time = x[k], Pressure = -insp_pressure});
                }
            }
            // pastPressureVal takes the sample at index 51 (0.102 s into the cycle), or the last
            // sample when fewer than 52 exist. It feeds rcTime in both exponential releases.
            if (data.Count < 52)
            {
                pastPressureVal = data[data.Count - 1].Pressure;
            }
            else { pastPressureVal = data[51].Pressure; }
            // inspiratory release period
            cum_t += insp_hold;
            insp_release = (double)rate_insp_release / 100.0 * t;
            // With a = 1 / (4 · insp_release), sin(2πa·x + π/2) is a cosine falling from 1 at x =
            // 0 to 0 at x = insp_release. This brings the pressure back from -insp_pressure to 0.
            a = 1 / (insp_release * 4);
            bool exponential_on = false;
            int exponential_index = 0;
            // j restarts so the release wave is evaluated from its own time zero, while k keeps
            // the cycle position.
            j = 0;
            if (ExponentialDecay == false)
            {
                for (; k < (insp_release + cum_t) * SAMPLE_RATE_BASE; k++, j++)
                {
                    if (k < x.Length)
                    {
                        double p = -insp_pressure * (Math.Sin(2 * Math.PI * a * x[j] + Math.PI / 2));
                        data.Add(new SpontBreathData.Data { Time = x[k], Pressure = p });
                    }
                }
            }
            else
            {
                // Sinusoidal Decay Function
                double rcTime = 10 / (60 / insp_release + pastPressureVal / 2);

                // rcTime is 10 / (60 / insp_release + pastPressureVal / 2). For example, a 1 s
                // release with pastPressureVal -5 gives 10 / (60 - 2.5) ≈ 0.174 s.
                // past_pressure_difference is 0 until the switch, so the bound starts as a plain
                // release segment.
                for (; k < (insp_release + cum_t + past_pressure_difference) * SAMPLE_RATE_BASE; k++, j++)
                {
                    if (k < x.Length)
                    {
                        // return a wave: y = sin(x + pi/2)
                        double sineDatapoint = -insp_pressure * Math.Sin(2 * Math.PI * a * x[j] + Math.PI / 2);
                        // Each pass appends one exponential sample, so ExponentialDecayFunction[n]
                        // holds the decay n samples into this segment.
                        double expDatapoint = -insp_pressure * Math.Exp(-x[j] / rcTime);
                        ExponentialDecayFunction.Add(new SpontBreathData.Data { Time = x[k], Pressure = expDatapoint });
                        // Slopes of both curves at this sample. For a positive insp_pressure, the
                        // cosine's slope is 0 at the segment start and grows, while the
                        // exponential's slope is largest at the start and shrinks.
                        double sineFirstDerivative = -insp_pressure * Math.Cos(2 * Math.PI * a * x[j] + Math.PI / 2) * 2 * Math.PI * a;
                        double expFirstDerivate = -insp_pressure * ((-1/rcTime) * Math.Exp(-(x[j] / rcTime)));
                        if (!exponential_on)
                        {
                            // Switches once the cosine rises at least as steeply as the
                            // exponential. After that, exponential_on keeps every later sample of
                            // the segment on the exponential.
                            if (sineFirstDerivative >= expFirstDerivate)
                            {
                                exponential_on = true;

                                // find the index in ExponentialDecayFunction where the exponential passes the sine
                                SpontBreathData.Data exponentialPoint = ExponentialDecayFunction.FirstOrDefault(point => point.Pressure > sineDatapoint);

                                // When no exponential sample so far lies above the current cosine
                                // value, exponential_index stays 0 and the output restarts the
                                // exponential from its first sample.
                                if (exponentialPoint != null)
                                {
                                    // FindIndex matches by pressure, which gives the position of
                                    // that same first qualifying sample. For example, a switch at
                                    // j = 200 with a match at index 120 adds (200 - 120) / 500 =
                                    // 0.16 s to the segment.
                                    exponential_index = ExponentialDecayFunction.FindIndex(point => point.Pressure == exponentialPoint.Pressure);

                                    // At the point where equation switches, extend the period by the skipped part of the exponential
                                    past_pressure_difference = (j - exponential_index) / (float)SAMPLE_RATE_BASE;
                                    past_decay = exponential_index;
                                } else
                                {
                                    Console.WriteLine("Error finding point where exp > sine");
                                }

                                // This sample already takes the exponential value. From here on,
                                // exponential_index advances by one per sample, just as j does.
                                data.Add(new SpontBreathData.Data { Time = x[k], Pressure = ExponentialDecayFunction[exponential_index].Pressure });
                                exponential_index = exponential_index + 1;
                            }
                            else
                            {
                                data.Add(new SpontBreathData.Data { Time = x[k], Pressure = sineDatapoint });
                            }
                        }
                        else
                        { // follow the exponential function in the array until we hit release
                            // The index stays inside the list: it started at or below j, and each
                            // pass both appends one entry and advances the index by one.
                            data.Add(new SpontBreathData.Data { Time = x[k], Pressure = ExponentialDecayFunction[exponential_index].Pressure });
                            exponential_index = exponential_index + 1;
                        }
                    }
                }
            }
            // cum_t includes the extension, so the pause starts where the lengthened release
            // actually ended.
            cum_t = cum_t + insp_release + past_pressure_difference;

            // end inspiratory release period

            // pause percent
            double pause_time = (double)pause_percent / 100 * t;
            // The pause writes zeros for pause_percent of the period.
            for (; k < (pause_time + cum_t) * SAMPLE_RATE_BASE; k++)
            {
                if (k < x.Length)
                {
                    data.Add(new SpontBreathData.Data { Time = x[k], Pressure = 0 });
                }
            }
            cum_t = cum_t + pause_time;
            // end pause percent

            // expiratory rise period
            exp_rise = (double)rate_exp_rise / 100 * t;
            // Same quarter-sine rise as in inspiration, but positive, running from 0 to
            // exp_pressure. A zero-percent segment adds no samples because k has already reached
            // its bound, so its infinite a is never evaluated.
            a = 1 / (exp_rise * 4);
            j = 0;
            for (; k < (exp_rise + cum_t) * SAMPLE_RATE_BASE; k++, j++)
            {
                if (k < x.Length)
                {
                    double p = exp_pressure * Math.Sin(2 * Math.PI * a * x[j]);
                    data.Add(new SpontBreathData.Data { Time = x[k], Pressure = p });
                }
            }
            cum_t = cum_t + exp_rise;
            // end expiratory rise period

            // expiratory hold period
            exp_hold = (double)rate_exp_hold / 100 * t;
            // Holds exp_pressure until cum_t + exp_hold seconds.
            for (; k < (exp_hold + cum_t) * SAMPLE_RATE_BASE; k++)
            {
                if (k < x.Length)
                {
                    data.Add(new SpontBreathData.Data { Time = x[k], Pressure = exp_pressure });
                }
            }
            cum_t = cum_t + exp_hold;
            // end expiratory hold period

            // expiratory release period
            exp_release = (double)rate_exp_release / 100 * t;
            a = 1 / (exp_release * 4);
            // Resets the switch state, the index into the exponential list and j, so the
            // expiratory release is handled independently of the inspiratory one.
            exponential_on = false;
            exponential_index = 0;
            j = 0;
            if (ExponentialDecay == false)
            {
                for (; k < (exp_release + cum_t) * SAMPLE_RATE_BASE; k++, j++)
                {
                    if (k < x.Length)
                    {
                        var p = exp_pressure * (Math.Sin(2 * Math.PI * a * x[j] + Math.PI / 2));
                        data.Add(new SpontBreathData.Data { Time = x[k], Pressure = p });
                    }
                }
            }
            else
            {
                // Sinusoidal Decay Function
                double rcTime = 10 / (60 / exp_release + pastPressureVal / 2);

                // rcTime here uses exp_release but the same inspiratory pastPressureVal. Clearing
                // the list and the extension lets the indexes and the loop bound start fresh for
                // this segment.
                past_decay = 0;
                past_pressure_difference = 0;
                ExponentialDecayFunction.Clear();

                for (; k < (exp_release + cum_t + past_pressure_difference) * SAMPLE_RATE_BASE; k++, j++)
                {
                    if (k < x.Length)
                    {
                        // return a wave: y = sin(x + pi/2)
                        double sineDatapoint = exp_pressure * Math.Sin(2 * Math.PI * a * x[j] + Math.PI / 2);
                        // Positive exponential decay from exp_pressure toward 0.
                        double expDatapoint = exp_pressure * Math.Exp(-x[j] / rcTime);
                        ExponentialDecayFunction.Add(new SpontBreathData.Data { Time = x[k], Pressure = expDatapoint });
                        // For a positive exp_pressure both slopes are negative. The cosine's slope
                        // starts at 0 and steepens, while the exponential's starts steepest and
                        // flattens.
                        double sineFirstDerivative = exp_pressure * Math.Cos(2 * Math.PI * a * x[j] + Math.PI / 2) * 2 * Math.PI * a;
                        double expFirstDerivate = exp_pressure * (-1 / rcTime) * Math.Exp(-(x[j] / rcTime));
                        if (!exponential_on)
                        {
                            // Switches once the cosine falls at least as steeply as the
                            // exponential, then continues from the first exponential sample below
                            // the current cosine value.
                            if (sineFirstDerivative <= expFirstDerivate) {
                                exponential_on = true;

                                // find the index in ExponentialDecayFunction where the exponential passes the sine
                                SpontBreathData.Data exponentialPoint = ExponentialDecayFunction.FirstOrDefault(point => point.Pressure < sineDatapoint);

                                // As in inspiration, a missing match leaves exponential_index at
                                // 0.
                                if (exponentialPoint != null)
                                {
                                    exponential_index = ExponentialDecayFunction.FindIndex(point => point.Pressure == exponentialPoint.Pressure);

                                    // At the point where equation switches, extend the period by the skipped part of the exponential
                                    past_pressure_difference = (j - exponential_index) / (float)SAMPLE_RATE_BASE;
                                    past_decay = exponential_index;
                                } else
                                {
                                    Console.WriteLine("Error finding point where exp > sine");
                                }

                                data.Add(new SpontBreathData.Data { Time = x[k], Pressure = ExponentialDecayFunction[exponential_index].Pressure });
                                exponential_index = exponential_index + 1;
                            }
                            else
                            {
                                data.Add(new SpontBreathData.Data { Time = x[k], Pressure = sineDatapoint });
                            }
                        }
                        else
                        { // follow the exponential function in the array until we hit release
                            data.Add(new SpontBreathData.Data { Time = x[k], Pressure = ExponentialDecayFunction[exponential_index].Pressure });
                            exponential_index = exponential_index + 1;
                        }
                    }
                }
            }
            // Zero-fills to the end of the cycle, so data ends with exactly x.Length samples.
            for (; k < x.Length; k++, j++)
            {
                if (k < x.Length)
                {
                    data.Add(new SpontBreathData.Data { Time = x[k], Pressure = 0 });
                }
            }

            var newDataArray = data;

            // Assigned only after the list is complete, so handlers of NewBreathProfile that read
            // PressureProfile see the whole cycle.
            PressureProfile = data;
            NewBreathProfile?.Invoke(null, EventArgs.Empty);

            // The same list goes to UpdateBreathFile while the mutex is still held.
            UpdateBreathFile(newDataArray);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Compute the breath waveform using a 1st order system
        /// </summary>
        public static void FirstOrderEffort()
        {
            // Runs from the waitToWrite timer on a pool thread, or when called directly. It reads
            // the same ten values and builds the same segment layout as SinusoidalEffort, but with
            // exponential edges.
            mutex.WaitOne();
            try
            {

            // get spontaneous breath parameters from WVR3
            string sectionName = "(spont_breath)";
            double breathRate = Vr3Helper.GetDouble(sectionName, "breathing_rate");
            double rate_insp_rise = Vr3Helper.GetDouble(sectionName, "insp_rise");
            double rate_insp_hold = Vr3Helper.GetDouble(sectionName, "insp_hold");
            double insp_pressure = Vr3Helper.GetDouble(sectionName, "spont_insp_pressure");
            double rate_insp_release = Vr3Helper.GetDouble(sectionName, "insp_release");
            double pause_percent = Vr3Helper.GetDouble(sectionName, "spont_pause_percent");
            double rate_exp_rise = Vr3Helper.GetDouble(sectionName, "exp_rise");
            double rate_exp_hold = Vr3Helper.GetDouble(sectionName, "exp_hold");
            double exp_pressure = Vr3Helper.GetDouble(sectionName, "spont_exp_pressure");
            double rate_exp_release = Vr3Helper.GetDouble(sectionName, "exp_release");

            List<SpontBreathData.Data> data = new List<SpontBreathData.Data>();

            double[] x;
            double insp_rise;       // duration of inspiratory rise
            // Holds the last pressure written by the rise and hold, and is used to clamp the
            // inspiratory release. -1000 leaves the clamp without effect when both earlier
            // segments are empty.
            double threshold = -1000; // initial value
            double t;
            double insp_release;    // duration of inspiratory release
            double log_insp_release;
            int i;
            double y;
            double cum_t;
            double insp_hold;
            double exp_rise;
            double lin_exp_rise;
            double exp_hold;
            double exp_release;     // duration of expiratory release
            double log_release;
            int index;

            if (breathRate == 0)        // no breath
            {

                x = new double[SAMPLE_RATE_BASE * 5];
                foreach (var t1 in x) { data.Add(new SpontBreathData.Data { Time = t1, Pressure = 0 }); }
                PressureProfile = data;
                NewBreathProfile?.Invoke(null, EventArgs.Empty);
                return;
            }

            // time in seconds calculated from user BPM
            t = 60 / breathRate;
            x = new double[(int)(SAMPLE_RATE_BASE * t)];
            // Each exponential's time constant is its segment length divided by 10. By the end of
            // a segment the curve has covered all but e^-10 ≈ 0.0045 % of its swing.
            int time_constant = 10;
            for (i = 0; i < x.Length; i++) { x[i] = i / (double)SAMPLE_RATE_BASE; }

            cum_t = 0;
            // rising period
            insp_rise = (double)rate_insp_rise / 100 * t;
            // For example, a 1 s rise gives τ = 0.1 s. y = (e^(-x/0.1) - 1) · P is 0 at x = 0,
            // about -0.63·P at 0.1 s, and -P(1 - e^-10) at 1 s.
            double lin_insp_rise = insp_rise / time_constant;
            index = 0;
            for (i = 0; i < (insp_rise) * SAMPLE_RATE_BASE; i++, index++)
            {
                if (i < x.Length)
                {
                    y = (Math.Exp(-x[index] / lin_insp_rise) - 1) * insp_pressure;
                    threshold = y;
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = y });
                }
            }

            Console.WriteLine("Done with rise. Last pressure was " + threshold.ToString());

            // inspiratory hold
            cum_t = cum_t + insp_rise;
            insp_hold = (double)rate_insp_hold / 100 * t;
            for (; i < (insp_hold + cum_t) * SAMPLE_RATE_BASE; i++)
            {
                if (i < x.Length)
                {
                    // After a non-empty hold, threshold equals -insp_pressure.
                    threshold = -insp_pressure;
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = -insp_pressure });
                }
            }

            //inspiratory release
            Console.WriteLine("insp release");
            cum_t += insp_hold;
            insp_release = (double)rate_insp_release / 100 * t;
            log_insp_release = insp_release / time_constant;
            index = 0;
            for (; i < (insp_release + cum_t) * SAMPLE_RATE_BASE; i++, index++)
            {
                if (i < x.Length)
                {
                    // Starts at -insp_pressure and decays toward 0. For a positive insp_pressure
                    // the value never drops below -insp_pressure, so the clamp only matters when
                    // the hold adds no samples. In that case threshold is the rise's last value,
                    // slightly above -P, and the first release samples are raised to it.
                    y = -(Math.Exp(-x[index] / log_insp_release)) * insp_pressure;
                    if (y < threshold)
                    {
                        y = threshold;
                    }

                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = y });
                }
            }

            // pause percentage
            cum_t += insp_release;
            // Zeros for pause_percent of the period.
            double pause_time = (double)pause_percent / 100 * t;
            for (; i < (pause_time + cum_t) * SAMPLE_RATE_BASE; i++)
            {
                if (i < x.Length)
                {
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = 0 });
                }
            }

            // exhalation rise
            cum_t += pause_time;
            exp_rise = (double)rate_exp_rise / 100 * t;
            lin_exp_rise = exp_rise / time_constant;
            index = 0;
            for (; i < (exp_rise + cum_t) * SAMPLE_RATE_BASE; i++, index++)
            {
                if (i < x.Length)
                {
                    // Mirror of the inspiratory rise, climbing from 0 toward +exp_pressure with τ
                    // = exp_rise / 10.
                    y = (1 - Math.Exp(-x[index] / lin_exp_rise)) * exp_pressure;
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = y });
                }
            }

            //exhalation hold
            cum_t += exp_rise;
            exp_hold = (double)rate_exp_hold / 100 * t;
            for (; i < (exp_hold + cum_t) * SAMPLE_RATE_BASE; i++)
            {
                if (i < x.Length)
                {
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = exp_pressure });
                }
            }

            // exhalation release
            cum_t += exp_hold;
            exp_release = (double)rate_exp_release / 100 * t;
            log_release = exp_release / time_constant;
            index = 0;
            for (; i < (exp_release + cum_t) * SAMPLE_RATE_BASE; i++, index++)
            {
                if (i < x.Length)
                {
                    // Decays from exp_pressure toward 0 with τ = exp_release / 10. Unlike the
                    // inspiratory release, it has no clamp.
                    y = Math.Exp(-x[index] / log_release) * exp_pressure;
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = y });
                }
            }

            // return 0 for rest of period
            for (; i < x.Length; i++, index++)
            {
                if (i < x.Length)
                {
                    // Zero-fills the rest, so the list ends with exactly x.Length entries.
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = 0 });
                }
            }

            var newDataArray = data;

            // Published only after it is complete, and the same list then goes to UpdateBreathFile
            // under the mutex.
            PressureProfile = data;
            NewBreathProfile?.Invoke(null, EventArgs.Empty);

            UpdateBreathFile(newDataArray);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Compute the breath waveform using a 2nd order system assuming underdamped
        /// </summary>
        public static void SecondOrderEffort()
        {
            // Each rise and release uses the shape e^(-x/τ) · sin(ωx + φ) / sin φ, with τ =
            // segment / 10, ω = 1 and φ = atan(ωτ). The list is handed only to UpdateBreathFile;
            // PressureProfile is not set and NewBreathProfile is not raised.
            mutex.WaitOne();
            try
            {

            // get spontaneous breath parameters from WVR3
            string sectionName = "(spont_breath)";
            double breathRate       = Vr3Helper.GetDouble(sectionName, "breathing_rate");
            double rate_insp_rise   = Vr3Helper.GetDouble(sectionName, "insp_rise");
            double rate_insp_hold   = Vr3Helper.GetDouble(sectionName, "insp_hold");
            double insp_pressure    = Vr3Helper.GetDouble(sectionName, "spont_insp_pressure");
            double rate_insp_release= Vr3Helper.GetDouble(sectionName, "insp_release");
            double pause_percent    = Vr3Helper.GetDouble(sectionName, "spont_pause_percent");
            double rate_exp_rise    = Vr3Helper.GetDouble(sectionName, "exp_rise");
            double rate_exp_hold    = Vr3Helper.GetDouble(sectionName, "exp_hold");
            double exp_pressure     = Vr3Helper.GetDouble(sectionName, "spont_exp_pressure");
            double rate_exp_release = Vr3Helper.GetDouble(sectionName, "exp_release");

            List<SpontBreathData.Data> data = new List<SpontBreathData.Data>();

            double[] x;
            double cum_t;
            double t;
            double insp_rise;  // duration of inspiratory rise
            double time_param;
            double phi;
            double y;
            double exp_hold;
            double exp_rise;   // duration of expiratory rise
            double exp_release;// duration of expiratory release
            int j;
            int i;
            double omega = 1;  // omega is a tunable parameter to shape the the wave form
            // Segment length divided by time_const gives τ, as in FirstOrderEffort.
            int time_const = 10;
            if (breathRate == 0 ){       // no breath
                
                x = new double[SAMPLE_RATE_BASE * 5];
                foreach (var t1 in x) { data.Add(new SpontBreathData.Data { Time = t1, Pressure = 0 }); }
                // This is the only generator that writes the zero profile when the rate is zero.
                UpdateBreathFile(data);
                return; 
            }

            // duration time in seconds calculated from user BPM
            t = 60 / breathRate;
            x = new double[(int)(SAMPLE_RATE_BASE * t)];
            for (i = 0; i < x.Length; i++) { x[i] = i / (double)SAMPLE_RATE_BASE; }

            cum_t = 0;
            insp_rise = (double) rate_insp_rise / 100  * t;
            time_param = insp_rise / time_const;
            // Dividing by sin φ makes the shape exactly 1 at x = 0, so rises start at 0 and
            // releases start at full pressure. For example, a 1 s segment gives τ = 0.1 and φ ≈
            // 0.0997, and at x = 0.1 s the shape is e^-1 · sin(0.1997) / sin(0.0997) ≈ 0.368 ·
            // 0.1984 / 0.0995 ≈ 0.73.
            phi = Math.Atan(omega * time_param);  // phase angle      
            j = 0;
            for (i = 0; i < (insp_rise) * SAMPLE_RATE_BASE; i++, j++ )
                if (i < x.Length) {
                    // Shape minus 1, times insp_pressure: 0 at the start, moving toward
                    // -insp_pressure as the shape decays.
                    y = ( Math.Exp( -x[j] / time_param) * Math.Sin(omega * x[j] + phi) / Math.Sin(phi) - 1) * insp_pressure;                          
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = y });
                }

            cum_t = cum_t + insp_rise;
            double insp_hold = (double)rate_insp_hold / 100 * t;
            for (; i < (insp_hold + cum_t) * SAMPLE_RATE_BASE; i++)
            {
                if (i < x.Length)
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = -insp_pressure } );
            }

            cum_t = cum_t + insp_hold;
            double insp_release = (double)rate_insp_release / 100 * t;
            time_param = insp_release / time_const;
            phi = Math.Atan(omega * time_param);  // phase angle                   
            j = 0;
            for (; i < (insp_release + cum_t) * SAMPLE_RATE_BASE; i++, j++)
                if (i < x.Length) {
                    // Negated shape, starting at -insp_pressure and moving toward 0.
                    y = -(Math.Exp(-x[j] / time_param) * Math.Sin(omega * x[j] + phi) / Math.Sin(phi)) * insp_pressure;          
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = y });
                }

            cum_t = cum_t + insp_release;
            double pause_time = (double)pause_percent / 100 * t; 
            for (; i < (pause_time + cum_t) * SAMPLE_RATE_BASE; i++)
            {
                if (i < x.Length)
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = 0});                    
            }

            cum_t = cum_t + pause_time;
            exp_rise = (double)rate_exp_rise / 100 * t;
            time_param = exp_rise / time_const;
            phi = Math.Atan(omega * time_param);  // phase angle      
            j = 0;
            for (; i < (exp_rise + cum_t) * SAMPLE_RATE_BASE; i++, j++)             
                if (i < x.Length) {
                    // One minus the shape, rising from 0 toward exp_pressure.
                    y = (1 - Math.Exp( -x[j] / time_param) * Math.Sin(omega * x[j] + phi) / Math.Sin(phi)) * exp_pressure;
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = y});
                }

            cum_t = cum_t + exp_rise;
            exp_hold = (double)rate_exp_hold / 100 * t;
            for (; i < (exp_hold + cum_t) * SAMPLE_RATE_BASE; i++)
            {
                if (i < x.Length)
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = exp_pressure });
            }

            //exp release
            cum_t = cum_t + exp_hold;
            exp_release = (double)rate_exp_release / 100 * t;
            time_param = exp_release / time_const;
            phi = Math.Atan(omega * time_param);  // phase angle                   
            j = 0;
            for (; i < (exp_release + cum_t) * SAMPLE_RATE_BASE; i++, j++)
                if (i < x.Length) {
                    // Shape times exp_pressure, falling from exp_pressure toward 0.
                    y = Math.Exp( -x[j] / time_param) * Math.Sin(omega * x[j] + phi) / Math.Sin(phi) * exp_pressure;                          
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = y });
                }
            
            // remaining time return 0.0
            for (; i < x.Length; i++, j++)            
                if (i < x.Length)                
                    data.Add(new SpontBreathData.Data { Time = x[i], Pressure = 0 });                                       

            // The only output of this method, written while the mutex is still held.
            UpdateBreathFile(data);
            }
            finally
            {
                mutex.ReleaseMutex();
            }
        }
        #endregion

        #region Writers

        private static void UpdateBreathFile(List<SpontBreathData.Data> profile)
        {
        }

        #endregion

        /// <summary>
        /// First picks the rate's row in Pmax_Lookup and brackets the target pressure between two
        /// columns, interpolating a starting guess. It then steps P01 by 0.001 until P01 / (1 -
        /// e^(-0.1 · (rate + 4 · P01) / 10)), rounded to two decimals, equals the target pressure.
        /// </summary>
        private static double FindP01(double breathRate, double pressure)
        {
            double P01 = 0;
            double lastP01 = 0;
            double p01Guess = 0;
            double guessP01 = 0;

            int rateInd = Array.IndexOf(Rate_Lookup_Row, breathRate);
            Console.WriteLine($"Row is {rateInd}");

            // Find bracket
            for (int j = 0; j < Pmax_Lookup.GetLength(1); j++) {
                // Stops at the first column whose value reaches the target. An exact match returns
                // that column's P01 immediately.
                if (Pmax_Lookup[rateInd, j] >= pressure) {
                    Console.WriteLine($"{Pmax_Lookup[rateInd, j]} is greater than or equal to {pressure}");
                    // If exact match occurs then return
                    if (Pmax_Lookup[rateInd,j] == pressure) {
                        Console.WriteLine("Found exact insp pressure");
                        return P01 = P01_Lookup_Col[j];
                    } else {
                        lastP01 = P01_Lookup_Col[j];
                        p01Guess = P01_Lookup_Col[j-1];
                        double pressureRemaining = pressure - Pmax_Lookup[rateInd, j-1];
                        double valueRange = Pmax_Lookup[rateInd,j] - Pmax_Lookup[rateInd,j-1];
                        // Linear interpolation between the previous and current columns. For
                        // example, at rate 12 (row 2), pressure 10 lies between 9.1 (P01 1.5) and
                        // 11 (P01 2), so the guess is 0.9 / 1.9 · 0.5 + 1.5 ≈ 1.737.
                        guessP01 = (pressureRemaining/valueRange) * (lastP01 - p01Guess) + p01Guess;
                        Console.WriteLine($"P 0.1 is between {lastP01} and {p01Guess}");
                        Console.WriteLine($"First point to try is {guessP01}");
                        
                        break;
                    }
                }
            }

            // Step towards the target pressure
            P01 = guessP01;
            // If no column reaches the target, guessP01 is still 0 and stepping starts from P01 =
            // 0.
            double iteratedPressure = 0;
            double step = 0.001;
            // The loop ends only when the two-decimal rounding lands exactly on the target, moving
            // in fixed 0.001 steps in whichever direction narrows the gap.
            while (Math.Round(iteratedPressure, 2) != pressure) {
                Console.WriteLine($"Trying p0.1 = {P01}");
                // For example, rate 12 and P01 1.737 give 0.1 · (12 + 6.948) / 10 ≈ 0.1895, 1 -
                // e^-0.1895 ≈ 0.1726, and 1.737 / 0.1726 ≈ 10.06. That is above 10, so P01 drops
                // by 0.001.
                iteratedPressure = P01 / (1 - (Math.Exp(-(0.1 * (breathRate + (4 * P01))) / 10)));
                Console.WriteLine($"Result was {iteratedPressure}");
                if (iteratedPressure < pressure) {
                    P01 = P01 + step;
                }
                else if (iteratedPressure > pressure) {
                    P01 = P01 - step;
                }

            }
            return P01;
        }
    }
}
