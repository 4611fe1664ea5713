/*
 * Builds one breath's pressure waveform from ten byte parameters and publishes it as a list of
 * time/pressure samples. Every property setter reruns ComputeEffort, which uses the sinusoidal
 * shape; the first- and second-order generators lay out the breath the same way with exponential
 * curves. Each generator samples one breath at 512 points per second and fills seven segments in
 * order: inspiratory rise, hold and release, pause, then expiratory rise, hold and release.
 * Segments are sized as percentages of the breath, the rest is padded with zero, and
 * PropertyChanged is raised for PressureProfile. UpdateData feeds slider changes in, and Write
 * saves each new profile to a text file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using System.ComponentModel;
using System.Diagnostics;

using System.Threading;
using ASLFileHandler;
using System.Globalization;

namespace Plugin_ASLBreathEffort
{
	public class BreathEffortHandler : INotifyPropertyChanged
	{
		public class Data
		{
			public double Time { get; set; }
			public double Pressure { get; set; }
		}
		private List<Data> _pressureProfile;
		/// <summary>
		/// The mutex is static, so all handler instances generate profiles one at a time through
		/// one lock. A generator that cannot take it within one second logs and returns, keeping
		/// the previous profile and sending no notification.
		/// </summary>
		private static Mutex mutex = new Mutex();
		/// <summary>
		/// Null until the first computation. Each run assigns a newly built list rather than
		/// editing the old one.
		/// </summary>
		public List<Data> PressureProfile
		{
			get => _pressureProfile;
			set { _pressureProfile = value; }
		}
		/// <summary>
		/// With these defaults (12 breaths per minute, inspiratory pressure 5, rise 26 %, release
		/// 24 %), inspiration fills the first half of a 5 s breath and the rest is zero.
		/// </summary>
		private byte _rate = 12;
		/// <summary>
		/// Every setter recomputes the whole profile, even when the value is unchanged, so setting
		/// several properties costs one full recomputation each.
		/// </summary>
		public byte Rate 
		{ 
			get => _rate; 
			set 
			{ 
				_rate = value; 
				ComputeEffort();
			} 
		}
		private byte _pause;
		public byte Pause
		{
			get => _pause;
			set
			{
				_pause = value;
				ComputeEffort();
			}
		}
		private byte _inspPressure = 5;
		public byte InspPressure
		{
			get => _inspPressure;
			set
			{
				_inspPressure = value;
				ComputeEffort();
			}
		}
		private byte _expPressure;
		public byte ExpPressure
		{
			get => _expPressure;
			set
			{
				_expPressure = value;
				ComputeEffort();
			}
		}
		private byte _inspRise = 26;
		public byte InspRise
		{
			get => _inspRise;
			set
			{
				_inspRise = value;
				ComputeEffort();
			}
		}
		private byte _inspHold;
		public byte InspHold
		{
			get => _inspHold;
			set
			{
				_inspHold = value;
				ComputeEffort();
			}
		}
		private byte _inspRelease = 24;
		public byte InspRelease
		{
			get => _inspRelease;
			set
			{
				_inspRelease = value;
				ComputeEffort();
			}
		}
		private byte _expRise;
		public byte ExpRise
		{
			get => _expRise;
			set
			{
				_expRise = value;
				ComputeEffort();
			}
		}
		private byte _expHold;
		public byte ExpHold
		{
			get => _expHold;
			set
			{
				_expHold = value;
				ComputeEffort();
			}
		}
		private byte _expRelease;
		public byte ExpRelease
		{
			get => _expRelease;
			set
			{
				_expRelease = value;
				ComputeEffort();
			}
		}
		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			PropertyChanged?.Invoke(this, e);
		}

		public BreathEffortHandler() { }

		/// <summary>
		/// Only the sinusoidal shape is wired in here; FirstOrderEffort and SecondOrderEffort run
		/// only when called directly.
		/// </summary>
		public void ComputeEffort()
		{
			SinusoidalEffort();
		}
		public void SinusoidalEffort()
		{
			if (!mutex.WaitOne(1000))
			{
				GlobalLogger.Log("BEH DEBUG", "SE Wait Failed!");
				return;
			}

			List<Data> data = new List<Data>();
			// A zero rate would divide by zero below, so a flat profile of 2560 zero-pressure
			// samples is published instead. The array is default-initialized, so every Time is 0
			// as well.
			if (_rate == 0) // SET BREATHING RATE
			{
				double[] time_flat = new double[2560];
				foreach (var x in time_flat) // SET TIME
				{
					data.Add(new Data() { Time = x, Pressure = 0 });
				}

				_pressureProfile = data;
				mutex.ReleaseMutex();
				OnPropertyChanged(new PropertyChangedEventArgs("PressureProfile"));
				return;
			}
			try
			{
				// Example: Rate 12 gives a 5 s breath and 2560 samples, where time[i] = i/512, so
				// sample 512 is t = 1 s.
				double BreathDuration = 60.0 / _rate;
				double[] time = new double[(int)(512 * BreathDuration)];

				double Duration, Time_End, ramp, v;
				int j, i;
				double k;

				double NewStart = 0;

				for (i = 0; i < time.Length; i++) // SET TIME
				{
					time[i] = i / 512.0;
				}

				// Insp Rise
				Time_End = 0;
				// InspRise 26 of a 5 s breath gives 1.3 s, so this loop runs i = 0..665. k =
				// 1/(4·1.3) makes the sine a quarter period long, so it reaches -InspPressure
				// exactly at the segment's end.
				Duration = _inspRise / 100.0 * BreathDuration;
				k = 1.0 / (Duration * 4.0);

				j = 0;
				for (i = 0; i < Duration * 512; i++)
				{
					// This bound check lets the percentages add up past 100: samples beyond the
					// breath are dropped, and the list still holds exactly one entry per time
					// index.
					if (i < time.Length)
					{
						// time[j] is time since the segment began, because j restarts at 0 for
						// each shaped segment while i counts across the whole breath. Inspiration
						// uses negative pressure and expiration positive.
						v = -_inspPressure * Math.Sin(2 * Math.PI * k * time[j]);
						data.Add(new Data() { Time = time[i], Pressure = v });
					}
					j++;
				}
				Time_End += Duration;

				// Insp Hold
				Duration = _inspHold / 100.0 * BreathDuration;
				// Loop bounds are cumulative end times in samples, so i continues where the
				// previous segment stopped, and a zero-percent segment adds no samples.
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = -_inspPressure });
					}
				}
				Time_End += Duration;

				// Insp Release
				Duration = _inspRelease / 100.0 * BreathDuration;
				k = 1.0 / (Duration * 4.0);

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						// Adding π/2 turns the sine into a cosine, so the release starts at
						// -InspPressure, matching the hold, and reaches 0 at the segment's end.
						v = -_inspPressure * Math.Sin(2 * Math.PI * k * time[j] + Math.PI / 2.0);
						data.Add(new Data() { Time = time[i], Pressure = v });
					}
					j++;
				}
				Time_End += Duration + NewStart;

				// Pause for Pause Percent
				Duration = _pause / 100.0 * BreathDuration;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = 0 });
					}
				}
				Time_End += Duration;

				// Exp Rise
				Duration = _expRise / 100.0 * BreathDuration;
				k = 1.0 / (Duration * 4.0);

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						// Mirrors the inspiratory rise with positive pressure, climbing to
						// ExpPressure.
						ramp = _expPressure * Math.Sin(2 * Math.PI * k * time[j]);
						data.Add(new Data() { Time = time[i], Pressure = ramp });
					}
					j++;
				}
				Time_End += Duration;

				// Exp Hold
				Duration = _expHold / 100.0 * BreathDuration;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = _expPressure });
					}
				}
				Time_End += Duration;

				// Exp Release
				Duration = _expRelease / 100.0 * BreathDuration;
				k = 1.0 / (Duration * 4.0);

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						v = _expPressure * Math.Sin(2 * Math.PI * k * time[j] + Math.PI / 2.0);
						data.Add(new Data() { Time = time[i], Pressure = v });
					}
					j++;
				}


				// When the segment percentages total less than 100, the rest of the breath is
				// padded with zero pressure, so the list always covers all time.Length samples.
				for (; i < time.Length; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = 0 });
					}
					j++;
				}
				_pressureProfile = data;
			}
			catch (Exception ex)
			{
				GlobalLogger.Log("Breath Effort Debug",
					"Exception: " +
					ex.Message +
					"\n\n" +
					ex.StackTrace
					);

			}
			finally
			{
				// Released in finally so an exception cannot hold the lock. The notification
				// follows outside the lock, so subscribers such as Write and the chart run
				// unlocked.
				mutex.ReleaseMutex();
			}
			OnPropertyChanged(new PropertyChangedEventArgs("PressureProfile"));
		}
		/// <summary>
		/// Uses the same segment layout as SinusoidalEffort, but rises and releases are
		/// exponentials with time constant k = Duration / 10. Each curve is within exp(-10), about
		/// 0.0045 %, of its target at the segment's end; for example, a 1.3 s rise gives k = 0.13
		/// s.
		/// </summary>
		public void FirstOrderEffort()
		{
			if (!mutex.WaitOne(1000))
			{
				GlobalLogger.Log("BEH DEBUG", "FOE Wait Failed!");
				return;
			}

			List<Data> data = new List<Data>();
			if (_rate == 0) // SET BREATHING RATE
			{
				double[] time_flat = new double[2560];
				foreach (var x in time_flat) // SET TIME
				{
					data.Add(new Data() { Time = x, Pressure = 0 });
				}

				_pressureProfile = data;
				mutex.ReleaseMutex();
				OnPropertyChanged(new PropertyChangedEventArgs("PressureProfile"));
				return;
			}
			try
			{
				double BreathDuration = 60.0 / _rate;
				double[] time = new double[(int)(512 * BreathDuration)];

				double Duration, Time_End, new_start;
				int j, i;
				double k;
				byte 系 = 10;

				for (i = 0; i < time.Length; i++) // SET TIME
				{
					time[i] = i / 512.0;
				}

				// Insp Rise
				Time_End = 0;
				Duration = _inspRise / 100.0 * BreathDuration;
				k = Duration / 系;

				j = 0;
				for (i = 0; i < Duration * 512; i++)
				{
					if (i < time.Length)
					{
						// Starts at 0 and approaches -InspPressure, leading into the hold level.
						new_start = (Math.Exp(- time[j] / k) - 1) * _inspPressure;
						data.Add(new Data() { Time = time[i], Pressure = new_start });
					}
					j++;
				}
				Time_End += Duration;

				// Insp Hold
				Duration = _inspHold / 100.0 * BreathDuration;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = -_inspPressure });
					}
				}
				Time_End += Duration;

				// Insp Release
				Duration = _inspRelease / 100.0 * BreathDuration;
				k = Duration / 系; 

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						// Starts at -InspPressure and decays toward 0.
						new_start = -Math.Exp(-time[j] / k) * _inspPressure;
						data.Add(new Data() { Time = time[i], Pressure = new_start });
					}
					j++;
				}
				Time_End += Duration;

				// Pause for Pause Percent
				Duration = _pause / 100.0 * BreathDuration;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = 0 });
					}
				}
				Time_End += Duration;

				// Exp Rise
				Duration = _expRise / 100.0 * BreathDuration;
				k = Duration / 系;

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						new_start = (1 - Math.Exp(-time[j] / k)) * _expPressure;
						data.Add(new Data() { Time = time[i], Pressure = new_start });
					}
					j++;
				}
				Time_End += Duration;

				// Exp Hold
				Duration = _expHold / 100.0 * BreathDuration;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = _expPressure });
					}
				}
				Time_End += Duration;

				// Exp Release
				Duration = _expRelease / 100.0 * BreathDuration;
				k = Duration / 系;

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						new_start = Math.Exp(-time[j] / k) * _expPressure;
						data.Add(new Data() { Time = time[i], Pressure = new_start });
					}
					j++;
				}

				for (; i < time.Length; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = 0 });
					}
					j++;
				}
				_pressureProfile = data;
			}
			catch (Exception ex)
			{
				GlobalLogger.Log("Breath Effort Debug",
					"Exception: " +
					ex.Message +
					"\n\n" +
					ex.StackTrace
					);

			}
			finally
			{
				mutex.ReleaseMutex();
			}
			OnPropertyChanged(new PropertyChangedEventArgs("PressureProfile"));
		}
		/// <summary>
		/// Adds an oscillating factor with angular frequency wd = 1 rad/s. phase = atan(wd·k), and
		/// dividing by sin(phase) scales the factor to exactly 1 at each segment's start.
		/// </summary>
		public void SecondOrderEffort()
		{
			if (!mutex.WaitOne(1000))
			{
				GlobalLogger.Log("BEH DEBUG", "SOE Wait Failed!");
				return;
			}

			List<Data> data = new List<Data>();
			if (_rate == 0) // SET BREATHING RATE
			{
				double[] time_flat = new double[2560];
				foreach (var x in time_flat) // SET TIME
				{
					data.Add(new Data() { Time = x, Pressure = 0 });
				}

				_pressureProfile = data;
				mutex.ReleaseMutex();
				OnPropertyChanged(new PropertyChangedEventArgs("PressureProfile"));
				return;
			}
			try
			{
				double BreathDuration = 60.0 / _rate;
				double[] time = new double[(int)(512 * BreathDuration)];

				double Duration, Time_End, new_start;
				int j, i;
				double k;
				double wd = 1.0;
				byte 系 = 10;
				double phase;

				for (i = 0; i < time.Length; i++) // SET TIME
				{
					time[i] = i / 512.0;
				}

				// Insp Rise
				Time_End = 0;
				Duration = _inspRise / 100.0 * BreathDuration;
				k = Duration / 系;
				phase = Math.Atan(wd * k);

				j = 0;
				for (i = 0; i < Duration * 512; i++)
				{
					if (i < time.Length)
					{
						// At t = 0 the bracket is 1 − 1 = 0, so the inspiratory rise starts from
						// zero pressure.
						new_start = (Math.Exp(- time[j] / k) * Math.Sin(wd * time[j] + phase) / Math.Sin(phase) - 1) * _inspPressure;
						data.Add(new Data() { Time = time[i], Pressure = new_start });
					}
					j++;
				}
				Time_End += Duration;

				// Insp Hold
				Duration = _inspHold / 100.0 * BreathDuration;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = -_inspPressure });
					}
				}
				Time_End += Duration;

				// Insp Release
				Duration = _inspRelease / 100.0 * BreathDuration;
				k = Duration / 系;
				phase = Math.Atan(wd * k);

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						new_start = -Math.Exp(-time[j] / k) * Math.Sin(wd * time[j] + phase) / Math.Sin(phase) * _inspPressure;
						data.Add(new Data() { Time = time[i], Pressure = new_start });
					}
					j++;
				}
				Time_End += Duration;

				// Pause for Pause Percent
				Duration = _pause / 100.0 * BreathDuration;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = 0 });
					}
				}
				Time_End += Duration;

				// Exp Rise
				Duration = _expRise / 100.0 * BreathDuration;
				k = Duration / 系;
				phase = Math.Atan(wd * k);

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						new_start = (1 - Math.Exp(-time[j] / k) * Math.Sin(wd * time[j] + phase) / Math.Sin(phase)) * _expPressure;
						data.Add(new Data() { Time = time[i], Pressure = new_start });
					}
					j++;
				}
				Time_End += Duration;

				// Exp Hold
				Duration = _expHold / 100.0 * BreathDuration;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = _expPressure });
					}
				}
				Time_End += Duration;

				// Exp Release
				Duration = _expRelease / 100.0 * BreathDuration;
				k = Duration / 系;
				phase = Math.Atan(wd * k);

				j = 0;
				for (; i < (Duration + Time_End) * 512; i++)
				{
					if (i < time.Length)
					{
						new_start = Math.Exp(-time[j] / k) * Math.Sin(wd * time[j] + phase) / Math.Sin(phase) * _expPressure;
						data.Add(new Data() { Time = time[i], Pressure = new_start });
					}
					j++;
				}

				for (; i < time.Length; i++)
				{
					if (i < time.Length)
					{
						data.Add(new Data() { Time = time[i], Pressure = 0 });
					}
					j++;
				}
				_pressureProfile = data;
			}
			catch (Exception ex)
			{
				GlobalLogger.Log("Breath Effort Debug",
					"Exception: " +
					ex.Message +
					"\n\n" +
					ex.StackTrace
					);

			}
			finally
			{
				mutex.ReleaseMutex();
			}
			OnPropertyChanged(new PropertyChangedEventArgs("PressureProfile"));
		}

		/// <summary>
		/// Maps a slider's VariableName to the matching property, whose setter recomputes the
		/// profile; unknown names fall through the switch and are ignored. Convert.ToByte throws
		/// OverflowException for numeric values outside 0–255.
		/// </summary>
		public void UpdateData(object sender, System.EventArgs e)
		{
			RadialSliderProperties props = sender as RadialSliderProperties;

			switch (props.VariableName)
			{
				case "breathing_rate":
					Rate = Convert.ToByte(props.SliderValue);
					break;
				case "spont_pause_percent":
					Pause = Convert.ToByte(props.SliderValue);
					break;
				case "spont_insp_pressure":
					InspPressure = Convert.ToByte(props.SliderValue);
					break;
				case "spont_exp_pressure":
					ExpPressure = Convert.ToByte(props.SliderValue);
					break;
				case "insp_rise":
					InspRise = Convert.ToByte(props.SliderValue);
					break;
				case "insp_hold":
					InspHold = Convert.ToByte(props.SliderValue);
					break;
				case "insp_release":
					InspRelease = Convert.ToByte(props.SliderValue);
					break;
				case "exp_rise":
					ExpRise = Convert.ToByte(props.SliderValue);
					break;
				case "exp_hold":
					ExpHold = Convert.ToByte(props.SliderValue);
					break;
				case "exp_release":
					ExpRelease = Convert.ToByte(props.SliderValue);
					break;
			}
		}
		/// <summary>
		/// Acts only on profile changes. Each change overwrites the relative file breath\current.in
		/// with one pressure per line, formatted in the invariant culture so decimals always use a
		/// period.
		/// </summary>
		public void Write(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != "PressureProfile") return;

			StreamWriter wr = new StreamWriter("breath\\current.in", false);
			foreach (var x in PressureProfile)
			{
				wr.WriteLine(x.Pressure.ToString(CultureInfo.InvariantCulture));
			}
			wr.Close();
		}
	}

}
