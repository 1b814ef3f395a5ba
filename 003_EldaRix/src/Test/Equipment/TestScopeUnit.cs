/*
 * Defines an abstract oscilloscope interface for tests and implements it for a two-channel
 * PicoScope unit. SetChannel stores each channel's hardware range and scalar, and both SetTrigger
 * and getSampleV use them to convert between volts and raw counts. SetTimebase fixes the sample
 * count, capture length, timebase index and time unit, and Run fails until it has succeeded. Run
 * fills the raw buffers and time array that the measurement methods and SaveToCSV read afterwards.
 * Most calls that reach the unit refuse to act when no handle is open.
 */
using System;
using System.Text;
using System.Linq;
using System.Threading;

using EldaRix.IO.Serial;
using EldaRix.IO.USB.TestEquipment.Pico;

namespace EldaRix.Test.Equipment
{
    public abstract class TestScopeUnit : TestEquipment
    {
        public TestScopeUnit(string key, bool oninit)
            : base(key, oninit)
        {
        }

        public abstract bool SetChannel(int nChannel, bool enable, bool isDCcoupling, double vRange, double scalar);
        public abstract bool SetTrigger(int nChannel, bool enable, double thresholdV, bool isFalling, int delayPercent, int autoTrigger_ms);
        public abstract bool SetTimebase(double usInterval, int nSamples, bool oversample);
        public abstract bool Run(bool chA, bool chB, int oversampleFactor, double timeOut);
        public abstract bool SaveToCSV(string pathName);
        public abstract double? GetMaxVolts(int nChannel, int? start, int? end);
        public abstract double? GetMinVolts(int nChannel, int? start, int? end);
        public abstract double? GetMeanVolts(int nChannel, int? start, int? end, out double stdDeviation);
        public abstract string GetSerialNumber();
        public abstract int GetSampleDataLength();
        public abstract double GetSampleLengthMicroseconds();
    }
    public class TestPico2000ScopeUnit : TestScopeUnit
    {
        /// <summary>
        /// Per-channel calibration and capture state; Range is the selected hardware range in
        /// volts, not the requested value.
        /// </summary>
        private struct Channel
        {
            // scalar applied to the measured voltage
            public double Scalar;
            // +/- range, in actual V
            public double Range;
            // buffer (null if not used)
            public short[] Buffer;
        }
        /// <summary>
        /// Unit handle; 0 means closed, and a non-positive result from OpenUnit counts as failure.
        /// </summary>
        short m_Handle;
        Channel[] m_Channels;
        int m_Timebase;
        /// <summary>
        /// m_Samples starts as the count chosen by SetTimebase and is then replaced by the count
        /// Run actually receives, so later runs allocate that size until SetTimebase is called
        /// again.
        /// </summary>
        int m_Samples;
        int m_Unit;
        double m_Interval;
        int[] m_Times;

        public TestPico2000ScopeUnit(string key, bool oninit)
            : base(key, oninit)
        {
            m_Channels = new Channel[2];
        }

        /// <summary>
        /// Closes any unit already open first, so a repeated Open releases the earlier handle.
        /// </summary>
        public override bool Open()
        {
            Close();
            m_Handle = PicoScope.OpenUnit();
            return m_Handle > 0;
        }

        public override void Close()
        {
            if (m_Handle > 0)
                PicoScope.CloseUnit(m_Handle);
            m_Handle = 0;
        }

        /// <summary>
        /// Rejects a zero scalar and a non-positive range because both are later used as divisors.
        /// Returns true once the request is sent, without checking the driver's result.
        /// </summary>
        public override bool SetChannel(int nChannel, bool enable, bool isDCcoupling, double vRange, double scalar)
        {
            if (m_Handle < 1)
                return false;
            if (nChannel < 0 || nChannel > 1)
                return false;
            if (scalar == 0 || vRange <= 0)
                return false;
            // Picks the largest hardware range not above the request, or 10 mV for anything under
            // 20 mV. For example, 1.5 V gives 1500 mV and so the 1 V range, and 25 V gives the 20
            // V range. r2 keeps the same range in volts for later scaling.
            int mV = (int)(vRange*1000);

            PicoScope.Range r = PicoScope.Range.Range_10MV;
            double r2 =0.01;
            if (mV >= 20)
            {
                r = PicoScope.Range.Range_20MV;
                r2 = 0.02;
            }
            if (mV >= 50)
            {
                r = PicoScope.Range.Range_50MV;
                r2 = 0.05;
            }
            if (mV >= 100)
            {
                r = PicoScope.Range.Range_100MV;
                r2 = 0.100;
            }
            if (mV >= 200)
            {
                r = PicoScope.Range.Range_200MV;
                r2 = 0.200;
            }
            if (mV >= 500)
            {
                r = PicoScope.Range.Range_500MV;
                r2 = 0.5;
            }
            if (mV >= 1000)
            {
                r = PicoScope.Range.Range_1V;
                r2 = 1;
            }
            if (mV >= 2000)
            {
                r = PicoScope.Range.Range_2V;
                r2 = 2;
            }
            if (mV >= 5000)
            {
                r = PicoScope.Range.Range_5V;
                r2 = 5;
            }
            if (mV >= 10000)
            {
                r = PicoScope.Range.Range_10V;
                r2 = 10;
            }
            if (mV >= 20000)
            {
                r = PicoScope.Range.Range_20V;
                r2 = 20;
            }

            m_Channels[nChannel].Scalar = scalar;
            m_Channels[nChannel].Range = r2;
            PicoScope.Channel ch = nChannel == 0 ? PicoScope.Channel.ChannelA : PicoScope.Channel.ChannelB;
            PicoScope.SetChannel(m_Handle,ch, (short)(enable ? 1 : 0),(short)(isDCcoupling ? 1 : 0), r);
            return true;
        }

        public override bool SetTrigger(int nChannel, bool enable, double thresholdV, bool isFalling, int delayPercent, int autoTrigger_ms)
        {
            if (m_Handle < 1)
                return false;
            if (nChannel < 0 || nChannel > 1)
                return false;
            // Converts the threshold to volts at the scope input, clamps it to the channel range,
            // and maps it to ADC counts using 32767 for positive and 32768 for negative full
            // scale. For example, 2.5 V with scalar 1 on the 5 V range gives 16383, and -2.5 V
            // gives -16384.
            double v = thresholdV / m_Channels[nChannel].Scalar;
            if (v > m_Channels[nChannel].Range)
                v = m_Channels[nChannel].Range;
            if (v < -m_Channels[nChannel].Range)
                v = -m_Channels[nChannel].Range;
            double v_adc;
            v_adc = v / m_Channels[nChannel].Range;
            short adc;
            if (v_adc >= 0)
                adc = (short)(v_adc * (32767));
            else
                adc = (short)(-v_adc * (-32768));
            short timeout;
            // The auto-trigger time is clamped to the short range instead of wrapping when cast.
            if (autoTrigger_ms > 32767)
                timeout = 32767;
            else if (autoTrigger_ms < -32768)
                timeout = -32768;
            else
                timeout = (short)autoTrigger_ms;
            PicoScope.SetTrigger2(m_Handle, (short)(enable ? nChannel : 5), adc,(short)(isFalling ? 1 : 0),delayPercent,timeout);
            return true;
        }

        /// <summary>
        /// Tries timebase indices 0 to 22 in order and keeps the first one whose period times the
        /// returned sample count, divided by 1000, reaches usInterval. If none does, the values
        /// from index 22 are kept. A zero result clears the interval and sample count, so Run
        /// refuses to start.
        /// </summary>
        public override bool SetTimebase(double usInterval, int nSamples, bool oversample)
        {
            if (m_Handle < 1)
                return false;
            int n = 0;
            int period = 0;
            double n_interval = 0;
            short u = 0;
            int msamples = 0;
            for (n = 0; n < 23; ++n)
            {
                PicoScope.GetTimebase(m_Handle, (short)n, nSamples, out period, out u, 1, out msamples);
                // For example, period 100 with msamples 2000 gives 200, so a request of 150 stops
                // the search at this index.
                n_interval = period * msamples / 1e3;
                if (n_interval >= usInterval)
                    break;
            }
            // n is 23 only when the loop ran out; clamping it matches the last index actually
            // queried.
            if (n > 22)
                n = 22;
            if (n_interval == 0)
            {
                m_Interval = 0;
                m_Samples = 0;
                return false;
            }
            m_Interval = n_interval;
            m_Samples = msamples;
            m_Timebase = n;
            m_Unit = u;
            return true;
        }

        /// <summary>
        /// Needs a handle, a successful SetTimebase and at least one channel. It allocates fresh
        /// raw buffers for the chosen channels and nulls the others, so measurements and the CSV
        /// see only channels captured in this run.
        /// </summary>
        public override bool Run(bool chA, bool chB, int oversampleFactor, double timeOut)
        {
            if (m_Handle < 1 || m_Samples == 0 || m_Interval == 0 || (!chA && !chB))
                return false;
            // Create a buffer for each channel representing the raw data
            if (chA)
                m_Channels[0].Buffer = new short[m_Samples];
            else
                m_Channels[0].Buffer = null;
            if (chB)
                m_Channels[1].Buffer = new short[m_Samples];
            else
                m_Channels[1].Buffer = null;
            int ready = -1;
            int timeIndisposed;
            PicoScope.RunBlock(m_Handle,m_Samples,(short)m_Timebase,1,out timeIndisposed);
            DateTime start = DateTime.Now;
            // timeOut is in seconds; the driver is polled about once per millisecond until it
            // reports ready.
            while ((DateTime.Now - start).TotalSeconds <= timeOut)
            {
                ready = PicoScope.Isready(m_Handle);
                if (ready > 0)
                    break;
                Thread.Sleep(1); // be nice to power settings
            }
            // On timeout the capture is stopped and both buffers are cleared, so measurement calls
            // return null instead of reading stale data.
            if (ready <= 0) // Needs to return 1 for SUCCESS
            {
                PicoScope.Stop(m_Handle);
                m_Channels[0].Buffer = null;
                m_Channels[1].Buffer = null;
                return false;
            }
            short[] bufA = chA ? m_Channels[0].Buffer : null;
            short[] bufB = chB ? m_Channels[1].Buffer : null;
            short returned_units;
            int[] times = new int[m_Samples];
            // Copies the times and raw values for the captured channels, using the time unit
            // chosen by SetTimebase.
            int returned_samples = PicoScope.GetTimesAndValues(m_Handle, times, bufA, bufB, null, null, out returned_units, (short)m_Unit, m_Samples);
            if (returned_samples <= 0)
            {
                m_Channels[0].Buffer = null;
                m_Channels[1].Buffer = null;
                return false;
            }
            // The returned count replaces m_Samples, which bounds every later loop over the
            // buffers and times.
            m_Samples = returned_samples;
            m_Times = times;
            return true;
        }

        /// <summary>
        /// Writes a header of the time unit name and the captured channel names, then one row per
        /// sample: the raw time followed by voltages from getSampleV. Any exception while writing
        /// gives false.
        /// </summary>
        public override bool SaveToCSV(string pathName)
        {
            if ((m_Channels[0].Buffer == null && m_Channels[1].Buffer == null) || m_Times == null)
                return false;
            try
            {
                using (System.IO.StreamWriter f = new System.IO.StreamWriter(pathName))
                {
                    // Unit values outside 0 to 5 leave the first header cell empty.
                    switch (m_Unit)
                    {
                        case 0:
                            f.Write("Femtoseconds");
                            break;
                        case 1:
                            f.Write("Picoseconds");
                            break;
                        case 2:
                            f.Write("Nanoseconds");
                            break;
                        case 3:
                            f.Write("Microseconds");
                            break;
                        case 4:
                            f.Write("Milliseconds");
                            break;
                        case 5:
                            f.Write("Seconds");
                            break;
                    }
                    f.Write(",");
                    if (m_Channels[0].Buffer != null)
                    {
                        f.Write("Channel A");
                        f.Write(",");
                    }
                    if (m_Channels[1].Buffer != null)
                    {
                        f.Write("Channel B");
                    }
                    f.WriteLine();
                    for (int n = 0; n < m_Samples; ++n)
                    {
                        f.Write(m_Times[n]);
                        f.Write(",");
                        if (m_Channels[0].Buffer != null)
                        {
                            f.Write(getSampleV(m_Channels[0].Buffer[n],0));
                            f.Write(",");
                        }
                        if (m_Channels[1].Buffer != null)
                        {
                            f.Write(getSampleV(m_Channels[1].Buffer[n],1));
                        }
                        f.WriteLine();
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ex.ToString();
                return false;
            }
        }

        public override int GetSampleDataLength()
        {
            return m_Samples;
        }

        public override double GetSampleLengthMicroseconds()
        {
            return m_Interval;
        }

        /// <summary>
        /// Reverses the trigger mapping. For example, raw 16383 on the 5 V range with scalar 2
        /// gives about 5.0 V, and raw -32768 gives -Range times Scalar.
        /// </summary>
        private double getSampleV(short raw, int ch)
        {
            if (raw >= 0)
                return (raw/(32767.0))*m_Channels[ch].Range*m_Channels[ch].Scalar;
            else
                return (raw/(-32768.0))*(-m_Channels[ch].Range)*m_Channels[ch].Scalar;
        }

        /// <summary>
        /// Defaults to the whole capture, swaps a reversed pair, then clamps to the buffer. Start
        /// 10 and end 3 become 3 to 10; with 1000 samples, start 5000 and no end becomes 999 to
        /// 5000 and then 999 to 999. Fails for a bad channel, an empty capture or a channel without
        /// a buffer.
        /// </summary>
        private bool validateStartEnd(int nChannel, int? start, int? end, out int s, out int e)
        {
            s = e =0;
            if (nChannel < 0 || nChannel > 1 || m_Samples < 1)
                return false;
            if (m_Channels[nChannel].Buffer == null)
                return false;

            s = start.HasValue ? start.Value : 0;
            e = end.HasValue ? end.Value : m_Samples-1;
            int ss;
            if (e < s)
            {
                ss = e;
                e = s;
                s = ss;
            }
            if (s < 0)
                s = 0;
            if (e >= m_Samples)
                e = m_Samples - 1;
            if (s > e)
                return false;
            return true;
        }

        /// <summary>
        /// Each sample goes through getSampleV, so the result is in scaled volts; an invalid range
        /// gives null.
        /// </summary>
        public override double? GetMaxVolts(int nChannel, int? start, int? end)
        {
            int s, e;
            if (!validateStartEnd(nChannel, start, end, out s, out e))
                return null;
            double max = Double.MinValue;
            for (int n = s;n<=e;++n)
            {
                double v = getSampleV(m_Channels[nChannel].Buffer[n], nChannel);
                max = Math.Max(v, max);
            }
            return max;
        }

        public override double? GetMinVolts(int nChannel, int? start, int? end)
        {
            int s, e;
            if (!validateStartEnd(nChannel, start, end, out s, out e))
                return null;
            double min = Double.MaxValue;
            for (int n = s; n <= e; ++n)
            {
                double v = getSampleV(m_Channels[nChannel].Buffer[n], nChannel);
                min = Math.Min(v, min);
            }
            return min;
        }

        /// <summary>
        /// Makes two passes: first the mean, then the population standard deviation, dividing by N
        /// rather than N-1. For example, samples of 1 V and 3 V give a mean of 2 V and a deviation
        /// of 1 V.
        /// </summary>
        public override double? GetMeanVolts(int nChannel, int? start, int? end, out double stdDeviation)
        {
            stdDeviation = 0;
            int s, e;
            if (!validateStartEnd(nChannel, start, end, out s, out e))
                return null;
            int N = e - s + 1;
            double mean = 0;
            for (int n = s; n <= e; ++n)
            {
                double v = getSampleV(m_Channels[nChannel].Buffer[n], nChannel);
                mean += v;
            }
            mean /= N;
            // Second pass for standard deviation - first pass assigned for mean
            double sigma2 = 0;
            for (int n = s; n <= e; ++n)
            {
                double v = getSampleV(m_Channels[nChannel].Buffer[n], nChannel);
                v -= mean;
                v *= v;
                sigma2 += v;
            }
            sigma2 /= N;
            stdDeviation = Math.Sqrt(sigma2);
            return mean;
        }

        /// <summary>
        /// Returns null without a handle; otherwise it returns whatever the driver writes into a
        /// 128-character buffer for the info code passed.
        /// </summary>
        public override string GetSerialNumber()
        {
            if (m_Handle < 1)
                return null;
            StringBuilder v = new StringBuilder();
            const int bufflen = 128;
            PicoScope.GetUnitInfo(m_Handle, v, bufflen, 4);
            return v.ToString();
        }


    }
}
