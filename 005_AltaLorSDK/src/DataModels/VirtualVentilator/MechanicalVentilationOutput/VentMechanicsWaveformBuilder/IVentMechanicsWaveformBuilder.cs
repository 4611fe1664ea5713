/*
 * Internal contract for a builder that is told about new clients, configured with a waveform
 * duration and a data point frequency, and fed timestamped lists of VentMechanicItem; it raises
 * WaveformReady when a waveform is ready.
 */
using AltaLor.SDK.DataModels.VirtualVentilator.VentPatientMechanicsBase;

namespace AltaLor.SDK.DataModels.VirtualVentilator.MechanicalVentilationOutput.VentMechanicsWaveformBuilder{
    interface IVentMechanicsWaveformBuilder{
        void NewClientConnected(string clientId);
        void SetWaveformDurationAndFrequency(int waveformDuration, int dataPointFrequency);
        void ReceiveNewData(List<VentMechanicItem> data, double pulseTimeStamp);

        event EventHandler<WaveformReadyEventArgs> WaveformReady;
    }
}
