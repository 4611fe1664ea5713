/*
 * Process-wide static state for peripheral connections and simulation status: connection flags for
 * the monitor and virtual ventilator, server address, latest monitor values, chart data and
 * assorted run flags. Most members are plain settable properties with defaults. The three flags
 * backed by private fields raise events only when their value actually changes, so assigning the
 * same value again is silent.
 */
using AltaLor.SDK.DataModels;
using ASLData = AltaLor.SDK.DataModels.ASLData;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace AltaLor.SDK.FunctionClasses.Helpers_and_Utils
{
    public static class PeripheralHelper
    {
        public static bool VikConnected { get; set; } = false;

        //bool Properties for connection to Truemonitor and Ventilator
        private static bool _truMonConnected = false;
        private static bool _ventMonConnected = false;
        private static bool _serverIPChange = false;

        public static string TruMonitorIP { get; set; } = "";
        public static string TruMonitorPort { get; set; } = "";

        /// <summary>
        /// Starts as a new TruMonitorData rather than null, as does TruMonitorValsOnDisconnected.
        /// </summary>
        public static TruMonitorData LatestTruMonitorVals { get; set; } = new TruMonitorData();


        //Open properties
        public static WaveformDescriptions WaveformOptions{ get; set; } = new WaveformDescriptions();
        public static InvestigationOptions InvestigationOptions { get; set; } = new InvestigationOptions();
        public static ASLData.ASLProcessedChartData ChartData { get; set; } = new ASLData.ASLProcessedChartData();
        public static ASLData.LastBreathChartData LastBreath { get; set; } = new ASLData.LastBreathChartData();
        public static bool IsServerStarted { get; set; } = true;
        public static bool IsPMConnectedAlready { get; set; } = false;
        public static TruMonitorData TruMonitorValsOnDisconnected { get; set; } = new TruMonitorData();
        public static bool IsSimulationStopped { get; set; } = false;
        public static bool IsSimulationAccessed { get; set; } = false;
        public static bool IsSimulationStoppedStatusUI { get; set; } = false;
        public static int StartIdx { get; set; }
        public static int EndIdx { get; set; }

        public static string ServerIP { get; set; } = "";
        public static string CurrentBreathRate { get; set; }
        public static string LatestInstructorNotes { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null until first assigned, as does LatestInvestigations.
        /// </summary>
        public static List<TruMonImageNoDesc> LatestImages { get; set; }

        public static Investigations LatestInvestigations { get; set; }
        public static double Fio2 { get; set; } = 0;
        public static string[] VVLungModelNames { get; set; }
        public static bool IsLearnerTriggeredSim { get; set; } = false;

        public static event EventHandler TruMonitorConnectedEvent;
        public static event EventHandler TruMonitorDisconnectedEvent;

        public static event EventHandler VirtualVentilatorConnectedEvent;
        public static event EventHandler VirtualVentilatorDisconnectedEvent;

        public static event EventHandler ServerIPChangedEvent;

        /// <summary>
        /// Raises one of the two events only on a real change, with a null sender because the class
        /// is static. For example, setting true twice fires TruMonitorConnectedEvent once; setting
        /// false afterward fires the disconnected event.
        /// </summary>
        public static bool TruMonitorConnected
        {
            get => _truMonConnected;
            set
            {
                if (_truMonConnected != value)
                {
                    _truMonConnected = value;

                    if (_truMonConnected)
                    {
                        TruMonitorConnectedEvent?.Invoke(null, EventArgs.Empty);
                    }
                    else
                    {
                        TruMonitorDisconnectedEvent?.Invoke(null, EventArgs.Empty);
                    }
                }
            }
        }
        /// <summary>
        /// Same change-only pattern as TruMonitorConnected, mapped to the virtual-ventilator
        /// connect and disconnect events.
        /// </summary>
        public static bool VentMonitorConnected
        {
            get => _ventMonConnected;
            set
            {
                if (_ventMonConnected != value)
                {
                    _ventMonConnected = value;
                    if (_ventMonConnected)
                    {
                        VirtualVentilatorConnectedEvent?.Invoke(null, EventArgs.Empty);
                    }
                    else
                    {
                        VirtualVentilatorDisconnectedEvent?.Invoke(null, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the connection flags, one event fires for both transitions, so handlers must read
        /// ServerIPChange for the new value. The flag has to return to false before a later true
        /// can raise the event again.
        /// </summary>
        public static bool ServerIPChange
        {
            get => _serverIPChange;
            set
            {
                if (_serverIPChange != value)
                {
                    _serverIPChange = value;
                    ServerIPChangedEvent?.Invoke(null, EventArgs.Empty);
                   
                }
            }
        }

    }
}
