/*
 * Builds one breath of a pressure waveform as a list of samples taken 500 times per second. Every
 * property setter stores its value and rebuilds the whole list through ComputeEffort, so
 * PressureProfile stays null until a setter first runs and is replaced on each change. The breath
 * fills one period of 60 / Rate seconds as consecutive sections: inspiratory rise, hold and
 * release, a pause, expiratory rise, hold and release, then zeros to the end. Section lengths are
 * byte percentages of the period. Inspiration is drawn as negative values, and expiration takes
 * the sign of ExpPressure.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AltaLor.Isl
{
    public class BreathProfileGenerator
    {
        /// <summary>
        /// Breaths per minute; zero gives a flat 5 second profile, and any other value sets the
        /// period to 60 / Rate seconds.
        /// </summary>
        private float _rate = 12f;
        public float Rate
        {
            get
            {
                return _rate;
            }

            set
            {
                _rate = value;
                ComputeEffort();
            }
        }

        /// <summary>
        /// Magnitude of the inspiratory curve; ComputeEffort negates it, so the default of 5 gives
        /// samples down to -5.
        /// </summary>
        private float _inspPressure = 5f;
        public float InspPressure
        {
            get
            {
                return _inspPressure;
            }

            set
            {
                _inspPressure = value;
                ComputeEffort();
            }
        }

        /// <summary>
        /// Like the other duration bytes, ComputeEffort reads this as a percentage of the breath
        /// period: 26 at 12 breaths per minute is 1.3 s, or 650 samples.
        /// </summary>
        private byte _inspRise = 26;
        public byte InspRise
        {
            get
            {
                return _inspRise;
            }

            set
            {
                _inspRise = value;
                ComputeEffort();
            }
        }

        private byte _inspRelease = 24;
        public byte InspRelease
        {
            get
            {
                return _inspRelease;
            }

            set
            {
                _inspRelease = value;
                ComputeEffort();
            }
        }

        /// <summary>
        /// Sinusoidal draws each curved section as a quarter sine. SinusoidalExponentialDecay keeps
        /// the sine rises but turns both release sections into a sine that hands over to an
        /// exponential decay. Exponential draws every curved section as an exponential approach.
        /// </summary>
        public enum BreathProfileType
        {
            Sinusoidal,
            SinusoidalExponentialDecay,
            Exponential,
        }

        public const float SamplingRate = 500;
        public const float PassivePatientPeriod = 5; //seconds

        /// <summary>
        /// Only ComputeEffort fills this; a list assigned through the public setter is replaced at
        /// the next property change.
        /// </summary>
        private List<float> _pressureProfile = null;

        public List<float> PressureProfile { get => _pressureProfile; set => _pressureProfile = value; }
        private BreathProfileType _profileType = BreathProfileType.Sinusoidal;
        public BreathProfileType ProfileType { get => _profileType;
            set
            {
                _profileType = value;
                ComputeEffort();
            }
        }

        /// <summary>
        /// ComputeEffort uses this as a percentage of the period for a zero-pressure gap after the
        /// inspiratory release.
        /// </summary>
        private byte _pause = 0; //10ms
        public byte Pause { get => _pause;
            set
            {
                _pause = value;
                ComputeEffort();
            }
        }

        /// <summary>
        /// The expiratory curves scale by this value without negating it, so its sign sets which
        /// way expiration swings.
        /// </summary>
        private float _expPressure = 0; //+- X cmH2O
         
        public float ExpPressure {
            get => _expPressure;
            set
            {
                _expPressure = value;
                ComputeEffort();
            }
         }
        private byte _inspHold = 0; //10ms
        private byte _expRise = 0; //10ms
        private byte _expHold = 0; //10ms
        private byte _expRelease = 0; //10ms

        public byte InspHold { get => _inspHold;
            set
            {
                _inspHold = value;
                ComputeEffort();
            }
        }
        public byte ExpRise { get => _expRise;
            set
            {
                _expRise = value;
                ComputeEffort();
            }
        }
        public byte ExpHold { get => _expHold;
            set
            {
                _expHold = value;
                ComputeEffort();
            }
        }
        public byte ExpRelease { get => _expRelease;
            set
            {
                _expRelease = value;
                ComputeEffort();
            }
        }

        /// <summary>
        /// Rebuilds the profile from scratch. Each section loop advances sampleCounter up to that
        /// section's end time times SamplingRate, and timeCounter carries the summed end time of
        /// the earlier sections. Samples past the period are counted but not stored, so if the
        /// percentages sum past 100 the later sections are cut off; if they sum below 100, the
        /// final loop pads with zeros.
        /// </summary>
        private void ComputeEffort()
        {
            _pressureProfile = new List<float>();

            if (this._rate == 0)
            {
                // 500 samples per second for 5 seconds gives 2500 zero samples.
                for (int i = 0; i < SamplingRate * PassivePatientPeriod; ++i)
                {
                    this._pressureProfile.Add(0);
                }

                return;
            }

            
            //Compute hold in seconds
            double period = (60.0 / this._rate); //period in seconds
            double timeCounter = 0;

            //Generate time axis data
            double[] timeAxis = new double[(int)(SamplingRate * period)];
            // The array length is truncated to an integer: 12 breaths per minute gives 5 s and
            // 2500 samples, and 7 gives 8.571 s and 4285 samples.
            for(int i=0; i<timeAxis.Length; ++i)
            {
                timeAxis[i] = i / (double)SamplingRate;
            }
            //Position within the current curve section
            int timeAxisCounter = 0;
            //Position within the whole profile
            int sampleCounter = 0;


            double holdTime, decayTime, Y;
            // Only the Exponential generator uses this; it divides each section length by it to
            // get that section's decay time constant.
            byte NormalizationFactor = 10;
            

            //Sinusoidal and exponential generator
            if (ProfileType != BreathProfileType.Exponential)
            {
                var exponentialDecay = new List<double>();
                double plateauPressure;
                double timeCounterJump = 0;
                double frequency;
                bool exponentialDecayFound;

                //Generate Insp sinusoidal curve and Exp sinusoidal or exponentially decaying curve
                //**Insp profile**
                holdTime = (_inspRise / 100.0) * period;
                // A quarter of this sine's period equals the section length, so the curve goes
                // from 0 to its peak exactly at the section end; 1.3 s gives about 0.192 Hz.
                frequency = 1.0 / (holdTime * 4.0);
                timeAxisCounter = 0;

                // timeAxisCounter restarts at 0 for each curved section so the curve is evaluated
                // from its own start, while sampleCounter keeps the position in the whole profile.
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        Y = -this._inspPressure * Math.Sin(2 * Math.PI * frequency * timeAxis[timeAxisCounter]);
                        this._pressureProfile.Add((float)Y);
                    }
                }
                timeCounter += holdTime;
                //**End of Insp profile**

                //**Insp plateau**
                holdTime = _inspHold / 100.0 * period;
                // Plateau loops write a constant level and need no time axis.
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        this._pressureProfile.Add(-1.0f * this._inspPressure);
                    }
                }

                //Reference pressure used for the exponential decay time
                if (this._pressureProfile.Count > 51)
                {
                    // Uses sample 51 when the list has more than 51 samples, else the last sample,
                    // else the negated inspiratory pressure. Only the decay-time formulas read
                    // this value. With the defaults, sample 51 lies in the rise at t = 0.102 s, at
                    // about -0.61.
                    plateauPressure = this._pressureProfile[51];
                }
                else if (this._pressureProfile.Count > 0)
                {
                    plateauPressure = this._pressureProfile[this._pressureProfile.Count - 1];
                }
                else
                {
                    plateauPressure = -1.0f * this._inspPressure;
                }
                timeCounter += holdTime;
                //**End of Insp plateau**

                //**Exp profile**
                holdTime = (_inspRelease / 100.0) * period;
                // frequency follows the same quarter-period rule as the rise; it feeds the sine
                // branch and the sine part of the decay branch.
                frequency = 1.0 / (holdTime * 4.0);
                exponentialDecayFound = false;
                timeAxisCounter = 0;

                if (ProfileType != BreathProfileType.SinusoidalExponentialDecay)
                {
                    for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                    {
                        if (sampleCounter < timeAxis.Length)
                        {
                            // Shifting the phase by π/2 turns the sine into a cosine, so the curve
                            // starts at -InspPressure, where the rise peaked, and reaches zero at
                            // the section end.
                            Y = -this._inspPressure * Math.Sin(2 * Math.PI * frequency * timeAxis[timeAxisCounter] + Math.PI / 2);
                            this._pressureProfile.Add((float)Y);
                        }
                    }
                }
                else
                {
                    // With the defaults, a 1.2 s release gives RR = 50, and with plateauPressure
                    // near -0.61 the decay time is 10 / (50 - 0.31), about 0.20 s.
                    double RR = 60 / holdTime;
                    decayTime = 10.0 / (RR + plateauPressure / 2.0);
                    int JumpPoint = 0;

                    // The loop condition re-reads timeCounterJump on every pass, so setting it
                    // inside the loop lengthens this same section by the samples skipped in the
                    // jump.
                    for (; sampleCounter < (holdTime + timeCounter + timeCounterJump) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                    {
                        if (sampleCounter < timeAxis.Length)
                        {
                            double sinY = -this._inspPressure * Math.Sin(2 * Math.PI * frequency * timeAxis[timeAxisCounter] + Math.PI / 2);
                            // The decay list grows by one entry per pass, and JumpPoint never
                            // passes timeAxisCounter, so every entry read later is already filled.
                            double expY = -this._inspPressure * Math.Exp(-timeAxis[timeAxisCounter] / decayTime);
                            exponentialDecay.Add(expY);

                            double dydxSin = -this._inspPressure * Math.Cos(2 * Math.PI * frequency * timeAxis[timeAxisCounter] + Math.PI / 2) * 2 * Math.PI * frequency;
                            double dydxExp = -this._inspPressure * (-1.0 / decayTime) * Math.Exp(-(timeAxis[timeAxisCounter] / decayTime));

                            // The sine is emitted until its slope first reaches the decay's slope;
                            // after that, every remaining sample comes from the decay curve.
                            if (!exponentialDecayFound)
                            {
                                if (dydxSin >= dydxExp)
                                {
                                    exponentialDecayFound = true;

                                    //Find first point of the decay above the sine wave
                                    double pointWithJump = exponentialDecay.FirstOrDefault(point => point > sinY);
                                    if (pointWithJump != 0)
                                    {
                                        JumpPoint = exponentialDecay.FindIndex(point => point == pointWithJump);
                                        timeCounterJump = (timeAxisCounter - JumpPoint) / SamplingRate;
                                    }
                                    else
                                    {
                                        // When no such sample is found, JumpPoint stays 0 and the
                                        // decay is played from its start.
                                        Console.WriteLine("Error finding point where exp > sine");
                                    }
                                    this._pressureProfile.Add((float)exponentialDecay[JumpPoint]);
                                    ++JumpPoint;
                                }
                                else
                                {
                                    this._pressureProfile.Add((float)sinY);
                                }
                            }
                            else
                            {
                                this._pressureProfile.Add((float)(exponentialDecay[JumpPoint]));
                                ++JumpPoint;
                            }
                        }
                    }
                }
                // The next section starts after the release, including any length the jump added.
                timeCounter += holdTime + timeCounterJump;
                //**End of Exp profile**

                //**Pause**
                holdTime = this._pause / 100.0 * period;
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        this._pressureProfile.Add(0f);
                    }
                }
                timeCounter += holdTime;
                //**End of Pause**

                //**Exp rise**
                holdTime = this._expRise / 100.0 * period;
                // The expiratory rise uses the same quarter-sine rule as the inspiratory rise,
                // scaled by ExpPressure.
                frequency = 1.0 / (holdTime * 4.0);
                timeAxisCounter = 0;
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        Y = this._expPressure * Math.Sin(2 * Math.PI * frequency * timeAxis[timeAxisCounter]);
                        this._pressureProfile.Add((float)Y);
                    }
                }
                timeCounter += holdTime;
                //**End of Exp rise**

                //**Exp hold**
                holdTime = this._expHold / 100.0 * period;
                
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        this._pressureProfile.Add(this._expPressure);
                    }
                }
                timeCounter += holdTime;
                //**End of Exp hold**

                //**Exp release**
                holdTime = this._expRelease / 100.0 * period;
                frequency = 1.0 / (holdTime * 4.0);
                exponentialDecayFound = false;
                timeAxisCounter = 0;

                if (ProfileType != BreathProfileType.SinusoidalExponentialDecay)
                {
                    for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                    {
                        if (sampleCounter < timeAxis.Length)
                        {
                            Y = this._expPressure * Math.Sin(2 * Math.PI * frequency * timeAxis[timeAxisCounter] + Math.PI / 2);
                            this._pressureProfile.Add((float)Y);
                        }
                    }
                }
                else
                {
                    //Identify point where both functions meet, and start decay
                    double RR = 60 / holdTime;
                    // This reuses plateauPressure from the inspiratory side.
                    decayTime = 10.0 / (RR + plateauPressure / 2.0);
                    int JumpPoint = 0;
                    // Resetting these stops the inspiratory jump from lengthening this section and
                    // restarts the decay indices at this section's first sample.
                    timeCounterJump = 0;
                    exponentialDecay.Clear();

                    for (; sampleCounter < (holdTime + timeCounter + timeCounterJump) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                    {
                        if (sampleCounter < timeAxis.Length)
                        {
                            double sinY = this._expPressure * Math.Sin(2 * Math.PI * frequency * timeAxis[timeAxisCounter] + Math.PI / 2);
                            double expY = this._expPressure * Math.Exp(-timeAxis[timeAxisCounter] / decayTime);
                            exponentialDecay.Add(expY);

                            double dydxSin = this._expPressure * Math.Cos(2 * Math.PI * frequency * timeAxis[timeAxisCounter] + Math.PI / 2) * 2 * Math.PI * frequency;
                            double dydxExp = this._expPressure * (-1.0 / decayTime) * Math.Exp(-(timeAxis[timeAxisCounter] / decayTime));

                            if (!exponentialDecayFound)
                            {
                                // The comparisons are reversed from the inspiratory release
                                // because ExpPressure is not negated. The switch comes when the
                                // sine falls at least as steeply as the decay, and the decay
                                // resumes from its first sample below the sine.
                                if (dydxSin <= dydxExp)
                                {
                                    exponentialDecayFound = true;

                                    //Find first point of the decay below the sine wave
                                    double pointWithJump = exponentialDecay.FirstOrDefault(point => point < sinY);
                                    if (pointWithJump != 0)
                                    {
                                        JumpPoint = exponentialDecay.FindIndex(point => point == pointWithJump);
                                        timeCounterJump = (timeAxisCounter - JumpPoint) / SamplingRate;
                                    }
                                    else
                                    {
                                        Console.WriteLine("Error finding point where exp > sine");
                                    }
                                    this._pressureProfile.Add((float)exponentialDecay[JumpPoint]);
                                    ++JumpPoint;
                                }
                                else
                                {
                                    this._pressureProfile.Add((float)sinY);
                                }
                            }
                            else
                            {
                                this._pressureProfile.Add((float)(exponentialDecay[JumpPoint]));
                                ++JumpPoint;
                            }
                        }
                    }
                }
                //**End of Exp release**
            }




            //Exponential generator
            else
            {
                //Generate Insp curve and Exp curve
                holdTime = (_inspRise / 100.0) * period;
                // The time constant is a tenth of the section, so by the section end the curve has
                // covered 1 - e^-10 of its range; a 1.3 s section gives 0.13 s.
                decayTime = holdTime / NormalizationFactor;
                timeAxisCounter = 0;
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                {

                    if (sampleCounter < timeAxis.Length)
                    {
                        // The curve falls from 0 toward -InspPressure.
                        double Yy = (Math.Exp(-(timeAxis[timeAxisCounter] / decayTime)) - 1.0) * _inspPressure;
                        this._pressureProfile.Add((float)Yy);
                    }
                }
                timeCounter += holdTime;

                //**Insp plateau**
                holdTime = _inspHold / 100.0 * period;
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        this._pressureProfile.Add(-1.0f * this._inspPressure);
                    }
                }
                timeCounter += holdTime;
                //**End of Insp plateau**


                holdTime = (_inspRelease / 100.0) * period;
                decayTime = holdTime / NormalizationFactor;
                timeAxisCounter = 0;
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        // The curve starts at -InspPressure and decays toward 0.
                        double Yy = -Math.Exp(-(timeAxis[timeAxisCounter]/ decayTime)) * _inspPressure;
                        this._pressureProfile.Add((float)Yy);
                    }
                }
                timeCounter += holdTime;

                
                //**Pause**
                holdTime = this._pause / 100.0 * period;
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        this._pressureProfile.Add(0f);
                    }
                }
                timeCounter += holdTime;
                //**End of Pause**

                //**Exp rise**
                holdTime = this._expRise / 100.0 * period;
                decayTime = holdTime / NormalizationFactor;
                timeAxisCounter = 0;
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        // The curve rises from 0 toward ExpPressure.
                        double Yy = (1.0 - Math.Exp(-(timeAxis[timeAxisCounter] / decayTime))) * this._expPressure;
                        this._pressureProfile.Add((float)Yy);
                    }
                }
                timeCounter += holdTime;
                //**End of Exp rise**

                //**Exp hold**
                holdTime = this._expHold / 100.0 * period;

                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        this._pressureProfile.Add(this._expPressure);
                    }
                }
                timeCounter += holdTime;
                //**End of Exp hold**

                //**Exp release**
                holdTime = this._expRelease / 100.0 * period;
                decayTime = holdTime / NormalizationFactor;
                timeAxisCounter = 0;
                for (; sampleCounter < (holdTime + timeCounter) * SamplingRate; ++sampleCounter, ++timeAxisCounter)
                {
                    if (sampleCounter < timeAxis.Length)
                    {
                        // The curve decays from ExpPressure toward 0.
                        double Yy = Math.Exp(-(timeAxis[timeAxisCounter]/ decayTime)) * this._expPressure;
                        this._pressureProfile.Add((float)Yy);
                    }
                }
                //**End of Exp release**

            }
            
            //Fill the rest of the period with zero pressure
            while (sampleCounter < timeAxis.Length)
            {
                // This padding runs for every profile type and also covers sections that ended
                // early.
                this._pressureProfile.Add(0f);
                ++sampleCounter;
            }
        }
    }
}
