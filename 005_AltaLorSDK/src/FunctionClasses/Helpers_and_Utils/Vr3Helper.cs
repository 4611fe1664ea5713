/*
 * Keeps an in-memory VR3 configuration, made of modules of named string variables loaded from file
 * at type initialization. It writes that configuration out through VR3Handler.WriteFull when
 * ASLControl reports a suitable state. The Set overloads convert values to invariant-culture
 * strings and all end in Set(VariableData, string), and each change calls UpdateVR3 unless a
 * BeginSet/EndSet batch defers it to EndSet. Uploads are limited twice: a lock timer about one
 * breath long turns further requests into a single pending upload, and UploadVR3 skips attempts
 * within 1200 ms of the previous one. The same timer advances stepped changes one step per period,
 * and AdjustIductance recomputes use_inductance_flag before every write.
 */
using ASLFileHandler;
using AltaLor.SDK.Handlers.Models;
using AltaLor.SDK.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;


namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils
{
    public static class Vr3Helper
    {
        /// <summary>
        /// Loaded by the static constructor; every getter and setter indexes its Modules and
        /// Variables dictionaries by string key.
        /// </summary>
        public static VR3ConfigHandler VR3Handler = new VR3ConfigHandler();
        /// <summary>
        /// Raised with a null sender only after a write in the CONNECTED, SIMULATING or PAUSED
        /// state; early returns from UploadVR3 do not raise it.
        /// </summary>
        public static event EventHandler VR3Uploaded;

        /// <summary>
        /// While this timer is enabled, UpdateVR3 does not upload and only sets lock_subscription;
        /// each unlocked UpdateVR3 resets its interval from the breathing rate.
        /// </summary>
        private static System.Timers.Timer lock_timer = new System.Timers.Timer(2500);
        /// <summary>
        /// Pending-upload flag, set by UpdateVR3 during the lock and consumed by
        /// UploadVR3AfterLock.
        /// </summary>
        private static bool lock_subscription = false;

        /// <summary>
        /// Rows follow inertanceLookupTableCompliances and columns follow
        /// inertanceLookupTableResitances; AdjustIductance interpolates inside this grid.
        /// </summary>
        private static readonly double[,] inertanceLookupTable = {{ 90, 10, 6, 2.9, 0.8, 0.1 },
                                                                { 20, 3.4, 7, 0.5, 0.05, 0.015 },
                                                                { 4.9, 1.5, 0.4, 0.09, 0.024, 0.004 },
                                                                { 2.74, 0.8, 0.2, 0.08, 0.018, 0.002 },
                                                                { 1.11, 0.2, 0.1, 0.08, 0.005, 0.0008 },
                                                                { 0.65, 0.1, 0.035, 0.014, 0.006, 0.0004 } };
        /// <summary>
        /// Both axes must stay ascending and six entries long to match the table, because
        /// GetContinousIndex scans them from left to right.
        /// </summary>
        private static readonly byte[] inertanceLookupTableResitances = { 3, 5, 10, 25, 50, 100 };
        private static readonly byte[] inertanceLookupTableCompliances = { 1, 3, 10, 20, 50, 100 };

        /// <summary>
        /// True between BeginSet and EndSet; while it is set, Set still writes values but defers
        /// the upload and the breath-profile refresh.
        /// </summary>
        public static bool moreToSet = false;
        /// <summary>
        /// Records that a spont_breath variable changed during a batch, so that EndSet refreshes
        /// the breath profile once.
        /// </summary>
        public static bool breathProfileUpdated = false;

        /// <summary>
        /// Active stepped changes, at most one per variable; the lock timer advances each one by
        /// one step and drops the finished ones.
        /// </summary>
        private static List<StepsPerChangeData> stepsPerChangeList = new List<StepsPerChangeData>();

        /// <summary>
        /// When true, every Set overload except Set(VariableData, string) drops the value. Stepped
        /// changes still count their steps, but their writes are dropped as well.
        /// </summary>
        public static bool ignoreUpdates = false;

        private static Mutex tmutex = new Mutex();
        /// <summary>
        /// Time of the last upload attempt that passed the throttle. Because it starts at type
        /// initialization, an upload within 1200 ms of first use is skipped.
        /// </summary>
        private static DateTime lastSend = DateTime.Now;
        static Vr3Helper()
        {
            VR3Handler.MakeFromFile();
            lock_timer.Elapsed += UploadVR3AfterLock;
        }
        static void ReadVR3(string filePath)
        {
            VR3Handler.MakeFromFile(filePath);
        }
        /// <summary>
        /// Calls do not nest: the first EndSet ends the batch no matter how many BeginSet calls
        /// preceded it.
        /// </summary>
        public static void BeginSet()
        {
            if (!moreToSet)
            {
                moreToSet = true;
                Console.WriteLine("Begin Set");
            }
        }
        /// <summary>
        /// Only variables of the lung_model, spont_breath and parasitic_constants modules are
        /// applied; the others in allParameters are ignored. The breath profile is refreshed here
        /// and the flag cleared, so EndSet does not refresh it again but still uploads once.
        /// </summary>
        public static void UpdateWholeVR3(List<LungModelParameters> allParameters)
        {
            Console.WriteLine("Updating entire vr3");
            BeginSet();
            foreach (var item in allParameters.Where(x => x.Module == "(lung_model)" ||
                                                    x.Module == "(spont_breath)" ||
                                                    x.Module == "(parasitic_constants)"))
            {
                Vr3Helper.Set(item.Module, item.VariableName, item.Value);
            }

            // Update the Breath-Profile when a set of Values is completed!
            BreathEffortHandler.UpdateBreathProfile();
            breathProfileUpdated = false;
            EndSet();
        }
        /// <summary>
        /// The invariant culture keeps a point as the decimal separator regardless of locale; the
        /// ignoreUpdates check happens in the string overload called here.
        /// </summary>
        public static void Set(string Module, string Variable, double Value, bool StepsPerChange = false)
        {
            string writableValue = Value.ToString(CultureInfo.InvariantCulture);
            Set(Module, Variable, writableValue, StepsPerChange);
        }
        public static void Set(VariableData Variable, double Value, bool StepsPerChange = false)
        {
            string writableValue = Value.ToString(CultureInfo.InvariantCulture);
            if (!ignoreUpdates)
                Set(Variable, writableValue, StepsPerChange);
        }
        public static void Set(string Module, string Variable, int Value, bool StepsPerChange = false)
        {
            string writableValue = Value.ToString(CultureInfo.InvariantCulture);
            if (!ignoreUpdates)
                Set(Module, Variable, writableValue, StepsPerChange);
        }
        public static void Set(VariableData Variable, int Value, bool StepsPerChange = false)
        {
            string writableValue = Value.ToString(CultureInfo.InvariantCulture);
            if (!ignoreUpdates)
                Set(Variable, writableValue, StepsPerChange);
        }
        public static void Set(string Module, string Variable, byte Value, bool StepsPerChange = false)
        {
            string writableValue = Value.ToString(CultureInfo.InvariantCulture);
            if (!ignoreUpdates)
                Set(Module, Variable, writableValue, StepsPerChange);
        }
        public static void Set(VariableData Variable, byte Value, bool StepsPerChange = false)
        {
            string writableValue = Value.ToString(CultureInfo.InvariantCulture);
            if (!ignoreUpdates)
                Set(Variable, writableValue, StepsPerChange);
        }
        public static void Set(string Module, string Variable, bool Value, bool StepsPerChange = false)
        {
            string writableValue = Value.ToString(CultureInfo.InvariantCulture);
            if (!ignoreUpdates)
                Set(Module, Variable, writableValue, StepsPerChange);
        }
        public static void Set(VariableData Variable, bool Value, bool StepsPerChange = false)
        {
            string writableValue = Value.ToString(CultureInfo.InvariantCulture);
            if (!ignoreUpdates)
                Set(Variable, writableValue, StepsPerChange);
        }
        /// <summary>
        /// An unknown module or variable name throws in the dictionary lookup; it is logged here
        /// instead of propagating, and nothing is written.
        /// </summary>
        public static void Set(string Module, string Variable, string Value, bool StepsPerChange = false)
        {
            try
            {
                if (!ignoreUpdates)
                    Vr3Helper.Set(VR3Handler.Modules[Module].Variables[Variable], Value, StepsPerChange);
            }
            catch (Exception exc)
            {
                Console.WriteLine("ERROR: Either the Module {0} or the Variable {1} is not part of the VR3Handler Dictionary. Could not set value. StackTrace: {2}", Module, Variable, exc.StackTrace);
            }
        }
        /// <summary>
        /// Stepping applies only to float variables of lung_model or spont_breath when it is
        /// requested; every other value is written at once.
        /// </summary>
        public static void Set(VariableData Variable, string Value, bool StepsPerChange = false)
        {
            if (StepsPerChange && (Variable.Module == "(lung_model)" || Variable.Module == "(spont_breath)") && Variable.Type == "(float)")
            {
                // A new request for a variable that is already stepping replaces the old run and
                // discards its remaining steps. The new run starts from the variable's current,
                // partly stepped value.
                var sameVariable = stepsPerChangeList.Find(var => var.Variable == Variable);
                if (sameVariable != null)
                {
                    stepsPerChangeList.Remove(sameVariable);
                }
                // The step count is read on every call. A missing or non-numeric entry makes
                // GetByte throw, since GetString then returns an empty string.
                var stepCount = GetByte("(lung_model)", "steps_per_change");
                if (stepCount == 1) // No steps requested!
                {
                    Variable.Value = Value;
                }
                else
                {
                    // With steps_per_change 3, the first step is written now through SetNextStep
                    // and the remaining two come from the lock timer. With 0, SetNextStep returns
                    // before writing, so the variable is not changed.
                    var newStepsPerChangeData = new StepsPerChangeData(Variable,
                        Convert.ToDouble(Value, CultureInfo.InvariantCulture), stepCount);
                    newStepsPerChangeData.SetNextStep();
                    stepsPerChangeList.Add(newStepsPerChangeData);
                }
            }
            else
            {
                Variable.Value = Value;
            }
            // Outside a batch each Set tries an upload at once, subject to the lock, and
            // spont_breath changes rebuild the breath profile first.
            if (!moreToSet)
            {
                if (Variable.Module == "(spont_breath)")
                {
                    BreathEffortHandler.UpdateBreathProfile();
                }
                UpdateVR3();
            }
            else
            {
                if (Variable.Module == "(spont_breath)")
                {
                    breathProfileUpdated = true;
                }
            }
        }
        /// <summary>
        /// UpdateVR3 is always called here, even when nothing was set since BeginSet.
        /// </summary>
        public static void EndSet()
        {
            moreToSet = false;
            Console.WriteLine("End Set");
            if (breathProfileUpdated)
            {
                BreathEffortHandler.UpdateBreathProfile();
                breathProfileUpdated = false;
            }
            UpdateVR3();
        }
        /// <summary>
        /// Returns null for an unknown module or variable instead of throwing.
        /// </summary>
        public static VariableData GetVariable(string Module, string Variable)
        {
            try
            {
                return VR3Handler.Modules[Module].Variables[Variable];
            }
            catch (Exception exc)
            {
                StringWriter message = new StringWriter();
                message.WriteLine("ERROR: Either the Module {0} or the Variable {1} is not part of the VR3Handler Dictionary. StackTrace: {2}", Module, Variable, exc.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Returns null for an unknown module instead of throwing.
        /// </summary>
        public static ModuleData GetModule(string Module)
        {
            try
            {
                return VR3Handler.Modules[Module];
            }
            catch (Exception exc)
            {
                StringWriter message = new StringWriter();
                message.WriteLine("ERROR: The Module {0} is not part of the VR3Handler Dictionary. StackTrace: {1}", Module, exc.StackTrace);
                return null;
            }
        }
        /// <summary>
        /// Returns 0 when the lookup fails or the text is not a number. The int, byte and bool
        /// getters below have no such catch, so an unknown key makes them throw on the empty string
        /// returned by GetString.
        /// </summary>
        public static double GetDouble(string Module, string Variable)
        {
            try
            {
                return Convert.ToDouble(GetString(Module, Variable), CultureInfo.InvariantCulture);
            }
            catch (Exception exc)
            {
                StringWriter message = new StringWriter();
                message.WriteLine("ERROR: Either the Module {0} or the Variable {1} is not part of the VR3Handler Dictionary. StackTrace: {2}", Module, Variable, exc.StackTrace);
                return 0;
            }
        }
        public static double GetDouble(VariableData Variable)
        {
            return Convert.ToDouble(Variable.Value, CultureInfo.InvariantCulture);
        }
        public static int GetInt(string Module, string Variable)
        {
            return Convert.ToInt32(GetString(Module, Variable), CultureInfo.InvariantCulture);
        }
        public static int GetInt(VariableData Variable)
        {
            return Convert.ToInt32(Variable.Value, CultureInfo.InvariantCulture);
        }
        public static byte GetByte(string Module, string Variable)
        {
            return Convert.ToByte(GetString(Module, Variable), CultureInfo.InvariantCulture);
        }
        public static byte GetByte(VariableData Variable)
        {
            return Convert.ToByte(Variable.Value, CultureInfo.InvariantCulture);
        }
        public static bool GetBool(string Module, string Variable)
        {
            return Convert.ToBoolean(GetString(Module, Variable), CultureInfo.InvariantCulture);
        }
        public static bool GetBool(VariableData Variable)
        {
            return Convert.ToBoolean(Variable.Value, CultureInfo.InvariantCulture);
        }
        /// <summary>
        /// Returns an empty string for an unknown module or variable.
        /// </summary>
        public static string GetString(string Module, string Variable)
        {
            try
            {
                return VR3Handler.Modules[Module].Variables[Variable].Value;
            }
            catch (Exception exc)
            {
                StringWriter message = new StringWriter();
                message.WriteLine("ERROR: Either the Module {0} or the variable {1} is not part of the VR3Handler Dictionary. StackTrace: {2}", Module, Variable, exc.StackTrace);
                return "";
            }
        }
        public static string GetString(VariableData Variable)
        {
            return Variable.Value;
        }
        /// <summary>
        /// Outside the lock, this sets the lock length to one breath period minus 100 ms and
        /// uploads now; inside the lock, it only marks an upload as pending. For example,
        /// breathing_rate 12 gives 60000 / 12 - 100 = 4900 ms. A rate of 120 gives 400 ms and a
        /// rate of 0 gives infinity, and both fall back to 2500 ms.
        /// </summary>
        public static void UpdateVR3()
        {
            if (lock_timer.Enabled == false)
            {
                // A missing or non-numeric breathing_rate throws here, outside the try block, so
                // no timer is started.
                double msToOneBreath = (60000 / Convert.ToDouble(VR3Handler.Modules["(spont_breath)"].Variables["breathing_rate"].Value, CultureInfo.InvariantCulture) - 100d);
                if (msToOneBreath > 500 && msToOneBreath <= 60000) //500 ms accelerates more then 120 cycles per minute, more than 60000 cycle in less then 1 ms
                    lock_timer.Interval = msToOneBreath;
                else
                    lock_timer.Interval = 2500;

                // The timer starts before the upload, so even a throttled or failed upload holds
                // the lock for the full interval.
                lock_timer.Start();
                Console.WriteLine("Upload new vr3");

                try
                {
                    UploadVR3();
                }
                catch (Exception)
                {
                    Console.WriteLine("Error uploading vr3 to ASL");
                }
            }
            else
            {
                
                lock_subscription = true;
            }

        }
        /// <summary>
        /// With AutoReset at its default of true, the timer keeps firing until it is disabled
        /// below. A pending upload within 1200 ms of the last send is postponed by the rest of that
        /// window instead of being dropped, as UploadVR3 would drop it.
        /// </summary>
        private static void UploadVR3AfterLock(Object sender, EventArgs e)
        {
            // Running stepped changes advance by one step per lock period; the timer is still
            // enabled here, so each step only marks a pending upload.
            stepsPerChangeList.RemoveAll(step => !step.SetNextStep());
            // Stops the timer so it fires once per lock; the pending flag is cleared once an
            // upload has been tried.
            lock_timer.Enabled = false;
            if (lock_subscription == true)
            {
                double msSinceLastSend = (DateTime.Now - lastSend).TotalMilliseconds;
                if (msSinceLastSend < 1200)
                {
                    // Waits out the rest of the 1200 ms window with the upload still pending.
                    lock_timer.Interval = 1200 - msSinceLastSend;
                    lock_timer.Start();
                    return;
                }

                Console.WriteLine("Upload new vr3 After Lock");

                try
                {
                    UploadVR3();
                }
                catch (Exception)
                {
                    Console.WriteLine("Error uploading vr3 to ASL");
                }
            }
            // The timer keeps running while stepped changes remain, at the interval last assigned,
            // which can be the shortened wait from above.
            lock_subscription = false;
            if (stepsPerChangeList.Count > 0)
                lock_timer.Start();
        }
        /// <summary>
        /// lastSend is updated before the state checks, so an attempt that returns for a bad state
        /// still opens a new 1200 ms window.
        /// </summary>
        public static void UploadVR3()
        {
            if ((DateTime.Now - lastSend).TotalMilliseconds < 1200)
            {
                Console.WriteLine("Rapid attempts to upload VR3");
                return;
            }
            lastSend = DateTime.Now;
            // When unconnected, the file is written anyway, but the state check below then
            // returns, so VR3Uploaded is not raised.
            if (ASLControl.State == ASLControl.AslStateEnum.UNCONNECTED)
            {
                AdjustIductance();
                VR3Handler.WriteFull();
            }
            if (ASLControl.State != ASLControl.AslStateEnum.CONNECTED && ASLControl.State != ASLControl.AslStateEnum.SIMULATING && ASLControl.State != ASLControl.AslStateEnum.PAUSED)
            {
                // During INITIALIZESIMULATION the calling thread spins until the state changes. It
                // continues only if the state became CONNECTED, SIMULATING or PAUSED.
                if (ASLControl.State == ASLControl.AslStateEnum.INITIALIZESIMULATION)
                {
                    while (ASLControl.State == ASLControl.AslStateEnum.INITIALIZESIMULATION) { } //Wait till simulation is connected
                    if (ASLControl.State != ASLControl.AslStateEnum.CONNECTED && ASLControl.State != ASLControl.AslStateEnum.SIMULATING && ASLControl.State != ASLControl.AslStateEnum.PAUSED)
                    {
                        Console.WriteLine("RETURNING NOT CONNECTED, PAUSED, OR SIMULATING");
                        return;
                    }
                }
                else
                {
                    Console.WriteLine("RETURNING NOT IN INITIALIZE SIM! WE ARE IN " + ASLControl.State.ToString());
                    return;
                }
            }
            //Updating Lung model
            AdjustIductance();
            VR3Handler.WriteFull();
            Console.WriteLine("UPLOADING FILES TO ASL");
            Console.WriteLine("FILES UPLOADED SUCCESSFULLY");
            VR3Uploaded?.Invoke(null, EventArgs.Empty);
        }

        /// <summary>
        /// Turns r_trachea_in and the two compliance variables into fractional table indices and
        /// bilinearly interpolates a value, rounded to 4 decimals, into use_inductance_flag. The
        /// compliance coordinate is 1000/c_left_s0_a1 + 1000/c_right_s0_a1; for example, 50 and 50
        /// give 40.
        /// </summary>
        public static void AdjustIductance()
        {
            double airwayResistence = Convert.ToDouble(VR3Handler.Modules["(lung_model)"].Variables["r_trachea_in"].Value, CultureInfo.InvariantCulture);
            double totalCompliance = 1000 / Convert.ToDouble(VR3Handler.Modules["(lung_model)"].Variables["c_left_s0_a1"].Value, CultureInfo.InvariantCulture) +
                1000 / Convert.ToDouble(VR3Handler.Modules["(lung_model)"].Variables["c_right_s0_a1"].Value, CultureInfo.InvariantCulture);

            double continuousResistenceIndex = GetContinousIndex(inertanceLookupTableResitances, airwayResistence);
            double continuousComplianceIndex = GetContinousIndex(inertanceLookupTableCompliances, totalCompliance);
            double interpolationValue;
            // At or past the last compliance entry there is no next row, so the last row is used
            // alone. Example: resistance 7 gives index 1.4 and compliance 40 gives about 3.667.
            // Rows 3 and 4 interpolate to 0.56 and 0.16, and blending these at 0.667 gives 0.2933.
            if (continuousComplianceIndex + 1 >= inertanceLookupTableCompliances.Count())
            {
                interpolationValue = InterpolateValue(GetRow(inertanceLookupTable, (int)continuousComplianceIndex), continuousResistenceIndex);
            }
            else
            {
                double max = InterpolateValue(GetRow(inertanceLookupTable, (int)(continuousComplianceIndex + 1)), continuousResistenceIndex);
                double min = InterpolateValue(GetRow(inertanceLookupTable, (int)continuousComplianceIndex), continuousResistenceIndex);
                interpolationValue = InterpolateValue(new[] { min, max }, continuousComplianceIndex - (int)continuousComplianceIndex);
            }
            interpolationValue = Math.Round(interpolationValue, 4);
            VR3Handler.Modules["(lung_model)"].Variables["use_inductance_flag"].Value = interpolationValue.ToString(CultureInfo.InvariantCulture);

        }
        /// <summary>
        /// Maps Value to a fractional position on an ascending axis. At or below the first entry it
        /// returns 0, and above the last entry it returns the last index. Otherwise it interpolates
        /// linearly between the neighbouring entries: for {3,5,10,25,50,100} and 7, j is 2, the
        /// width is 5, and the result is (7 - 0) / 5 = 1.4.
        /// </summary>
        private static double GetContinousIndex(byte[] Array, double Value)
        {
            byte j = 0;
            while (Value > Array[j])
            {
                if (j + 1 == Array.Count())
                    return j;
                j++;
            }
            if (j == 0)
                return j;
            else
            {
                byte max = j;
                byte min = (byte)(j - 1);
                double width = Array[max] - Array[min];
                double btwInterSec = Array[min] - width * min;
                double index = (Value - btwInterSec) / (width);
                return index;
            }
        }
        /// <summary>
        /// Linear interpolation by fractional index along the line through Array[min] and Array[min
        /// + 1]; for example, {90,10,6,...} at 1.4 gives 10 + (6 - 10) * 0.4 = 8.4. An index at the
        /// last position returns that element.
        /// </summary>
        private static double InterpolateValue(double[] Array, double ContinousIndex)
        {
            byte min = (byte)ContinousIndex;
            if (min + 1 == Array.Count())
            {
                return Array[min];
            }
            byte max = (byte)(min + 1);
            double width = Array[max] - Array[min];
            double btwInterSec = Array[min] - width * min;
            double value = width * ContinousIndex + btwInterSec;
            return value;
        }
        /// <summary>
        /// Copies one table row; the length is taken from the first dimension, which matches
        /// because the table is 6 by 6.
        /// </summary>
        private static double[] GetRow(double[,] Array, int rowId)
        {
            double[] row = new double[Array.GetLength(0)];
            for (int i = 0; i < Array.GetLength(0); i++)
            {
                row[i] = Array[rowId, i];
            }
            return row;
        }
    }


    /// <summary>
    /// One stepped change of a variable, from its value at creation to TargetValue, spread over
    /// StepsPerChange writes.
    /// </summary>
    class StepsPerChangeData
    {
        public readonly VariableData Variable;
        public readonly double InitValue;
        public readonly double TargetValue;
        public readonly byte StepsPerChange;
        public byte CurrentStep;

        public StepsPerChangeData(VariableData variable, double targetValue, byte stepsPerChange)
        {
            Variable = variable;
            InitValue = Vr3Helper.GetDouble(variable);
            TargetValue = targetValue;
            StepsPerChange = stepsPerChange;
            CurrentStep = 0;
        }

        /// <summary>
        /// Returns false once the last step is written, or when no step is left, which tells Set
        /// and the timer handler to drop this entry.
        /// </summary>
        public bool SetNextStep()
        {
            CurrentStep++;
            if (CurrentStep > StepsPerChange)
                return false;
            double nextValue;
            // For variables whose name contains c_ anywhere, the steps are linear in 1000/value,
            // rounded to a whole number, and then converted back. Example: 50 to 100 in 2 steps
            // means going from 20 to 10. Step 1 gives 15 and writes 1000 / 15 ≈ 66.67, and step 2
            // writes 100.
            if (Variable.Variable.IndexOf("c_") != -1)
            {
                nextValue = Math.Round(1000 * (1 / TargetValue - 1 / InitValue) / StepsPerChange * CurrentStep + 1000 / InitValue);
                nextValue = 1000 / nextValue;
            }
            else
            {
                // Other values are rounded to whole numbers at each step before the last, e.g. 10
                // to 15 in 2 steps gives 12.5, rounded to 12, and then 15.
                nextValue = Math.Round((TargetValue - InitValue) / StepsPerChange * CurrentStep + InitValue);
            }
            // The last step writes the requested target itself.
            if (CurrentStep == StepsPerChange)
                nextValue = TargetValue;
            // The write goes through the double Set overload without stepping, so it is skipped
            // while ignoreUpdates is set and, outside a batch, it calls UpdateVR3.
            Vr3Helper.Set(Variable, nextValue);
            if (CurrentStep >= StepsPerChange)
                return false;
            return true;
        }
    }
}
