/*
 * Turns offline-processed respiratory samples and breath boundary indices into one
 * BreathByBreathDTO per breath, each holding a list of named, unit-labelled mechanics values.
 * GetBreathByBreathData stores its inputs and the current breath number in static fields, then
 * calls the helpers in a fixed order for each breath. The helpers read those fields, store results
 * in one shared ASLBreathByBreathData, and mostly append a display entry to the current DTO's
 * Mechanics list, so the list order follows the call order. Later helpers also read fields set by
 * earlier ones, such as the breath type and pause time. DoFilterDataV1 is a separate path that
 * packs samples into a matrix and raises NewDataEvent.
 */
using AltaLor.SDK.DataModels.ASLData;
using AltaLor.SDK.DTO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils.Data_Processing
{
    /// <summary>
    /// Produces DTO data which can be used to plot results breath by breath.
    /// </summary>
    public static class BreathByBreath
    {
        /// <summary>
        /// All working state is static, so every call to GetBreathByBreathData overwrites these
        /// fields, and the helpers below read them instead of taking parameters.
        /// </summary>
        private static double _samplePeriod;
        private static List<ProcessedData> _data;
        private static ASLBreathIndices _indices;
        private static List<BreathByBreathDTO> allBreathByBreath;
        /// <summary>
        /// Index of the breath being processed, shared with every helper that reads the per-breath
        /// index lists.
        /// </summary>
        private static int _i;

        /// <summary>
        /// DTO for the breath being processed; the helpers append their display entries to its
        /// Mechanics list.
        /// </summary>
        private static BreathByBreathDTO breathByBreath;

        /// <summary>
        /// Per-breath lengths in samples, not seconds; the helpers multiply by _samplePeriod when
        /// they need time.
        /// </summary>
        private static int _inspTime;
        private static int _expTime;
        private static int _peakVolIndex;
        private static int _breathPeriod;
        private static BreathType _breathType;
        /// <summary>
        /// Sample index that ends the PEEP and AutoPEEP averaging window, set by
        /// GetTimeForPEEPCalc.
        /// </summary>
        private static int _timeForPEEPCalc;
        /// <summary>
        /// Sample count of the end-inspiratory pause from GetPauseTimeAndPplat, subtracted from the
        /// inspiration length by GetPeakFlow.
        /// </summary>
        private static int _pauseTime;
        /// <summary>
        /// Last reported breath rate; nothing here resets it, so it carries over between breaths
        /// and between calls, and GetBreathRate uses it to reject sudden jumps.
        /// </summary>
        private static double prevBreathRate;

        /// <summary>
        /// Handles DTO ready.
        /// </summary>
        public static event NewContionousDataEventHandler NewDataEvent;

        /// <summary>
        /// Ready of list which contains DTO.
        /// </summary>
        /// <param name="data">List containing result of (indices) from offline.</param>
        /// <param name="indices">Indices object created during offline processing.</param>
        /// <param name="samplePeriod">Sample period used during offline processing.</param>
        /// <returns>List containing DTO.</returns>
        public static async Task<List<BreathByBreathDTO>> GetBreathByBreathData(List<ProcessedData> data, ASLBreathIndices indices, double samplePeriod)
        {
            // Inputs go into static fields so the parameterless helpers can reach them.
            _samplePeriod = samplePeriod;
            _data = data;
            _indices = indices;
            // A fresh list on each call; it is returned on every path, empty for null indices, and
            // holding only the finished breaths if an exception ends the loop.
            allBreathByBreath = new List<BreathByBreathDTO>();
            // One object is reused for every breath, so its properties only ever hold the latest
            // breath's values; the per-breath results live in each DTO's Mechanics list.
            var breathByBreathData = new ASLBreathByBreathData();

            if (_indices == null)
            {
                return allBreathByBreath;
            }

            if (indices.EndExp.Count > 1)
            {
                Console.WriteLine($"Received {indices.EndExp.Count} breaths.");
            }

            try
            {
                // The loop is driven by EndExp, so StartInsp, StartExp, VolMax, PeakPressure and
                // the other index lists must hold at least as many entries.
                for (_i = 0; _i < _indices.EndExp.Count; _i++)
                {
                    breathByBreath = new BreathByBreathDTO();

                    //indices
                    _inspTime = _indices.StartExp[_i] - _indices.StartInsp[_i];
                    // Example: StartInsp 100, StartExp 160 and EndExp 300 give _inspTime 60,
                    // _expTime 140 and _breathPeriod 200 samples.
                    _expTime = _indices.EndExp[_i] - _indices.StartExp[_i];
                    _peakVolIndex = _indices.VolMax[_i];
                    _breathPeriod = _indices.EndExp[_i] - _indices.StartInsp[_i];


                    //data
                    var airwayPressureVals = _data.Select(x => x.AirwayPressure).ToArray();
                    // The breath's airway pressure window runs from StartInsp up to, but not
                    // including, EndExp; GetPmean and GetP01 use it.
                    var airwayPressureSubset = new double[_breathPeriod];
                    Array.Copy(airwayPressureVals, _indices.StartInsp[_i], airwayPressureSubset, 0, _breathPeriod);
                    var musclePressureVals = _data.Select(x => x.MusclePressure).ToArray();
                    var totalVolVals = _data.Select(x => x.TotalVolume).ToArray();
                    var flowVals = _data.Select(x => x.TotalFlow).ToArray();

                    // The order of calls matters: the breath type must exist before the PEEP time,
                    // the pause time before peak flow, I-time and E-time before the ratios, Vt and
                    // rate before MV, and PEEP before AutoPEEP and work of breathing.
                    _breathType = GetBreathType(musclePressureVals);
                    _timeForPEEPCalc = GetTimeForPEEPCalc(musclePressureVals);
                    _pauseTime = await GetPauseTimeAndPplat(breathByBreathData, totalVolVals, musclePressureVals, airwayPressureVals,
                        _indices.StartInsp[_i], _inspTime);
                    breathByBreathData.BreathRate = await GetBreathRate();
                    breathByBreathData.ITime = await GetITime();
                    breathByBreathData.ETime = await GetETime();
                    // Plain double division, so an E-time of zero gives Infinity, or NaN when the
                    // I-time is also zero, instead of an exception.
                    breathByBreathData.IERatio = breathByBreathData.ITime / breathByBreathData.ETime;
                    breathByBreathData.ProperIERation = await GetProperIERatio(breathByBreathData);
                    breathByBreathData.InspVt = await GetInspVt();
                    breathByBreathData.ExpVt = await GetExpVt();
                    breathByBreathData.MV = await GetMV(breathByBreathData);
                    breathByBreathData.PEEP = await GetPEEP(airwayPressureVals);
                    breathByBreathData.AutoPEEP = await GetAutoPEEP(_data.Select(x => x.Chamber1Pressure).ToArray(), _data.Select(x => x.Chamber2Pressure).ToArray(),
                        breathByBreathData.PEEP);
                    breathByBreathData.Pmean = await GetPmean(airwayPressureSubset);
                    breathByBreathData.Ppeak = await GetPpeak();
                    breathByBreathData.P_01 = await GetP01(airwayPressureSubset);
                    breathByBreathData.PeakFlow = await GetPeakFlow(flowVals);
                    breathByBreathData.TimeToTrigger = await GetTimeToTrigger();
                    breathByBreathData.TotalSysWOB = await GetTotalSysWOB(musclePressureVals, airwayPressureVals, breathByBreathData.PEEP, totalVolVals);
                    breathByBreathData.StartTime = _data[_indices.StartInsp[_i]].Time;
                    // The start time is appended last, so it is the final entry in each breath's
                    // Mechanics list.
                    breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Time", Value = _data[_indices.StartInsp[_i]].Time.ToString(), Unit = "(s)" });

                    // A breath is added only after every helper has succeeded, so a breath that
                    // fails partway is dropped.
                    allBreathByBreath.Add(breathByBreath);
                }
            }
            catch (Exception e)
            {
                // The catch sits outside the loop, so the first failing breath also stops all
                // later breaths.
                Console.WriteLine("Error Processing Breath. " + e.Message + "\n\n" + e.StackTrace);
            }
            return allBreathByBreath;
        }

        /// <summary>
        /// Looks at the muscle pressure window of _inspTime samples that starts at the patient
        /// effort index and keeps only its negative samples. No negatives gives MECHANICAL, exactly
        /// one gives SPONTANEOUS, and for more it compares twice the mean plus the sample standard
        /// deviation against zero. Example: negatives -1 and -5 have a mean of -3 and a deviation
        /// of about 2.83, and -6 + 2.83 &lt; 0 gives PATIENT_TRIGGERED.
        /// </summary>
        private static BreathType GetBreathType(double[] MusclePressure)
        {
            BreathType breathType;

            try
            {
                breathType = BreathType.MECHANICAL;

                // A negative effort index, meaning no detected effort, short-circuits to
                // MECHANICAL before any copy is made.
                if (_indices.StartPatInspEffort[_i] < 0 || !_indices.StartPatInspEffort.Any())
                {
                    return breathType = BreathType.MECHANICAL;
                }

                var inspMusclePressureSubset = new double[_inspTime];

                // If the record is shorter than the window the breath is MECHANICAL; a window that
                // starts too late to fit raises an exception in the copy, which the catch also
                // turns into MECHANICAL.
                if (MusclePressure.Length >= _inspTime)
                {
                    Array.Copy(MusclePressure, _indices.StartPatInspEffort[_i], inspMusclePressureSubset, 0, _inspTime);

                    //resize subset to contain only points below 0
                    var negativeIndex = 0;

                    for (var i = 0; i < _inspTime; i++)
                    {
                        if (inspMusclePressureSubset[i] < 0)
                        {
                            negativeIndex++;
                        }
                    }

                    // The subset keeps only the negative samples of the window.
                    inspMusclePressureSubset = inspMusclePressureSubset.Where(x => x < 0).ToArray();

                    if (inspMusclePressureSubset.Length != 0)
                    {
                        var ints = inspMusclePressureSubset.ToList();
                        var mean = ints.Average();

                        if (ints.Count < 2)
                        {
                            return breathType = BreathType.SPONTANEOUS;
                        }

                        // Sample standard deviation with the n - 1 divisor; the count of 1 was
                        // handled above, so the divisor is never zero.
                        var standardDeviation = Math.Sqrt(Math.Abs(ints.Sum(x => Math.Pow((x - mean), 2)) / (ints.Count - 1)));

                        if ((mean * 2 + standardDeviation) < 0) //95% of data lies within this range
                        {
                            return breathType = BreathType.PATIENT_TRIGGERED;
                        }

                        return breathType = BreathType.MECHANICAL;
                    }

                    return breathType = BreathType.MECHANICAL;
                }

                return breathType = BreathType.MECHANICAL;
            }
            catch (Exception e)
            {
                // Any failure here, such as an index list shorter than EndExp, falls back to
                // MECHANICAL instead of stopping the breath.
                Console.WriteLine("Exception in get breath type. Returning Mechanical by default.\n\n" + e.Message + " <<");
                return BreathType.MECHANICAL;
            }
        }

        /// <summary>
        /// Spontaneous breaths step backwards from EndExp while muscle pressure stays below -0.1
        /// and the index stays above StartExp, and return the first index that breaks either test.
        /// Example: EndExp 300 with Pmus -0.5 at 299, -0.3 at 298 and 0 at 297 returns 297. Every
        /// other breath type returns EndExp itself.
        /// </summary>
        private static int GetTimeForPEEPCalc(double[] musclePressure)
        {
            var timeForPEEPCalc = 0;
            if (_breathType == BreathType.SPONTANEOUS)
            {
                var i = _indices.EndExp[_i];
                var stopCondition = false;
                var condition1 = false;

                // The do-while decrements before testing, so even when sample 299 already passes
                // the test, the result is EndExp - 1 and not EndExp.
                do
                {
                    i -= 1;

                    if (i <= _indices.StartExp[_i])
                    {
                        stopCondition = true;
                    }
                    else
                    {
                        stopCondition = false;
                    }

                    if (musclePressure[i] < -0.1)
                    {
                        condition1 = true;
                    }
                    else
                    {
                        condition1 = false;
                    }
                } while ((!stopCondition) & (condition1));

                return timeForPEEPCalc = i;
            }
            else
            {
                return timeForPEEPCalc = _indices.EndExp[_i];
            }
        }

        /// <summary>
        /// Finds the first sample where volume rises to 95% of its inspiratory maximum, then the
        /// first later sample where muscle pressure is within 0.1 of zero, and takes the median
        /// airway pressure from there to the end of inspiration as Pplat. The pause runs from the
        /// first sample within 5% of that median to the window end. Each exit sets dataOut.Pplat
        /// and appends one Pplat entry, NaN when a step fails.
        /// </summary>
        private static async Task<int> GetPauseTimeAndPplat(ASLBreathByBreathData dataOut, double[] TotalVolume, double[] MusclePressure, double[] AirwayPressure,
            int StartInsp, int InspTime)
        {
            var pauseTime = 0;

            // InspTime + 1 samples, so the window includes the StartExp sample itself.
            var totalVolSubset = new double[InspTime + 1];

            Array.Copy(TotalVolume, StartInsp, totalVolSubset, 0, totalVolSubset.Length);

            // overMaxShiftedOne is overMax moved one place to the right and wrapped around, so
            // overMax minus overMaxShiftedOne equals 1 exactly where a sample reaches 95% and the
            // sample before it did not.
            var overMax = new int[totalVolSubset.Length];
            var overMaxShiftedOne = new int[totalVolSubset.Length];
            var maxVol = totalVolSubset.ToList().Max();
            var percentMaxVol = 0.95 * maxVol;

            // Seeds the wrapped element: the last sample's flag becomes the "previous" flag for
            // index 0.
            if (totalVolSubset[totalVolSubset.Length - 1] >= percentMaxVol)
            {
                overMax[totalVolSubset.Length - 1] = 1;
                overMaxShiftedOne[0] = 1;
            }
            else
            {
                overMax[totalVolSubset.Length - 1] = 0;
                overMaxShiftedOne[0] = 0;
            }

            for (var i = 0; i < (totalVolSubset.Length - 1); i++)
            {
                if (totalVolSubset[i] >= percentMaxVol)
                {
                    overMax[i] = 1;
                    overMaxShiftedOne[i + 1] = 1;
                }
                else
                {
                    overMax[i] = 0;
                    overMaxShiftedOne[i + 1] = 0;
                }
            }

            var pointIdx = 0;
            var foundPoint = false;

            // Takes only the first upward crossing; if every sample is at or above 95%, no
            // crossing exists and Pplat becomes NaN.
            for (var i = 0; i < overMax.Length; i++)
            {
                if ((overMax[i] - overMaxShiftedOne[i]) == 1)
                {
                    foundPoint = true;
                    pointIdx = i;
                    break;
                }
            }

            if (foundPoint)
            {
                var musclePressureSubsetSize = InspTime + 1 - pointIdx;

                var musclePressureSubset = new double[musclePressureSubsetSize];

                var musclePressureSubStartIdx = StartInsp + pointIdx;

                Array.Copy(MusclePressure, musclePressureSubStartIdx, musclePressureSubset, 0, musclePressureSubset.Length);

                var checkIdx = 0;

                foundPoint = false;

                for (var i = 0; i < musclePressureSubset.Length; i++)
                {
                    if (Math.Abs(musclePressureSubset[i]) < 0.1)
                    {
                        checkIdx = i;
                        foundPoint = true;
                        break;
                    }
                }

                if (foundPoint)
                {
                    var airwayPressureSubsetSize = musclePressureSubset.Length - checkIdx; //input subset length

                    // Two or fewer airway samples after the muscle relaxes are too few for a
                    // plateau, so Pplat is NaN and the pause is zero.
                    if (airwayPressureSubsetSize <= 2)
                    {
                        dataOut.Pplat = double.NaN;
                        breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Pplat", Value = "NaN", Unit = "(cmH2O)" });
                        return pauseTime = 0;
                    }

                    var airwayPressureSubset = new double[airwayPressureSubsetSize];

                    var airwayPressureSubStartIdx = musclePressureSubStartIdx + checkIdx;

                    Array.Copy(AirwayPressure, airwayPressureSubStartIdx, airwayPressureSubset, 0, airwayPressureSubset.Length);

                    double median = 0;

                    var SortedAirwayPressure = airwayPressureSubset.ToList();

                    SortedAirwayPressure.Sort();

                    // Even counts average the two middle values; for example, 4 values use the
                    // items at positions 2 and 1.
                    if ((SortedAirwayPressure.Count % 2) == 0)
                    {
                        median = (SortedAirwayPressure.ElementAt(SortedAirwayPressure.Count / 2) + SortedAirwayPressure.ElementAt((SortedAirwayPressure.Count - 1) / 2)) / 2;
                    }
                    else
                    {
                        median = SortedAirwayPressure.ElementAt((SortedAirwayPressure.Count - 1) / 2);
                    }
                    for (var i = 0; i < airwayPressureSubset.Length; i++)
                    {
                        checkIdx = 0;
                        foundPoint = false;
                        // The tolerance is 5% of the median itself, so a median of zero or below
                        // never matches and gives NaN.
                        if (Math.Abs(airwayPressureSubset[i] - median) < (median * 0.05))
                        {
                            checkIdx = i;
                            foundPoint = true;
                            break;
                        }
                    }

                    if (foundPoint == true)
                    {
                        dataOut.Pplat = Math.Round(median);
                        breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Pplat", Value = dataOut.Pplat.ToString(), Unit = "(cmH2O)" });
                        // Example: InspTime 60, StartInsp 100, crossing at 40, relaxation 5
                        // samples later and the first match 2 samples into the airway window put
                        // the match at sample 147, so the pause is 61 - 47 = 14 samples.
                        return pauseTime = InspTime + 1 - ((airwayPressureSubStartIdx + checkIdx) - StartInsp);
                    }

                    dataOut.Pplat = double.NaN;
                    breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Pplat", Value = "NaN", Unit = "(cmH2O)" });
                    return pauseTime = 0;
                }

                dataOut.Pplat = double.NaN;
                breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Pplat", Value = "NaN", Unit = "(cmH2O)" });
                return pauseTime = 0;
            }

            dataOut.Pplat = double.NaN;
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Pplat", Value = "NaN", Unit = "(cmH2O)" });
            return pauseTime = 0;
        }

        /// <summary>
        /// Rate is 60 divided by the breath length in seconds, rounded; 200 samples at 0.01 s make
        /// a 2 s breath and 30 BPM. Once the previous rate is above 5, a value more than 20 times
        /// it is replaced by the previous rate, and the result is capped at 150, which also catches
        /// the infinity from a zero-length breath.
        /// </summary>
        private static async Task<double> GetBreathRate()
        {
            var breathRate = (Math.Round(1 / (_breathPeriod * _samplePeriod) * 60));

            if (prevBreathRate > 5)
            {
                if (breathRate > prevBreathRate * 20)
                {
                    breathRate = prevBreathRate;
                }
            }

            breathRate = Math.Min(breathRate, 150);
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Breath Rate (total)", Value = breathRate.ToString(), Unit = "(BPM)" });
            prevBreathRate = breathRate;
            return breathRate;
        }

        private static async Task<double> GetITime()
        {
            // The display shows one decimal, but the unrounded seconds are returned and then used
            // for IERatio; 60 samples at 0.01 s give 0.6 s.
            var iTime = _inspTime * _samplePeriod;
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "I-time", Value = Math.Round(iTime, 1).ToString(), Unit = "(s)" });

            return iTime;
        }

        private static async Task<double> GetETime()
        {
            var eTime = _expTime * _samplePeriod;
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "E-time", Value = Math.Round(eTime, 1).ToString(), Unit = "(s)" });

            return eTime;
        }

        private static async Task<string> GetProperIERatio(ASLBreathByBreathData dataIn)
        {
            // The inspiratory side is fixed at 1: I-time 0.6 s and E-time 1.4 s give " 1 : 2.3".
            double newETime = dataIn.ETime / dataIn.ITime;
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "I:E", Value = " 1 : " + Math.Round(newETime, 1).ToString(), Unit = "" });

            return " 1 : " + Math.Round(newETime, 1).ToString();
        }

        private static async Task<double> GetInspVt()
        {
            // Rise in total volume from the start of inspiration to the VolMax index, rounded.
            var inspVt = Math.Round(_data[_peakVolIndex].TotalVolume - _data[_indices.StartInsp[_i]].TotalVolume);
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Inspiratory Vt", Value = inspVt.ToString(), Unit = "(mL)" });

            return inspVt;
        }

        private static async Task<double> GetExpVt()
        {
            // Volume at the start of expiration minus volume at its end, so a normal exhalation
            // gives a positive value.
            var expVt = Math.Round(_data[_indices.StartExp[_i]].TotalVolume - _data[_indices.EndExp[_i]].TotalVolume);
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Expiratory Vt", Value = expVt.ToString(), Unit = "(mL)" });

            return expVt;
        }

        private static async Task<double> GetMV(ASLBreathByBreathData breathByBreathData)
        {
            // Uses the rounded InspVt and rate: 500 mL at 30 BPM gives 15000 / 1000 = 15 L.
            var MV = Math.Round(((breathByBreathData.InspVt * breathByBreathData.BreathRate) / 1000), 2);
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "MV", Value = MV.ToString(), Unit = "(L)" });

            return MV;
        }

        private static async Task<double> GetPEEP(double[] airwayPressure)
        {
            double PEEP = 0;
            // Averages airway pressure over about 50 ms ending just before _timeForPEEPCalc; a
            // 0.025 s period gives 2 samples.
            var samples = (int)Math.Ceiling(0.05 / _samplePeriod);

            var airwayPressureSubset = new double[samples];

            var sourceIndex = _timeForPEEPCalc - samples;

            // Clamping at zero moves the window forward instead of shortening it.
            if (sourceIndex < 0)
            {
                sourceIndex = 0;
            }

            // Near the end of the record fewer samples are copied, but the array keeps its full
            // length, so the unfilled zeros are still part of the average.
            if (samples > (airwayPressure.Length - sourceIndex))
            {
                samples = airwayPressure.Length - sourceIndex;
            }

            Array.Copy(airwayPressure, sourceIndex, airwayPressureSubset, 0, samples);

            PEEP = Math.Round(airwayPressureSubset.ToList().Average());
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "PEEP", Value = PEEP.ToString(), Unit = "(cmH2O)" });

            return PEEP;
        }

        /// <summary>
        /// Uses the same 50 ms window as GetPEEP on each chamber pressure and adds the two excesses
        /// over PEEP: chamber means of 7 and 6 with PEEP 5 give 2 + 1 = 3.
        /// </summary>
        private static async Task<double> GetAutoPEEP(double[] chamber1Pressure, double[] chamber2Pressure, double PEEP)
        {
            double autoPEEP = 0;
            var samples = (int)Math.Ceiling(0.05 / _samplePeriod);
            var chamber1PressureSubset = new double[samples];

            var sourceIndex = _timeForPEEPCalc - samples;

            if (sourceIndex < 0)
            {
                sourceIndex = 0;
            }

            if (samples > (chamber1Pressure.Length - sourceIndex)) //getting error "index and lenght dont match" if we dont do this
            {
                samples = chamber1Pressure.Length - sourceIndex;
            }

            Array.Copy(chamber1Pressure, sourceIndex, chamber1PressureSubset, 0, samples);

            var ch1AutoPEEP = chamber1PressureSubset.ToList().Average() - PEEP;

            var chamber2PressureSubset = new double[samples];

            Array.Copy(chamber2Pressure, sourceIndex, chamber2PressureSubset, 0, samples);

            var ch2AutoPEEP = chamber2PressureSubset.ToList().Average() - PEEP;

            autoPEEP = Math.Round(ch1AutoPEEP + ch2AutoPEEP);
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "AutoPEEP (total)", Value = autoPEEP.ToString(), Unit = "(cmH2O)" });

            return autoPEEP;
        }

        private static async Task<double> GetPmean(double[] pressureVals)
        {
            // Mean airway pressure over the whole breath window; an empty window gives 0/0, so the
            // value is NaN.
            var pMean = (double)Math.Round(pressureVals.ToList().Sum() / pressureVals.ToList().Count());
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Pmean", Value = pMean.ToString(), Unit = "(cmH2O)" });

            return pMean;
        }

        private static async Task<double> GetPpeak()
        {
            // Airway pressure at the PeakPressure index, rounded.
            var pPeak = Math.Round(_data[_indices.PeakPressure[_i]].AirwayPressure);
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Ppeak", Value = pPeak.ToString(), Unit = "(cmH2O)" });

            return pPeak;
        }

        private static async Task<double> GetP01(double[] pressureVals)
        {
            // Offset of about 100 ms from StartInsp, rounded up to whole samples; a 0.025 s period
            // gives 4.
            var numSamples = (int)Math.Ceiling(100 / (1000 * _samplePeriod));
            // pressureVals already starts at StartInsp, so numSamples alone is the offset
            // here. When the offset is out of range, the last sample is used, or 0 for an empty
            // array.
            if (numSamples < pressureVals.Length)
            {
                var p_01 = pressureVals[numSamples];
                breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "P_0.1", Value = (Math.Round(p_01)).ToString(), Unit = "(cmH2O)" });

                // The display is rounded but the raw pressure is returned.
                return p_01;
            }
            else
            {
                if (pressureVals.Length == 0)
                {
                    var p_01 = 0;
                    breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "P_0.1", Value = p_01.ToString(), Unit = "(cmH2O)" });

                    return p_01;
                }
                else
                {
                    var p_01 = pressureVals[pressureVals.Length - 1];
                    breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "P_0.1", Value = Math.Round(p_01).ToString(), Unit = "(cmH2O)" });

                    return p_01;
                }
            }
        }

        private static async Task<double> GetPeakFlow(double[] flowVals)
        {
            // Only the flow part of inspiration is searched, without the pause; if the pause fills
            // it, 0 is returned and no Peak Flow entry is added.
            var flowSubsetSize = _inspTime - _pauseTime;

            if (flowSubsetSize > 0)
            {
                var flowSubset = new double[flowSubsetSize];
                Array.Copy(flowVals, _indices.StartInsp[_i], flowSubset, 0, flowSubsetSize);
                breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Peak Flow", Value = (Math.Round(flowSubset.ToList().Max())).ToString(), Unit = "(L/min)" });

                // The display shows L/min, while the return divides by 0.06, which is the same as
                // multiplying by 1000/60.
                return flowSubset.ToList().Max() / 0.06;
            }

            return 0;
        }

        /// <summary>
        /// Mechanical breaths report 0 under "Time to Trigger"; the others are reported under "Trig
        /// Resp Time".
        /// </summary>
        private static async Task<double> GetTimeToTrigger()
        {
            if (_breathType == BreathType.MECHANICAL)
            {
                breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Time to Trigger", Value = "0", Unit = "(ms)" });
                return 0;
            }

            // Samples from the start of patient effort to the minimum airway pressure, as seconds
            // minus half a sample: 12 samples at 0.01 s give 0.115 s, or 115 ms.
            var StartofEffortToPmin = _indices.AirwayPressureEqualsMin[_i] - _indices.StartPatInspEffort[_i];
            var timeToPmin = StartofEffortToPmin * _samplePeriod;
            timeToPmin = timeToPmin - (_samplePeriod / 2);

            // Only the displayed value is clamped at 0; the return keeps a negative time.
            if (timeToPmin < 0)
            {
                breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Trig Resp Time", Value = "0", Unit = "(ms)" });
            }
            else
            {
                breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Trig Resp Time", Value = (Math.Round(timeToPmin * 1000)).ToString(), Unit = "(ms)" });
            }
            return timeToPmin * 1000;
        }

        /// <summary>
        /// Integrates negated muscle pressure over volume, first from the effort index through the
        /// inspiration length and then from StartExp through the expiration length, each window
        /// shortened at the end of the record. Each integral is scaled by 0.098067, the factor from
        /// cmH2O·mL to mJ, and the two are summed.
        /// </summary>
        private static async Task<double> GetPatientWOB(double[] MusclePressure, double[] TotalVolume)
        {
            var samples = 0;

            if (_inspTime > (MusclePressure.Length - _indices.StartPatInspEffort[_i]))
            {
                samples = MusclePressure.Length - _indices.StartPatInspEffort[_i];
            }
            else
            {
                samples = _inspTime;
            }

            var inspMusclePressureSubset = new double[samples];
            Array.Copy(MusclePressure, _indices.StartPatInspEffort[_i], inspMusclePressureSubset, 0, samples);

            for (var i = 0; i < inspMusclePressureSubset.Length; i++)
            {
                inspMusclePressureSubset[i] = inspMusclePressureSubset[i] * -1;
            }

            var inspTotalVolumeSubset = new double[samples];
            Array.Copy(TotalVolume, _indices.StartPatInspEffort[_i], inspTotalVolumeSubset, 0, samples);

            var integral = await TrapezoidalIntegration(inspMusclePressureSubset, inspTotalVolumeSubset);
            var inspWork = integral * 0.098067;

            if (_expTime > (MusclePressure.Length - _indices.StartExp[_i]))
            {
                samples = MusclePressure.Length - _indices.StartExp[_i];
            }
            else
            {
                samples = _expTime;
            }

            var expMusclePressureSubset = new double[samples];
            Array.Copy(MusclePressure, _indices.StartExp[_i], expMusclePressureSubset, 0, samples);

            for (var i = 0; i < expMusclePressureSubset.Length; i++)
            {
                expMusclePressureSubset[i] = expMusclePressureSubset[i] * -1;
            }

            var expTotalVolumeSubset = new double[samples];
            Array.Copy(TotalVolume, _indices.StartExp[_i], expTotalVolumeSubset, 0, samples);

            integral = await TrapezoidalIntegration(expMusclePressureSubset, expTotalVolumeSubset);
            var expWork = integral * 0.098067;

            var totalWork = expWork + inspWork;
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Patient WOB", Value = (Math.Round(totalWork)).ToString(), Unit = "(mJ)" });

            return totalWork;
        }

        /// <summary>
        /// Work from airway pressure above PEEP minus muscle pressure, integrated over volume for
        /// inspiration from StartInsp and for expiration from StartExp, then scaled by 0.098067 and
        /// summed. A non-positive phase length gives zero samples and zero work for that phase.
        /// </summary>
        private static async Task<double> GetTotalSysWOB(double[] MusclePressure, double[] AirwayPressure, double PEEP, double[] TotalVolume)
        {
            var samples = 0;

            if (_inspTime > (MusclePressure.Length - _indices.StartPatInspEffort[_i]))
            {
                samples = MusclePressure.Length - _indices.StartPatInspEffort[_i];
            }
            else
            {
                if (_inspTime > 0)
                {
                    samples = _inspTime;
                }
                else
                {
                    samples = 0;
                }
            }

            var inspTotalVolumeSubset = new double[samples];
            Array.Copy(TotalVolume, _indices.StartInsp[_i], inspTotalVolumeSubset, 0, samples);

            var inspMusclePressureSubset = new double[samples];
            Array.Copy(MusclePressure, _indices.StartInsp[_i], inspMusclePressureSubset, 0, samples);

            var inspAirwayPressureSubset = new double[samples];
            Array.Copy(AirwayPressure, _indices.StartInsp[_i], inspAirwayPressureSubset, 0, samples);

            var pressureDiff = new double[samples];

            for (var i = 0; i < samples; i++)
            {
                pressureDiff[i] = inspAirwayPressureSubset[i] - PEEP - inspMusclePressureSubset[i];
            }
            var integral = await TrapezoidalIntegration(pressureDiff, inspTotalVolumeSubset);
            var inspWork = integral * 0.098067;

            if (_expTime > (MusclePressure.Length - _indices.StartExp[_i]))
            {
                samples = MusclePressure.Length - _indices.StartExp[_i];
            }
            else
            {
                if (_expTime > 0)
                {
                    samples = _expTime;
                }
                else
                {
                    samples = 0;
                }
            }

            var expTotalVolumeSubset = new double[samples];
            Array.Copy(TotalVolume, _indices.StartExp[_i], expTotalVolumeSubset, 0, samples);

            var expMusclePressureSubset = new double[samples];
            Array.Copy(MusclePressure, _indices.StartExp[_i], expMusclePressureSubset, 0, samples);

            var expAirwayPressureSubset = new double[samples];
            Array.Copy(AirwayPressure, _indices.StartExp[_i], expAirwayPressureSubset, 0, samples);

            var expPressureDiff = new double[samples];

            for (var i = 0; i < samples; i++)
            {
                expPressureDiff[i] = expAirwayPressureSubset[i] - PEEP - expMusclePressureSubset[i];
            }

            integral = await TrapezoidalIntegration(expPressureDiff, expTotalVolumeSubset);
            var expWork = integral * 0.098067;

            var totalWork = expWork + inspWork;
            breathByBreath.Mechanics.Add(new BreathByBreathInfo { Name = "Total System WOB", Value = (Math.Round(totalWork)).ToString(), Unit = "(mJ)" });

            return totalWork;
        }

        /// <summary>
        /// Trapezoid rule of Y over X, summed between neighbouring points: Y {1, 3} over X {0, 2}
        /// gives 0.5 * 4 * 2 = 4. Fewer than two points give 0, and X must be at least as long as
        /// Y.
        /// </summary>
        private static async Task<double> TrapezoidalIntegration(double[] Y, double[] X)
        {
            var integral = 0.0;

            for (var i = 1; i < Y.Length; i++)
            {
                integral += 0.5 * (Y[i] + Y[i - 1]) * (X[i] - X[i - 1]);
            }

            return integral;
        }

        /// <summary>
        /// Used during real time processing.
        /// Filters the data and fires NewDataEvent which can be lintened to for DTO.
        /// </summary>
        /// <param name="Data">Data of type List(ProcessedData).</param>
        /// <returns></returns>
        public static async Task DoFilterDataV1(List<ProcessedData> Data)
        {
            // One row per sample and 17 columns; columns 11 to 13 are never written and stay 0.
            var FilteredData = new double[Data.Count, 17];

            // An empty list returns without raising the event.
            if (Data.Count == 0)
            {
                return;
            }

            var i = 0;

            while (i < Data.Count)
            {
                FilteredData[i, 0] = Data[i].Time;
                FilteredData[i, 1] = Data[i].AirwayPressure;
                FilteredData[i, 2] = Data[i].MusclePressure;
                FilteredData[i, 3] = Data[i].VentPressure;
                FilteredData[i, 4] = Data[i].Chamber1Volume;
                FilteredData[i, 5] = Data[i].Chamber2Volume;
                FilteredData[i, 6] = Data[i].TotalVolume;
                FilteredData[i, 7] = Data[i].Chamber1Pressure;
                FilteredData[i, 8] = Data[i].Chamber2Pressure;
                FilteredData[i, 9] = Data[i].BreathFileNumber;
                FilteredData[i, 10] = Data[i].TidalVolume;
                FilteredData[i, 14] = Data[i].Chamber1Flow;
                FilteredData[i, 15] = Data[i].Chamber2Flow;
                FilteredData[i, 16] = Data[i].TotalFlow;

                i++;
            }

            if (FilteredData.Length > 0)
            {
                // The row count is cast to ushort, so more than 65535 rows wraps around to a
                // smaller number.
                OnNewData(new NewContinousDataEventArgs(FilteredData, (ushort)FilteredData.GetLength(0)));
            }
        }

        /// <summary>
        /// Provides event arguments to NewDataEvent.
        /// </summary>
        public class NewContinousDataEventArgs : EventArgs
        {
            private readonly double[,] data_array;
            private readonly ushort new_values = 0;

            /// <summary>
            /// Construct new NewContinousDataEventArgs class and set both fields.
            /// </summary>
            /// <param name="DataArray"></param>
            /// <param name="NewValues"></param>
            public NewContinousDataEventArgs(double[,] DataArray, ushort NewValues)
            {
                // Only the array reference is stored, so the handlers see the same matrix that
                // DoFilterDataV1 built.
                data_array = DataArray;
                new_values = NewValues;
            }

            /// <summary>
            /// Returns data array.
            /// </summary>
            public double[,] DataArray
            {
                get { return data_array; }
            }

            /// <summary>
            /// Returns new values.
            /// </summary>
            public ushort NewValues
            {
                get { return new_values; }
            }
        }

        /// <summary>
        /// Handler for NewDataEvent.
        /// </summary>
        public delegate void NewContionousDataEventHandler(object sender, NewContinousDataEventArgs e);

        private static void OnNewData(NewContinousDataEventArgs e)
        {
            // The event is raised with a null sender because the class is static; with no
            // subscribers nothing happens.
            NewDataEvent?.Invoke(null, e);
        }
    }
}
