/*
 * Controls a power supply over a serial line with a binary telegram protocol. The nested Telegram
 * class builds query and send-data frames (info byte, channel, object, payload, 16-bit sum) and
 * parses replies; io writes one frame and turns the reply into a Telegram or null. GetIdentifier
 * must run first: it caches Id, MaxVolts and MaxCurrent, and the setpoint and readback methods
 * return false or 0.0 while either maximum is still 0. Each public setter first switches the
 * channel to remote control and ignores whether that step worked.
 */
using System;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace EldaRix.IO.Serial.TestEquipment
{
    public class EAPS2000PowerSupply : SerialDevice
    {
        public enum TelegramType:int { Query=0, Response=1, SendData=2 }

        public String Id { get; protected set; }
        public Double MaxVolts { get; protected set; } // Volts
        public Double MaxCurrent { get; protected set; } //< Amps

        public EAPS2000PowerSupply()
            :base(null)
        {
            // Zero maxima mark the device as not yet identified; setvoltage, setcurrent and
            // getoutputvalues refuse to run until GetIdentifier has read real values.
            MaxVolts = 0.0;
            MaxCurrent = 0.0;
        }

        private Telegram io(Telegram query, Byte ndataexpected)
        {
            try
            {
                // A reply has three header bytes before the data and two checksum bytes after it,
                // hence the five extra bytes.
                Byte[] response = new Byte[ndataexpected+5];

                // Write the query
                this.Write(query.Message.Length, query.Message);

                // Read the response
                int n;
                this.ReadWithTimeout(response.Length, response, out n, 500, 100);
                // No bytes within the read timeouts counts as no reply.
                if (n == 0)
                    return null;

                // Leaves a 50 ms gap after each reply before the next telegram can be written.
                Thread.Sleep(50);

                return Telegram.FromResponse(response, n);
            }
            catch
            {
                // Any exception while writing, reading or parsing is reported as null, the same as
                // no reply.
                return null;
            }
        }

        private String getidentifier()
        {
            // Object 0x00 on channel 0 returns up to 16 text bytes; the text ends at the first
            // control byte below 0x20.
            Telegram recv = io(Telegram.NewQuery(0x00, 0x00, 16), 16);
            if (recv == null)
                return null;

            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < recv.Message.Length; i++)
            {
                if (recv.Message[i] < 0x20)
                    break;
                builder.Append((char)recv.Message[i]);
            }
            return builder.ToString();
        }

        private Double getmaxvolts()
        {
            Telegram recv = io(Telegram.NewQuery(0x02, 0x00, 4), 4);
            // A failed read gives 0.0, which keeps the setters disabled.
            if (recv == null || !recv.IsValid)
                return 0.0;

            // The float arrives most significant byte first; reversing it gives the order
            // BitConverter reads on a little-endian host.
            Array.Reverse(recv.Message, 0, recv.Message.Length);
            return BitConverter.ToSingle(recv.Message, 0);
        }

        private Double getmaxamps()
        {
            Telegram recv = io(Telegram.NewQuery(0x03, 0x00, 4), 4);
            if (recv == null || !recv.IsValid)
                return 0.0;

            Array.Reverse(recv.Message, 0, recv.Message.Length);
            return BitConverter.ToSingle(recv.Message, 0);
        }

        private Boolean switchremotemanual(Byte ch, Boolean remote)
        {
            Byte[] data = new Byte[2];
            data[0] = (Byte)0x10;
            data[1] = (Byte)(remote ? 0x10 : 0x00);
            // Uses object 0x36 with 0x10 in the first data byte, where setonoff uses the same
            // object with 0x01. The single reply data byte is 0 on success.
            Telegram recv = io(Telegram.NewSendDataCommand(0x36, ch, data), 1);
            if (recv == null)
                return false;

            if (recv.Message[0] != 0)
                return false;
            return true;
        }

        private Boolean setonoff(Byte ch, Boolean on)
        {
            Byte[] data = new Byte[2];
            data[0] = (Byte)0x01;
            data[1] = (Byte)(on ? 0x01 : 0x00);
            Telegram recv = io(Telegram.NewSendDataCommand(0x36, ch, data), 1);
            if (recv==null)
                return false;

            if (recv.Message[0] != 0)
                return false;
            return true;
        }

        private Boolean setvoltage(Byte ch, Double volts)
        {
            if (MaxVolts == 0.0)
                return false;

            // Only accept voltages in range [0,maxvolts]
            if (volts < 0.0) volts = 0.0;
            if (volts > MaxVolts) volts = MaxVolts;
            
            // Setpoints are a fraction of the maximum scaled to 25600: with MaxVolts 84 and 42 V,
            // w = 12800 (0x3200), sent as 0x32 then 0x00.
            UInt16 w = (UInt16)Math.Round(25600.0 * volts / MaxVolts);
            // Rounding can still land on full scale; this keeps w at or below 25600.
            if (w > 25600) w = 25600;

            // Put this in the fucking odd endianness format
            Byte[] data = new Byte[2];
            data[0] = (Byte)(w >> 8);
            data[1] = (Byte)(w & 0xFF);

            Telegram response = io(Telegram.NewSendDataCommand(0x32, ch, data), 1);
            if (response==null)
                return false;

            if (response.Message[0] != 0)
                return false;
            return true;
        }

        private Boolean setcurrent(Byte ch,Double amps)
        {
            if (MaxCurrent == 0.0)
                return false;

            // Only accept currents in range [0,maxamps]
            if (amps < 0.0)
                amps = 0.0;
            if (amps > MaxCurrent)
                amps = MaxCurrent;

            // Same scaling as setvoltage: with MaxCurrent 10 and 2.5 A, w = 6400 (0x1900).
            UInt16 w = (UInt16)Math.Round(25600.0 * amps / MaxCurrent);
            if (w > 25600) w = 25600;

            // Put this in the fucking odd endianness format
            Byte[] data = new Byte[2];
            data[0] = (Byte)(w >> 8);
            data[1] = (Byte)(w & 0xFF);

            Telegram response = io(Telegram.NewSendDataCommand(0x33, ch, data), 1);
            if (response == null)
                return false;

            if (response.Message[0] != 0)
                return false;
            return true;
        }

        private Boolean getoutputvalues(Byte ch, out Double volts, out Double amps)
        {
            volts = 0.0;
            amps = 0.0;
            
            if (MaxVolts== 0.0 || MaxCurrent == 0.0)
                return false;

            // Read back current setting
            Telegram response = io(Telegram.NewQuery(0x47, ch, 6), 6);
            if (response == null)
                return false;

            // Put this in the fucking odd endianness format
            UInt16 wv = (UInt16)((response.Message[2] << 8) + response.Message[3]);
            UInt16 wi = (UInt16)((response.Message[4] << 8) + response.Message[5]);

            // Inverse of the setpoint scaling: wv 12800 with MaxVolts 84 gives 42 V.
            volts = MaxVolts * wv / 25600.0;
            amps = MaxCurrent * wi / 25600.0;

            return true;
        }

        public String GetIdentifier()
        {
            // Identifier first, then both maxima; a failed maximum query stores 0.0, which
            // disables the setters again.
            Id = getidentifier();
            MaxVolts = getmaxvolts();
            MaxCurrent = getmaxamps();
            return Id;
        }

        public Boolean SwitchOnOff(Byte channel, Boolean on)
        {
            switchremotemanual(channel, true);
            return setonoff(channel, on);
        }

        public Boolean SetVoltage(Byte channel, Double volts)
        {
            switchremotemanual(channel, true);
            // Adds 0.05 V to the request before scaling, so 12.0 V is sent as 12.05 V and then
            // clamped to MaxVolts.
            return setvoltage(channel, volts+0.05);
        }

        public Boolean SetCurrentLimit(Byte channel, Double amps)
        {
            switchremotemanual(channel, true);
            return setcurrent(channel, amps);
        }

        public Double GetOutputVoltage(Byte channel)
        {
            Double v, i;
            // A failed read returns 0.0, which cannot be told apart from a real 0 V output.
            if (!getoutputvalues(channel, out v, out i))
                return 0.0;
            return v;
        }

        public Double GetOutputCurrent(Byte channel)
        {
            Double v, i;
            if (!getoutputvalues(channel, out v, out i))
                return 0.0;
            return i;
        }

        /// <summary>
        /// One protocol frame, built for sending by the two public constructors or parsed from a
        /// reply by FromResponse.
        /// </summary>
        public class Telegram
        {
            public Byte Object{get; protected set;}
            public TelegramType Type{get; protected set;}
            public Byte Channel{get; protected set;}
            public Byte[] Message {get; protected set;}
            /// <summary>
            /// True for frames built here; for parsed replies only when both checksum and header
            /// match.
            /// </summary>
            public Boolean IsValid{get; protected set;}

            private Telegram()
            {
                Type = TelegramType.Response;
                IsValid = false;
            }

            public Telegram(Byte obj, Byte ch, Byte[] data)
            {
                if (data == null)
                    throw new ArgumentNullException("Data content cannot be null.");
                if (data.Length == 0)
                    throw new ArgumentException("Data cannot be empty.");

                Object = obj;
                Type = TelegramType.SendData;
                Channel = ch;
                IsValid = true;

                // Five extra bytes are reserved for info byte, ch byte, obj byte and 16-bit checksum
                Message = new Byte[data.Length + 5];

                // Telegram transmission synchronisation character
                Byte b = (Byte)((data.Length-1) & 0x0F);
                b |= 0x30; // Synchronisation bytes
                b |= 0xC0; // Send data command
                // Info byte: the low nibble is the data length minus one, so payloads of 1 to 16
                // bytes fit; two data bytes give 0x01|0x30|0xC0 = 0xF1.
                Message[0] = b;
                // Only bit 0 of the channel is sent, so the channel is 0 or 1.
                Message[1] = (Byte)(ch & 0x01);
                Message[2] = obj;
                Array.Copy(data, 0, Message, 3, data.Length);

                // 16-bit sum of every byte before the checksum, wrapping on overflow, stored high
                // byte first.
                UInt16 sum = 0;
                for (int i = 0; i < data.Length + 3; i++)
                    sum += Message[i];
                Message[3 + data.Length] = (Byte)(sum >> 8);
                Message[4 + data.Length] = (Byte)(sum & 0xFF);

            }

            public Telegram(Byte obj, Byte ch,Byte nin)
            {
                // nin must be at least 1; values above 16 do not fit in the length nibble.
                if(nin<1)
                    throw new ArgumentOutOfRangeException("Number of bytes expected cannot be zero for query.");

                Object = obj;
                Type = TelegramType.Query;
                Channel = ch;
                IsValid = true;

                Message = new Byte[5];

                // The low nibble asks for nin data bytes, minus one: nin 4 gives 0x03|0x30|0x40 =
                // 0x73.
                Byte b = (Byte)((nin-1) & 0x0F);
                b |= 0x30; // Synchronisation bytes
                b |= 0x40; // Query command
                Message[0] = b;
                Message[1] = (Byte)(ch & 0x01);
                Message[2] = obj;

                UInt16 sum = 0;
                for (int i = 0; i < 3; i++)
                    sum += Message[i];
                Message[3] = (Byte)(sum >> 8);
                Message[4] = (Byte)(sum & 0xFF);
            }

            public static Telegram NewSendDataCommand(Byte obj,Byte ch, Byte[] data)
            {
                return new Telegram(obj, ch, data);
            }

            public static Telegram NewQuery(Byte obj, Byte ch, Byte nin)
            {
                return new Telegram(obj, ch, nin);
            }

            public static Telegram FromResponse(Byte[] data, int length)
            {
                if (data == null) return null;
                // Six bytes is three header bytes, one data byte and two checksum bytes.
                if( (length<6)
                    || (data.Length<length))
                    return null; // Minimum response has six bytes

                Telegram t = new Telegram();
                t.IsValid = false;

                // byte 0 = info byte
                // byte 1 = ch
                // byte 2 = object
                // byte 3..(length-3) data
                // byte (length-1) = low result sum
                // byte (length-2) =  high result sum
                Byte ndata = (Byte)(data[0] & 0x0F);
                // The payload length comes from the info byte's low nibble plus one, not from
                // length.
                t.Message = new Byte[ndata + 1];

                t.Channel = data[1];
                t.Object = data[2];
                Array.Copy(data, 3, t.Message, 0, t.Message.Length);

                UInt16 i = 0;
                Int32 j;
                // The sum over bytes 0 to length-3 must equal the big-endian value in the last two
                // bytes, and the info byte's upper nibble must be 0x8. For a six-byte reply
                // starting 0x80,0x00,0x36,0x00 the sum is 0xB6, so the last two bytes must be
                // 0x00,0xB6.
                for (j = 0; j < length - 2; j++)
                    i += data[j];
                UInt16 checksum = data[length-1];
                checksum += (UInt16)(data[length-2] << 8);

                // Check sum matches
                if (i == checksum)
                    // Check sync bytes and command header matches
                    if ((data[0] & 0xF0) == 0x80)
                        t.IsValid = true;

                return t;
            }
        }
    }
}
