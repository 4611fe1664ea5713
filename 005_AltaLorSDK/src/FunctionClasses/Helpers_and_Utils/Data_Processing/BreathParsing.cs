/*
 * Finds breath boundaries in a sampled volume trace and, from them, timing landmarks of each
 * breath in the airway and muscle pressure traces. ThresholdExtremaDetector turns the volume
 * series into alternating maximum and minimum indices. FastParseBreath uses it only to count
 * cycles into the static lists. GetBreathIndices pairs each minimum with the maximum that follows
 * it and runs the Find steps in a fixed order, since later steps read lists that earlier ones
 * filled in the shared ASLBreathIndices. BuildIndex then trims every list to one entry per
 * complete breath, and HandleData runs the breath-by-breath calculation behind a static mutex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.PipeLines;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing
{
    public static class BreathParsing
    {
        /// <summary>
        /// Both lists are public and static, and FastParseBreath clears and refills them on every
        /// call, so they hold only the most recent call's result and every caller sees the same
        /// lists.
        /// </summary>
        public static List<int> MinimumVolIndices = new List<int>();
        public static List<int> MaximumVolIndices = new List<int>();

        /// <summary>
        /// Writes straight into the caller's RawData objects. When the first sample has Time 0 its
        /// volume is forced, and at the end of a simulation the last sample's volume is forced too.
        /// The cycle count is the number of detected minima less one: minima at 3 indices give 2
        /// cycles, and no minima give -1. The returned task is already complete.
        /// </summary>
        public static Task<int> FastParseBreath(List<RawData> buffer, double BreathStartVolThreshold, double ExpStartVolumeThreshold, bool _endOfSim)
        {
            int Cycles = 0;

            if (buffer[0].Time == 0)
            {
                if (buffer[0].TotalVolume < 0) //sometimes Total volume is decreased to negative values. This is not allowed
                {
                    buffer[0].TotalVolume = 0;
                }
                // Raising the first sample lets index 0 act as the first maximum. With
                // BreathStartVolThreshold 50 and ExpStartVolThreshold 30 the sample becomes 51. A
                // next sample of 10 lies 41 below it, more than 30, so the detector records a
                // maximum at index 0.
                buffer[0].TotalVolume = BreathStartVolThreshold + 1;
            }

            // At end of simulation the same override is applied to the last element of this buffer, as
            // the existing comment notes.
            if (_endOfSim)
            {
                if (buffer[buffer.Count - 1].TotalVolume < 0) //sometimes Total volume is decreased to negative values. This is not allowed
                {
                    buffer[buffer.Count - 1].TotalVolume = 0;
                }
                buffer[buffer.Count - 1].TotalVolume = BreathStartVolThreshold + 1;  // need this to make sure the last breath appears in indices
            }

            MinimumVolIndices.Clear();
            MaximumVolIndices.Clear();
            // The detector appends its results to the static lists that were just cleared.
            ThresholdExtremaDetector(buffer.Select(x => x.TotalVolume).ToArray(), BreathStartVolThreshold, ExpStartVolumeThreshold, MinimumVolIndices, MaximumVolIndices);

            Cycles = MinimumVolIndices.Count - 1;

            return Task.FromResult(Cycles);
        }

        /// <summary>
        /// Uses the breath indices to find and create a object (list(datastream)) of specific values
        /// </summary>
        /// <param name="processedData">output of process data (all values are in the appopriate scale)</param>
        /// <param name="BreathStartVolThreshold">Minimum volume of a breath</param>
        /// <param name="ExpStartVolumeThreshold">Expiratory start volume threshold</param>
        /// <param name="EffortStartThreshold">Muscle pressure threshold for the start of a patient effort</param>
        /// <param name="lastPoint">Marks the last sample as a breath boundary</param>
        /// <param name="samplePeriod">Sample period of the data</param>
        /// <returns></returns>
        public async static Task<ASLBreathIndices> GetBreathIndices(
                    List<ProcessedData> processedData,
                    double BreathStartVolThreshold,
                    double ExpStartVolumeThreshold,
                    double EffortStartThreshold,
                    bool lastPoint,
                    double samplePeriod)
        {
            ASLBreathIndices Indices = new ASLBreathIndices();
            List<int> MinVolIndices = new List<int>();
            List<int> MaxVolIndices = new List<int>();
            int loopCount = 0;
            // The same forcing as in FastParseBreath is applied, again writing into the caller's
            // ProcessedData objects, before the volume series is read.
            if (processedData.ElementAt(0).Time == 0)
            {
                processedData.ElementAt(0).TotalVolume = BreathStartVolThreshold + 1;
            }

            if (lastPoint)
            {
                processedData.ElementAt(processedData.Count() - 1).TotalVolume = BreathStartVolThreshold + 1;
            }

            ThresholdExtremaDetector(processedData.Select(x => x.TotalVolume).ToArray(), BreathStartVolThreshold, ExpStartVolumeThreshold, MinVolIndices, MaxVolIndices);

            // The detector alternates and starts with a maximum, so MaxVolIndices holds as many
            // entries as MinVolIndices or one more. When the counts are equal, the last sample is
            // appended as a closing maximum, so from here on there is exactly one more maximum
            // than minimum.
            if (!(MinVolIndices.Count() < MaxVolIndices.Count()))
            {
                MaxVolIndices.Add(processedData.Count() - 1);
            }

            // Without its final maximum the copy has as many entries as MinVolIndices, so
            // loopCount equals the number of minima. With maxima [0, 40, 90, 140] and minima [20,
            // 70, 120], loopCount is 3.
            List<int> PrevMaxVolIndices = new List<int>(MaxVolIndices);
            PrevMaxVolIndices.RemoveAt(MaxVolIndices.Count() - 1);
            loopCount = Math.Max(PrevMaxVolIndices.Count(), MinVolIndices.Count());
            // Dropping the leading maximum makes MaxVolIndices[i] the maximum after
            // MinVolIndices[i]: in the example, 20 pairs with 40, 70 with 90 and 120 with 140.
            MaxVolIndices.RemoveAt(0);

            // The arrays are taken after the forcing, so every step sees the raised first and last
            // volumes.
            double[] totalVol = processedData.Select(x => x.TotalVolume).ToArray();
            double[] airwayPressure = processedData.Select(x => x.AirwayPressure).ToArray();
            double[] musclePressure = processedData.Select(x => x.MusclePressure).ToArray();

            // Keep this order. StartExp feeds the peak-pressure step, and StartInsp feeds the
            // effort-start step. The effort starts feed the PEEP, minimum-pressure and effort-end
            // steps, and the PEEP indices feed the minimum-pressure step.
            await FindStartInspIndices(Indices, MinVolIndices, MaxVolIndices, totalVol, samplePeriod, BreathStartVolThreshold);
            await FindStartExhalationIndices(Indices, MinVolIndices, MaxVolIndices, totalVol, samplePeriod, ExpStartVolumeThreshold, loopCount);
            await FindPeakPressureIndices(Indices, MinVolIndices, airwayPressure, samplePeriod, loopCount); //airway
            await FindStartPatientInspEffortIndices(Indices, MaxVolIndices, musclePressure, EffortStartThreshold, samplePeriod, loopCount); //muscle
            await FindAirwayPressureEqualsPEEP(Indices, MaxVolIndices, airwayPressure, loopCount); //airway
            await FindAirwayPressureMinimumIndices(Indices, airwayPressure, loopCount); //airway
            await FindEndPatientInspEffortIndices(Indices, musclePressure, EffortStartThreshold, loopCount); //muscle

            ASLBreathIndices completedIndices = BuildIndex(Indices, MinVolIndices, MaxVolIndices);
            return completedIndices;
        }

        /// <summary>
        /// Search state of ThresholdExtremaDetector, flipped after each recorded extremum.
        /// </summary>
        private enum LookingFor
        {
            Min = 0,
            Max = 1
        }

        /// <summary>
        /// Walks the volume series once, starting in search of a maximum. Between samples,
        /// lastDetectedPeak carries a running peak and lastDetectedVal a running trough. A maximum
        /// is recorded once the volume falls more than ExpStartVolumeThreshold below the peak. A
        /// minimum is recorded once the volume rises more than BreathStartVolumeThreshold above the
        /// trough, and each recording flips the search. Results are appended to the given lists,
        /// which are not cleared here.
        /// </summary>
        public static void ThresholdExtremaDetector(double[] TotalVolume, double BreathStartVolumeThreshold, double ExpStartVolumeThreshold, List<int> MinVolIndices, List<int> MaxVolIndices)
        {
            double lastDetectedPeak = TotalVolume[0];
            double lastDetectedVal = TotalVolume[0];
            double MaxVal = 0;
            double MinVal = 0;
            LookingFor LF = LookingFor.Max;

            int minIndex = 0;
            int maxIndex = 0;
            bool Detected = false;
            bool minDetected = false;
            bool maxDetected = false;

            for (int i = 0; i < TotalVolume.Length; i++)
            {
                // The running trough is lowered only by a sample below it by at most 20; a larger
                // single-sample drop leaves the trough where it was.
                if (lastDetectedVal <= TotalVolume[i] || Math.Abs(lastDetectedVal - TotalVolume[i]) > 20)
                {
                    MinVal = lastDetectedVal;
                    minDetected = false;
                }
                else
                {
                    MinVal = TotalVolume[i];
                    minIndex = i;
                    minDetected = true;
                }

                // The running peak is raised only by a sample at or above it by less than 20.
                if (TotalVolume[i] >= lastDetectedPeak && Math.Abs(lastDetectedPeak - TotalVolume[i]) < 20)
                {
                    MaxVal = TotalVolume[i];
                    maxIndex = i;
                    maxDetected = true;
                }
                else
                {
                    MaxVal = lastDetectedPeak;
                    maxDetected = false;
                }


                if (LF == LookingFor.Max)
                {
                    // Need to have these here as being a breath is contingent on a decrease in the value i.e. exhalation or
                    // inhalation is defined by an upwards or downwards deflection
                    if ((lastDetectedPeak - TotalVolume[i]) > ExpStartVolumeThreshold)
                    {
                        Detected = true;
                        // maxIndex is the last sample that raised the running peak. With a
                        // non-negative threshold, a detected drop means the current sample is
                        // below the peak, so maxIndex is the entry recorded.
                        if (maxDetected)
                        {
                            MaxVolIndices.Add(i);
                        }
                        else
                        {
                            MaxVolIndices.Add(maxIndex);
                        }

                    }
                    else
                    {
                        Detected = false;

                    }

                }
                else if (LF == LookingFor.Min)
                {
                    // Need to have these here as being a breath is contingent on an increase in the value i.e. exhalation or
                    // inhalation is defined by an upward or downward deflection
                    if (BreathStartVolumeThreshold < (TotalVolume[i] - lastDetectedVal))
                    {
                        Detected = true;
                        // minIndex is the last sample that lowered the running trough and is used
                        // in the same way as maxIndex for maxima.
                        if (minDetected)
                        {
                            MinVolIndices.Add(i);
                        }
                        else
                        {
                            MinVolIndices.Add(minIndex);
                        }

                    }
                    else
                    {
                        Detected = false;
                    }
                }

                // On a detection the trackers trade roles: the search for the opposite extremum
                // starts with the peak seeded from this sample's trough value and the trough
                // seeded from its peak value.
                if (Detected)
                {
                    lastDetectedPeak = MinVal;
                    lastDetectedVal = MaxVal;
                    LF = (LF == LookingFor.Max) ? LF = LookingFor.Min : LF = LookingFor.Max;
                    Detected = false;
                }
                else
                {
                    lastDetectedPeak = MaxVal;
                    lastDetectedVal = MinVal;
                }
            }
        }

        /// <summary>
        /// Returns the start positions of runs of at least width consecutive values strictly above
        /// threshold. A run is recorded only when a value at or below threshold ends it, so a run
        /// that reaches the array end is never returned. With threshold 0, width 2 and values [1,
        /// 1, 0, 1], the first entry is 0. All callers here read only element 0.
        /// </summary>
        private static int[] FindThresholdIndices(double[] inputArray, double threshold, int width)
        {
            int[] returnArray;
            List<int> BreachIndices = new List<int>();
            int BreachStartIndex = 0;
            int sequentialBreach = 0;

            for (int index = 0; index < inputArray.Count(); index++)
            {
                if (inputArray[index] > threshold)
                {
                    if (sequentialBreach > 0)
                    {
                        sequentialBreach++;
                    }
                    else
                    {
                        BreachStartIndex = index;
                        sequentialBreach = 1;
                    }

                }
                else
                {
                    if (sequentialBreach >= width)
                    {
                        BreachIndices.Add(BreachStartIndex);
                    }
                    else
                    {
                        sequentialBreach = 0;
                    }

                }
            }

            returnArray = BreachIndices.ToArray();

            return returnArray;
        }

        /// <summary>
        /// For each of the first min(minima, maxima) breaths, bounds a volume segment that starts
        /// at the minimum and picks the inspiration start inside it by slope. It appends one
        /// StartInsp per breath.
        /// </summary>
        private static Task FindStartInspIndices(ASLBreathIndices Indices, List<int> VolMinIndices, List<int> VolMaxIndices, double[] TotalVolume, double SamplePeriod, double BreathStartVolThreshold)
        {
            double MinVolDiff;
            int lastPtToCalc;
            int LoopCounter = VolMinIndices.Count();
            if (VolMaxIndices.Count() < VolMinIndices.Count())
            {
                LoopCounter = VolMaxIndices.Count();
            }

            //Calculation start insp indices for subset
            for (int i = 0; i < LoopCounter; i++)
            {

                // The baseline is the volume at the minimum, raised to 0 when negative.
                MinVolDiff = TotalVolume[VolMinIndices[i]];
                if (MinVolDiff < 0)
                {
                    MinVolDiff = 0;
                }

                // The walk stops at the first sample above baseline + BreathStartVolThreshold or
                // at the paired maximum, whichever comes first.
                lastPtToCalc = VolMinIndices[i] + 1;

                //check that the subset value stays within the upper threshold limit
                //which is a percent above the start of the breath
                while ((lastPtToCalc < VolMaxIndices[i]) && (TotalVolume[lastPtToCalc] <= (MinVolDiff + BreathStartVolThreshold)))
                {
                    lastPtToCalc += 1;
                }

                //Selecting subset
                int getLastPtCnt = lastPtToCalc - VolMinIndices[i] + 1;
                // The segment includes both ends: a minimum at 100 and lastPtToCalc 112 give 13
                // samples.
                double[] tmpArray = new double[getLastPtCnt];

                //Calulating derivatives
                Array.Copy(TotalVolume, VolMinIndices[i], tmpArray, 0, getLastPtCnt);

                double period = SamplePeriod;
                double last = tmpArray[0];
                double[] kak = new double[getLastPtCnt];
                // kak[0] is always 0 because last equals tmpArray[0].
                kak[0] = (tmpArray[0] - last) / period;
                for (int j = 1; j < tmpArray.Count(); j++)
                {
                    kak[j] = (tmpArray[j] - tmpArray[j - 1]) / period;
                }

                // After reversing, index k stands for sample lastPtToCalc - k, so the search
                // counts backward from the crossing. Negating turns "above -8.33" into a slope
                // below 8.33 per time unit of SamplePeriod.
                Array.Reverse(kak);

                for (int j = 0; j < kak.Count(); j++)
                {
                    kak[j] *= -1;
                }

                int[] KakIndices = FindThresholdIndices(kak, -8.33, 5);
                if (KakIndices.Length != 0)
                {
                    // With lastPtToCalc 112 and a first qualifying run at k = 4, StartInsp is 108.
                    // Without a run the minimum itself is stored.
                    Indices.StartInsp.Add(lastPtToCalc - KakIndices[0]);
                }
                else
                {
                    Indices.StartInsp.Add(VolMinIndices[i]);
                }
            }
            return Task.FromResult(0);
        }

        private static Task FindStartExhalationIndices
        (
            ASLBreathIndices Indices,
            List<int> VolMinIndices,
            List<int> VolMaxIndices,
            double[] TotalVolume,
            double SamplePeriod,
            double ExpiratoryStartVolThreshold,
            int loopCounter
        )
        {
            // The appended 0 gives VolMinIndices[i + 1] a value for the last breath. With that
            // bound the walk cannot advance, so the last segment starts at its maximum and spans
            // two samples before clamping. The entry is removed again before returning.
            VolMinIndices.Add(0);
            double threshold;
            int lastPtToCalc;

            for (int i = 0; i < loopCounter; i++)
            {
                threshold = TotalVolume[VolMaxIndices[i]];
                lastPtToCalc = VolMaxIndices[i] + 1;

                // Walks forward from the maximum while the volume stays within
                // ExpiratoryStartVolThreshold of the peak value, stopping at the next minimum.
                while ((lastPtToCalc < VolMinIndices[i + 1]) && (TotalVolume[lastPtToCalc] >= (threshold - ExpiratoryStartVolThreshold)))
                {
                    lastPtToCalc += 1;
                }

                int getLastPtCnt = lastPtToCalc - VolMaxIndices[i] + 1;

                // Clamps the length so the copy does not read past the end of the trace.
                if ((TotalVolume.Length - VolMaxIndices[i]) < getLastPtCnt)
                {
                    getLastPtCnt = TotalVolume.Length - VolMaxIndices[i];
                }

                double[] tmpArray = new double[getLastPtCnt];
                Array.Copy(TotalVolume, VolMaxIndices[i], tmpArray, 0, getLastPtCnt);

                double Per = SamplePeriod;
                double last = tmpArray[0];

                double[] kak = new double[getLastPtCnt];
                kak[0] = (tmpArray[0] - last) / Per;

                for (int j = 1; j < tmpArray.Count(); j++)
                {
                    kak[j] = (tmpArray[j] - tmpArray[j - 1]) / Per;
                }

                Array.Reverse(kak);

                // Halves ep until 1 + ep rounds to 1 in double arithmetic, then negates it, giving
                // a tiny negative threshold. In these reversed, un-negated slopes, a value above
                // it means the volume is not falling beyond rounding.
                double ep = 1;
                do
                {
                    ep = ep / 2;
                }
                while ((double)(1 + ep) != 1);
                ep *= -1;

                int[] KakIndices = FindThresholdIndices(kak, ep, 5);

                if (KakIndices.Length != 0)
                {
                    // KakIndices[0] counts samples back from lastPtToCalc, as in
                    // FindStartInspIndices; without a run the maximum itself is stored.
                    Indices.StartExp.Add(lastPtToCalc - KakIndices[0]);
                }
                else
                {
                    Indices.StartExp.Add(VolMaxIndices[i]);
                }
            }
            VolMinIndices.RemoveAt(VolMinIndices.Count - 1);
            return Task.FromResult(0);
        }

        /// <summary>
        /// For each breath, searches airway pressure from the volume minimum up to, but not
        /// including, StartExp. It reads Indices.StartExp, so it must run after
        /// FindStartExhalationIndices.
        /// </summary>
        private static Task FindPeakPressureIndices(ASLBreathIndices Indices, List<int> VolMinIndices, double[] AirwayPressure, double SamplePeriod, int loopCounter)
        {
            List<int> StartExpIndices = Indices.StartExp;
            for (int i = 0; i < loopCounter; i++)
            {
                int braIndLen = StartExpIndices[i] - VolMinIndices[i];

                // A StartExp before its minimum adds no PeakPressure entry for that breath.
                if (braIndLen < 0)
                {
                    continue;
                }

                double[] tmpArray = new double[braIndLen];
                Array.Copy(AirwayPressure, VolMinIndices[i], tmpArray, 0, braIndLen);

                double period = SamplePeriod;
                double last = tmpArray[0];
                double[] derivativeAsArray = new double[braIndLen];
                derivativeAsArray[0] = (tmpArray[0] - last) / period;

                for (int j = 1; j < tmpArray.Count(); j++)
                {
                    derivativeAsArray[j] = (tmpArray[j] - tmpArray[j - 1]) / period;
                }

                Array.Reverse(derivativeAsArray);
                // The slopes are reversed but not negated, so a run here is at least 5 samples of
                // pressure rising faster than 0.1 per time unit, counted back from StartExp.
                int[] KakIndices = FindThresholdIndices(derivativeAsArray, 0.1, 5);

                double maxPressure = tmpArray.Max();
                int indexOfMaxPres = tmpArray.ToList().IndexOf(maxPressure);
                int step;

                if (KakIndices.Length == 0)
                {
                    step = 0;
                }
                else
                {
                    step = KakIndices[0];
                }

                // The earlier of two candidates is kept: StartExp minus the run offset, or the
                // first sample with the highest pressure, which wins ties. Without a run, step is
                // 0 and the highest-pressure sample always wins, since it lies before StartExp.
                // Example: minimum 200, StartExp 260, highest pressure at 230, run offset 40: 220
                // is earlier, so 220 is stored.
                if (StartExpIndices[i] - step < VolMinIndices[i] + indexOfMaxPres)
                {
                    Indices.PeakPressure.Add(StartExpIndices[i] - KakIndices[0]);
                }
                else
                {
                    Indices.PeakPressure.Add(VolMinIndices[i] + indexOfMaxPres);
                }
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// For each breath, steps backward from StartInsp one sample per pass and inspects a
        /// muscle-pressure window starting at that point. It reads Indices.StartInsp, so it runs
        /// after FindStartInspIndices. It adds one StartPatInspEffort and one PatientEffortDetected
        /// entry per breath.
        /// </summary>
        public static Task FindStartPatientInspEffortIndices(ASLBreathIndices Indices, List<int> VolMaxIndices, double[] MusclePressure, double EffortStartThreshold, double SamplePeriod, int loopCounter)
        {
            List<int> StartInspIndices = Indices.StartInsp;

            // looklength is 0.1 time units in samples, rounded: SamplePeriod 0.02 gives 5, so
            // windows are 6 samples long.
            int looklength = Convert.ToInt32(0.1 / SamplePeriod);
            int PatientPresInd;

            for (int i = 0; i < loopCounter; i++)
            {
                int tmp_start = StartInspIndices[i];

                bool stoploop = true;
                bool startBelow = false;
                bool diffAbove = false;
                bool stopint = false;
                bool stopWCond = true;
                bool endcond = true;
                bool maxcond = true;
                bool startbelowcond = true;
                bool adventcond = true;
                bool stopcond = false;
                bool newcond = false;

                PatientPresInd = 0;

                do
                {
                    stoploop = true;

                    // The point moves back before the first window is taken, so the first window
                    // starts one sample before StartInsp.
                    tmp_start -= 1;

                    // VolMaxIndices was shifted in GetBreathIndices, so this compares against the
                    // maximum that follows breath i's minimum.
                    maxcond = tmp_start > VolMaxIndices[i];

                    int LastLook = looklength + 1;
                    // Near the end of the trace the window shrinks to the samples left, and
                    // stopint is set.
                    if (MusclePressure.Length - tmp_start < LastLook)
                    {
                        stopint = true;
                        LastLook = MusclePressure.Length - tmp_start;
                    }

                    double[] window_part = new double[LastLook];

                    // check for erros
                    if (tmp_start < 0) tmp_start = 0;

                    Array.Copy(MusclePressure, tmp_start, window_part, 0,
                        (LastLook <= MusclePressure.Length - tmp_start) ? LastLook : MusclePressure.Length - tmp_start);

                    // lastdat is the second-to-last window sample. The derivative step below reads
                    // new_window[1] and der[1], so it needs a window of at least three samples.
                    int lastdat = window_part.Length - 2;

                    if (window_part[lastdat] < EffortStartThreshold)
                    {
                        startBelow = true;
                    }
                    else
                    {
                        startBelow = false;
                    }

                    if (window_part[lastdat] - window_part[0] < EffortStartThreshold)
                    {
                        diffAbove = true;
                    }
                    else
                    {
                        diffAbove = false;
                    }

                    // Put together, adventcond = maxcond && (stopint || (startBelow &&
                    // diffAbove)). The walk goes on only while the point lies past
                    // VolMaxIndices[i] and either the window is clipped, or its second-to-last
                    // value is below EffortStartThreshold and rises from the window start by less
                    // than it.
                    stopWCond = startBelow && diffAbove;

                    endcond = stopWCond || stopint;
                    startbelowcond = stopint || startBelow;

                    stopcond = stoploop && !(endcond);
                    adventcond = maxcond && startbelowcond && !(stopcond);

                    if (adventcond)
                    {
                        stoploop = endcond;
                    }
                    else
                    {
                        // The pass that ends the walk sets newcond. It is true only when the
                        // window is not clipped and the below-and-flat test failed, and only then
                        // is an effort reported.
                        newcond = stopcond;

                        if (newcond)
                        {
                            // Drops the window's first sample and takes a second derivative with
                            // unit spacing; its first lowest entry marks the effort start inside
                            // the shortened window.
                            int new_size = window_part.Length - 1;
                            double[] new_window = new double[new_size];

                            Array.Copy(window_part, 1, new_window, 0, new_size);

                            double per = 1;
                            // last reduces to new_window[1], so der[0] is 0. last2 extends the
                            // final step, which makes der[new_size - 1] the last one-sample
                            // difference.
                            double last = new_window[1] - new_window[0] + new_window[0];
                            double last2 = new_window[new_size - 1] - new_window[new_size - 2] + new_window[new_size - 1];

                            double[] der = new double[new_size];
                            // Central differences scaled by 1 / (2 * per), computed in floating point.
                            der[0] = (1.0 / (2 * per)) * (new_window[1] - last);
                            der[new_size - 1] = (1.0 / (2 * per)) * (last2 - new_window[new_size - 2]);

                            for (int q = 1; q < new_size - 1; q++)
                            {
                                der[q] = (1.0 / (2 * per)) * (new_window[q + 1] - new_window[q - 1]);
                            }

                            double[] derder1 = new double[der.Length];
                            // The second derivative pads with 0 at both ends, giving derder1[0] =
                            // der[1] / 2 and derder1[new_size - 1] = -der[new_size - 2] / 2.
                            last = 0;
                            last2 = 0;
                            derder1[0] = (1.0 / (2 * per)) * (der[1] - last);
                            derder1[new_size - 1] = (1.0 / (2 * per)) * (last2 - der[new_size - 2]);

                            for (int q = 1; q < new_size - 1; q++)
                            {
                                derder1[q] = (1.0 / (2 * per)) * (der[q + 1] - der[q - 1]);
                            }

                            double minimum = derder1.Min();

                            int minimalinde = derder1.ToList().IndexOf(minimum);
                            PatientPresInd = minimalinde;
                        }
                        else
                        {
                            PatientPresInd = LastLook - 1;
                        }
                    }

                } while (adventcond);

                if (newcond)
                {
                    // The + 1 undoes the dropped window_part[0]: a lowest entry at position 2 with
                    // tmp_start 300 gives 303.
                    Indices.StartPatInspEffort.Add(PatientPresInd + 1 + tmp_start);

                    Indices.PatientEffortDetected.Add(true);
                }
                else
                {
                    // Without a detected effort, the effort start is set to the breath's StartInsp
                    // and flagged false.
                    Indices.StartPatInspEffort.Add(StartInspIndices[i]);
                    Indices.PatientEffortDetected.Add(false);
                }
            }

            return Task.FromResult(0);
        }

        /// <summary>
        /// Reads StartPatInspEffort[i + 1] when that entry exists.
        /// A breath without detected effort, or without a following entry, gets -1.
        /// </summary>
        private static Task FindEndPatientInspEffortIndices(ASLBreathIndices Indices, double[] MusclePressure, double EffortStartThreshold, int loopCounter)
        {
            List<int> StartPatientEffortIndices = Indices.StartPatInspEffort;
            for (int i = 0; i < loopCounter; i++)
            {
                // A following effort start of 0 is also treated as having no following entry.
                if (Indices.PatientEffortDetected[i] && i + 1 < StartPatientEffortIndices.Count && StartPatientEffortIndices[i + 1] != 0)
                {
                    // The window runs from this effort start to the next one and is clipped at the
                    // end of the trace. The walk below starts from its first lowest sample.
                    int len = StartPatientEffortIndices[i + 1] - StartPatientEffortIndices[i];

                    if (len > (MusclePressure.Length - StartPatientEffortIndices[i]))
                    {
                        len = MusclePressure.Length - StartPatientEffortIndices[i];
                    }

                    double[] tmp = new double[len];
                    Array.Copy(MusclePressure, StartPatientEffortIndices[i], tmp, 0, len);
                    double minForZero = tmp.Min();
                    int minIndFromZero = tmp.ToList().IndexOf(minForZero);
                    int start = minIndFromZero + StartPatientEffortIndices[i];

                    double peak = Double.NegativeInfinity;

                    bool stloop = true;
                    // The walk advances before it tests, so the result is at least one past the
                    // minimum. It stops at the next effort start, at the first non-negative
                    // pressure, or at a pressure below the last value that exceeded
                    // EffortStartThreshold on an earlier step. The stopping sample itself is
                    // stored.
                    while (stloop)
                    {
                        start++;
                        if (start >= StartPatientEffortIndices[i + 1] || MusclePressure[start] >= 0 || MusclePressure[start] < peak)
                        {
                            stloop = false;
                        }

                        if (MusclePressure[start] > EffortStartThreshold)
                        {
                            peak = MusclePressure[start];
                        }
                    }
                    Indices.EndPatientInspEffort.Add(start);
                }
                else
                {
                    Indices.EndPatientInspEffort.Add(-1);
                }
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// For each breath, walks back from VolMaxIndices[i] toward the effort start while airway
        /// pressure stays above its value at the effort start. The do-while always moves at least
        /// one sample. Example: maximum 100, effort start 80, pressures above p[80] at 96 to 99 and
        /// not above it at 95: the result is 95.
        /// </summary>
        private static Task FindAirwayPressureEqualsPEEP(ASLBreathIndices Indices, List<int> VolMaxIndices, double[] AirwayPressure, int loopCounter)
        {
            int ind;
            List<int> StartPatientEffortIndices = Indices.StartPatInspEffort;
            for (int i = 0; i < loopCounter; i++)
            {
                ind = VolMaxIndices[i];
                bool cond;
                do
                {
                    ind--;
                    cond = ind > StartPatientEffortIndices[i] && AirwayPressure[StartPatientEffortIndices[i]] < AirwayPressure[ind];
                } while (cond);

                Indices.AirwayPressureEqualsPEEP.Add(ind);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Same walk as the Task overload, but the effort starts are passed in as an array instead
        /// of read from Indices, and it runs synchronously.
        /// </summary>
        public static void FindAirwayPressureEqualsPEEP(ASLBreathIndices Indices, int[] VolMaxIndices, int[] StartPatientEffortIndices, double[] AirwayPressure, int loopCounter)
        {
            int ind;

            for (int i = 0; i < loopCounter; i++)
            {
                ind = VolMaxIndices[i];

                bool cond;
                do
                {
                    ind--;
                    cond = ind > StartPatientEffortIndices[i] && AirwayPressure[StartPatientEffortIndices[i]] < AirwayPressure[ind];
                } while (cond);

                Indices.AirwayPressureEqualsPEEP.Add(ind);
            }
        }

        private static Task FindAirwayPressureMinimumIndices(ASLBreathIndices Indices, double[] AirwayPressure, int loopCounter)
        {
            List<int> StartPatientEffortIndices = Indices.StartPatInspEffort;
            List<int> AwayPEEPIndx = Indices.AirwayPressureEqualsPEEP;
            for (int i = 0; i < loopCounter; i++)
            {
                // The window runs from the effort start, inclusive, to the PEEP index, exclusive.
                // Effort start 80, PEEP 95 and lowest pressure at 87 give ControlSize 15 and ind
                // 7, so 87 is stored. An empty or reversed window stores the effort start.
                int ControlSize = AwayPEEPIndx[i] - StartPatientEffortIndices[i];
                int ind = 0;
                if (ControlSize > 0)
                {
                    double[] ControlSub = new double[ControlSize];
                    Array.Copy(AirwayPressure, StartPatientEffortIndices[i], ControlSub, 0, ControlSize);
                    double minimum = ControlSub.Min();
                    ind = ControlSub.ToList().IndexOf(minimum);
                }
                Indices.AirwayPressureEqualsMin.Add(ind + StartPatientEffortIndices[i]);
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// N minima give N - 1 breaths. EndExp comes from the next breath's StartInsp, so the last
        /// StartInsp is used only as an end. Example: 4 minima give 3 breaths, and StartInsp[3]
        /// becomes EndExp of breath 2.
        /// </summary>
        private static ASLBreathIndices BuildIndex(ASLBreathIndices Indices, List<int> VolMinIndices, List<int> VolMaxIndices)
        {
            ASLBreathIndices completedIndices = new ASLBreathIndices();
            for (int i = 0; i < (VolMinIndices.Count - 1); i++)
            {
                completedIndices.StartPatInspEffort.Add(Indices.StartPatInspEffort[i]);
                completedIndices.PatientEffortDetected.Add(Indices.PatientEffortDetected[i]);
                completedIndices.StartInsp.Add(Indices.StartInsp[i]);
                completedIndices.VolMax.Add(VolMaxIndices[i]);
                completedIndices.StartExp.Add(Indices.StartExp[i]);
                completedIndices.EndExp.Add(Indices.StartInsp[i + 1]);
                completedIndices.AirwayPressureEqualsMin.Add(Indices.AirwayPressureEqualsMin[i]);
                completedIndices.AirwayPressureEqualsPEEP.Add(Indices.AirwayPressureEqualsPEEP[i]);
                completedIndices.EndPatientInspEffort.Add(Indices.EndPatientInspEffort[i]);
                completedIndices.PeakPressure.Add(Indices.PeakPressure[i]);
            }

            return completedIndices;
        }

        /// <summary>
        /// One static mutex is shared by every caller; HandleData holds it for the whole
        /// filter-and-calculate step.
        /// </summary>
        public static Mutex DataMutex = new Mutex();

        /// <summary>
        /// Purpose : Handle calulations for breath by breath data
        /// </summary>
        /// <param name="processedData">Process data bulk - All values</param>
        /// <param name="indices">Link to data memeber in the indices</param>
        /// <returns>true on completion, false when the filtering or the breath-by-breath step throws</returns>
        public static async Task<bool> HandleData(ASLProcessedData processedData, ASLBreathIndices indices, List<VarsForAnalysis> varsForAnalysis)
        {
            // Nothing is awaited while the mutex is held, so ReleaseMutex runs on the thread that
            // called WaitOne, as Mutex requires. Adding an await inside the try could move the
            // release to another thread.
            DataMutex.WaitOne();
            try
            {
                // Null data or an empty varsForAnalysis skips the work and still returns true. The
                // sample period comes from the last entry of varsForAnalysis.
                if ((processedData != null) && (processedData.Data != null) && (varsForAnalysis != null) && (varsForAnalysis.Count > 0))
                {
                    BreathByBreath.DoFilterDataV1(processedData.Data);
                    BreathByBreath.GetBreathByBreathData(processedData.Data,
                                                            indices,
                                                            varsForAnalysis[varsForAnalysis.Count() - 1].SamplePeriod);
                }
            }
            catch (Exception)
            {
                // The finally block releases the mutex before false is returned.
                return false;
            }
            finally
            {
                DataMutex.ReleaseMutex();
            }
            return true;
        }
    }
}
