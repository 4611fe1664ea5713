/*
 * Declares the managed entry points into the native Lungdll.dll and groups them into top-level
 * task and data calls plus nested static classes for lung decompression, the CO2 module and
 * ventilator settings. Every import uses cdecl and maps a C# name to a native export of another
 * name, so each signature must match its native counterpart. WaitForTask adds managed logic on
 * top: it polls Task for one task id until a nonzero result or a time limit, and it serializes
 * callers through a mutex.
 */
using System;

using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;


namespace AltaLor.SDK
{
    public static class LungDLL
    {
        public const byte NumASLSignals = 14; // LungSim.h line 136

        /*
         * Wrapper methods to call LungDLL.DLL
         */
        [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLTask")]
        public static extern ushort Task(Int16 Task_Id);

        /// <summary>
        /// The caller passes array as a raw pointer to unmanaged memory that it allocated and owns.
        /// No length travels with it, so the buffer must already be large enough for whatever
        /// structure_number selects.
        /// </summary>
        [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLGetData")]
        public static extern Int16 GetData(Int16 structure_number, IntPtr array);

        [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLSetIdent")]
        public static extern void SetIdent(String buffer, ushort buflen);

        [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLBreak")]
        public static extern void Break();

        [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLStatus")]
        public static extern void Status();

        [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLL_Debug")]
        public static extern void Debug(uint option);

        /*
        THE MUTEX IS IMPORTANT TO THE LOGIC OF THE MAIN PROGRAM
        DO NOT CHANGE!
        */
        private static Mutex mutex = new Mutex();

        /* 
         Used to wait for tasks in the ASL Service
         Will Timeout to prevent the ASL Service from crashing (which will mess up the WindowsClassInterface)
         */
        public static ushort WaitForTask(Int16 Task_Id, ushort ms_to_wait)
        {
            // Fixes the timeout at 10000 ms. For example, polling every 100 ms gives roughly 100
            // calls to Task before the wait gives up.
            try
            {
                return WaitForTask(Task_Id, ms_to_wait, 10000);
            }
            catch (Exception e)
            {
                Console.WriteLine("Exception found: " + e.Message);
                return 0;
            }
        }

        //Task_id 11: new var file is available
        public static ushort WaitForTask(Int16 Task_Id, ushort ms_to_wait, ushort ms_to_timeout)
        {
            // A nonzero result from Task ends the wait and is returned. A timeout and a fatal
            // error are both thrown inside this try, so the catch below turns each into 0.
            try
            {
                // The mutex is unnamed, so it serializes threads of this process only. It is
                // thread-affine, so every ReleaseMutex below must run on the thread that acquired
                // it.
                mutex.WaitOne();
                Stopwatch stopwatch = new Stopwatch();
                stopwatch.Start();
                ushort retVal = 0;
                // The do-while makes at least one call to Task. The sleep follows every call,
                // including the successful one, so even an immediate result costs ms_to_wait.
                do
                {
                    // The timeout is checked only after the sleep. With ms_to_wait 300 and
                    // ms_to_timeout 1000, calls happen near 0, 300, 600 and 900 ms, and the loop
                    // stops at about 1200 ms.
                    retVal = Task(Task_Id);
                    Thread.Sleep(ms_to_wait);//SLOW
                } while (retVal == 0 && stopwatch.ElapsedMilliseconds < ms_to_timeout);
                // Still 0 after the loop means the time limit passed. The mutex is released before
                // throwing so the throw does not leave it held.
                if (retVal == 0)
                {
                    mutex.ReleaseMutex();
                    // Casting the id to TaskEnum puts the enum name in the message, so id 11
                    // prints NEW_VAR_FILE_IS_AVAILABLE. An id with no named value prints as its
                    // number.
                    throw new ArgumentException("LungDLL Task " + ((TaskEnum)Task_Id) + " timed out");

                }
                if (retVal == ushort.MaxValue)
                {
                    mutex.ReleaseMutex();
                    throw new ArgumentException("LungDLL Task " + ((TaskEnum)Task_Id) + " ended with fatal error!");
                }
                mutex.ReleaseMutex();
                return retVal;
            }
            catch (Exception e)
            {
                // Logs to the console, so a 0 result covers timeout, fatal error and any other
                // exception alike.
                Console.WriteLine("Exception found: " + e.Message);
                return 0;
            }
        }


        ///<summary>
        /// Tasks defined by the lung DLL. 
        /// See Wintegrator/PC1/SIL1.TXT for a list of short(s) that are passed 
        /// as Task1_Id
        /// </summary>
        public enum TaskEnum : ushort
        {
            INITIALIZE_LUNG_SIMULATOR = 0,
            WAIT_FOR_COMPUTERS_TO_SYNCH_UP = 1,
            WAIT_TO_SEND_NEW_LUNG_EXE = 2,
            WAIT_FOR_DEFAULT_FILES_TO_BE_TRANSMITTED = 3,
            INITIALIZE_MAIN_LOOP_TASK = 4,
            WAIT_FOR_PISTON_TO_MOVE_TO_FRC_POSITION = 5,
            WAIT_FOR_PERMISSION_TO_START_SIMULATION = 6,
            ARE_WE_STILL_AT_FRC = 7,
            WAIT_FOR_BREATH_PROFILES_TO_BE_CALCULATED = 8,
            INITIALIZE_SIMULATION_LOOP = 9,
            RUN_SIMULATION = 10,
            NEW_VAR_FILE_IS_AVAILABLE = 11,
            TERMINATE_SIMULATION = 12,
            FLUSH_BREATH_SEGMENT_BUFFERS = 13,
            DLL_DEBUG = 14,
            EXIT_ROUTINE = 15
        }

        // PneumoThorax methods. Wraps DecompressLeft and DecompressRight methods
        // to give ability to inflate each respective lung with the methods.
        public static class PneumoThorax
        {
            //Redefines Inflate Left and Right.
            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLDecompressRight")]
            static extern short InflateRight(Int16 Task_Id); //exists for reference after wrapper

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLDecompressLeft")]
            static extern short InflateLeft(Int16 Task_Id); //exists for reference after wrapper

            public static short InflateRight()
            {
                // The literal 0 converts to Int16, so this call resolves to the private extern
                // overload rather than back to this parameterless method.
                return LungDLL.PneumoThorax.InflateRight(0);
            }

            public static short InflateLeft()
            {
                return LungDLL.PneumoThorax.InflateLeft(0);
            }
        }


        /// <summary>
        /// Method group for simulation of the CO2Module
        /// </summary>
        public static class CO2_PWM
        {
            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLL_CO2_PressureOkay")]
            public static extern int PressureOkay();

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLL_CO2_PWM_Pattern16")]
            public static extern void Pattern16(ushort pattern);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLL_CO2_PWM_Index")]
            public static extern void Index(ushort index);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLL_CO2_PWM_DutyCycle")]
            public static extern void DutyCycle(double duty_cycle);
        }

        /// <summary>
        /// Method group for the ventilator settings
        /// </summary>
        public static class Vent
        {
            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLVentMode")]
            public static extern void Mode(ushort mode, ushort trigger);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLVentPhases")]
            public static extern void Phases(double total, double insp, double hold);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLVentFlow")]
            public static extern void Flow(double flow);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLVentPressure")]
            public static extern void Pressure(double pressure);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLVentTrigger")]
            public static extern void Trigger(short trigger_type, double threshold);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLVentResistance")]
            public static extern void Resistance(double Rin0, double Rin1, double Rex0, double Rex1);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLVentCompliance")]
            public static extern void Compliance(double C);

            [DllImport("Lungdll.dll", CallingConvention = CallingConvention.Cdecl, EntryPoint = "LungDLLVentPID")]
            public static extern void PID(double Kp, double Ki, double Kd);
        }
    }
}
