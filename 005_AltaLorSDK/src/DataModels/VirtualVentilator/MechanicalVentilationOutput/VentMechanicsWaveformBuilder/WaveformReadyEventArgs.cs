/*
 * Carries one batch of waveform records, serialized as JSON, to WaveformReady subscribers.
 */
using System;

namespace AltaLor.SDK.DataModels.VirtualVentilator.MechanicalVentilationOutput.VentMechanicsWaveformBuilder
{
    public class WaveformReadyEventArgs : EventArgs
    {
        public string WaveformJson { get; set; }
    }
}
