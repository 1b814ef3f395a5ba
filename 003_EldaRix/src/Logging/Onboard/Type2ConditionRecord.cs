/*
 * Packs and unpacks one onboard-logger condition record in six bytes. The first three hold the
 * source type and a 22-bit address, laid out as in the channel record. Byte 3 packs action, test
 * and sign, and bytes 4–5 hold a 16-bit threshold. Write and Read map the shared
 * DataLoggerConditionTestType to the Type 2 codes and back, and a first byte of 0xFF marks an
 * empty record in both directions.
 */
using System;

namespace EldaRix.Logging.Onboard
{
    public class Type2ConditionRecord : DataLoggerConditionRecord
    {
        public override byte RecordLength
        {
            get
            {
                return (byte)Type2DataLogger.ConditionRecordLength;
            }
        }

        /// <summary>
        /// Returns without writing when data is null; source type None fills all six bytes with
        /// 0xFF.
        /// </summary>
        public override void Write(byte[] data, int offset)
        {
            if (data == null)
            {
                return;
            }

            if (SourceType != DataLoggerSourceDataType.None)
            {
                byte sourcecode = encodeSourceType(SourceType);
                data[offset] = (byte)(sourcecode + (byte)((AbsoluteAddress & 0x3F0000) >> 16));
                data[offset + 1] = (byte)(AbsoluteAddress & 0xFF);
                data[offset + 2] = (byte)((AbsoluteAddress & 0xFF00) >> 8);

                // The low nibble is the action value minus 1, so values 1–16 fit. Higher values
                // spill into the test bits, and a value of 0 becomes 0xFF.
                data[offset + 3] = (byte)((byte)ActionType - 1);

                Type2DataLoggerEvaluationTestType tt;

                switch (TestType)
                {
                    case DataLoggerConditionTestType.LessThan:
                        tt = Type2DataLoggerEvaluationTestType.LessThan;
                        break;
                    case DataLoggerConditionTestType.LessThanOrEqual:
                        tt = Type2DataLoggerEvaluationTestType.LessThanOrEqual;
                        break;
                    case DataLoggerConditionTestType.Equal:
                        tt = Type2DataLoggerEvaluationTestType.Equal;
                        break;
                    case DataLoggerConditionTestType.MoreThanOrEqual:
                        tt = Type2DataLoggerEvaluationTestType.MoreThanOrEqual;
                        break;
                    case DataLoggerConditionTestType.MoreThan:
                        tt = Type2DataLoggerEvaluationTestType.MoreThan;
                        break;
                    default:
                        // An unmapped test type throws after bytes 0–3 have already been written.
                        throw new Exception("Attempt to write Type 2 Data Logger condition record with invalid eval type.");

                }

                // The test code goes in bits 4–6 and the sign flag in bit 7, so action 2 with test
                // code 4 and Signed gives 0x01 | 0x40 | 0x80 = 0xC1.
                data[offset + 3] |= (byte)((byte)tt << 4);

                if (Signed)
                {
                    data[offset + 3] |= 0x80;
                }

                // Only two threshold bytes exist, stored little-endian: a 16-bit 0x1234 stores
                // 0x34, 0x12. Top16Only sources shift first, so a 24-bit 0x123456 and a 32-bit
                // 0x12345678 both store 0x34, 0x12.
                switch (SourceType)
                {
                    case DataLoggerSourceDataType.Data_8bit:
                        data[offset + 4] = (byte)(Threshold & 0xFF);
                        data[offset + 5] = 0x00;
                        break;
                    case DataLoggerSourceDataType.Data_16bit:
                        data[offset + 4] = (byte)(Threshold & 0xFF);
                        data[offset + 5] = (byte)(Threshold >> 8);
                        break;
                    case DataLoggerSourceDataType.Data_24bit_Top16Only:
                        data[offset + 4] = (byte)(Threshold >> 8);
                        data[offset + 5] = (byte)(Threshold >> 16);
                        break;
                    case DataLoggerSourceDataType.Data_32bit_Top16Only:
                        data[offset + 4] = (byte)(Threshold >> 16);
                        data[offset + 5] = (byte)(Threshold >> 24);
                        break;
                    default:
                        // Any other source type stores a zero threshold.
                        data[offset + 4] = data[offset + 5] = 0x00;
                        break;
                }
            }
            else
            {
                data[offset] = data[offset + 1] = data[offset + 2] = data[offset + 3] = data[offset + 4] = data[offset + 5] = 0xFF;
            }
        }

        /// <summary>
        /// Clears first, so a false result for null data or an empty record leaves default values.
        /// </summary>
        public override bool Read(byte[] data, int offset)
        {
            Clear();

            if (data == null)
            {
                return false;
            }

            if (data[offset] == 0xFF)
            {
                return false;
            }

            SourceType = decodeSourceType(data[offset]);

            AbsoluteAddress = ((uint)(data[offset] & 0x3F) << 16) + data[offset + 1] + ((uint)data[offset + 2] << 8);

            // A byte 3 of 0xC1 decodes to action value 2, test code 4 (MoreThan) and Signed.
            ActionType = (DataLoggerConditionActionType)((data[offset + 3] & 0x0F) + 1);

            switch ((data[offset + 3] & 0x70) >> 4)
            {
                case 0:
                    TestType = DataLoggerConditionTestType.LessThan;
                    break;
                case 1:
                    TestType = DataLoggerConditionTestType.LessThanOrEqual;
                    break;
                case 2:
                    TestType = DataLoggerConditionTestType.Equal;
                    break;
                case 3:
                    TestType = DataLoggerConditionTestType.MoreThanOrEqual;
                    break;
                case 4:
                    TestType = DataLoggerConditionTestType.MoreThan;
                    break;
                default:
                    // Codes 5–7 return false, but source type, address and action are already set
                    // by then.
                    return false;
            }

            Signed = ((data[offset + 3] & 0x80) == 0x80);

            // Rebuilt as an unsigned 16-bit value for every source type, so 0x34, 0x12 gives
            // 0x1234. It is not shifted back for Top16Only sources and not sign-extended when
            // Signed is set.
            Threshold = (long)(data[offset + 4] + (data[offset + 5] << 8));

            return true;
        }
    }
}
