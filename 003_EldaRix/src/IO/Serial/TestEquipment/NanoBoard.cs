/*
 * Exchanges fixed six-byte binary frames with a board. Each request carries a 16-bit id and a
 * 32-bit parameter; each reply carries a 16-bit status and a 32-bit value, all little-endian.
 * DoRequest is the general entry point, while GetIdentifier sends id 0 and renders the raw reply
 * as text.
 */
using System;
using System.Text;

namespace EldaRix.IO.Serial.TestEquipment
{
    /// <summary>
    /// NanoBoard class
    /// </summary>
    public class NanoBoard : SerialDevice
    {
        public enum Response
        {
            None=0,
            Short=1,
            OK=2,
            Error=3,
            Unknown=4,
            Other=5
        }
 
 
        /// <summary>
        /// Both buffers are reused on every call; GetIdentifier reads the receive buffer that
        /// getResponse has just filled.
        /// </summary>
        private Byte[] m_TxBuffer = new Byte[6];
        private Byte[] m_RxBuffer = new Byte[6];

        public NanoBoard()
            :base(null)
        {}

        private void sendRequest(UInt16 id, UInt32 param)
        {
            // For id 0x0102 and param 0x0A0B0C0D the bytes sent are 02 01 0D 0C 0B 0A.
            m_TxBuffer[0] = (Byte)(id & 255);
            m_TxBuffer[1] = (Byte)(id >> 8);
            m_TxBuffer[2] = (Byte)(param & 255);
            m_TxBuffer[3] = (Byte)(param >> 8);
            m_TxBuffer[4] = (Byte)(param >> 16);
            m_TxBuffer[5] = (Byte)(param >> 24);
            Write(6, m_TxBuffer);
        }

        private Response getResponse(out UInt32 value)
        {
            Int32 n = 0;
            value = 0;
            ReadWithTimeout(6, m_RxBuffer, out n, 1000, 10);
            // None means nothing arrived and Short means a partial frame; value stays 0 in both
            // cases.
            if (n == 0)
                return Response.None;
            if (n < 6)
                return Response.Short;
            UInt16 response = (UInt16)(m_RxBuffer[0] + (m_RxBuffer[1] << 8));
            value = (UInt32)(m_RxBuffer[2] + (m_RxBuffer[3] << 8) + (m_RxBuffer[4] << 16) + (m_RxBuffer[5] << 24));
            // Status codes 1, 2 and 3 map to OK, Unknown and Error; any other code is Other.
            switch (response)
            {
                case 1: return Response.OK;
                case 2: return Response.Unknown;
                case 3: return Response.Error;
                default: return Response.Other;
            }
        }

        public String GetIdentifier()
        {
            // Get the identifer
            sendRequest(0, 0);
            UInt32 value;
            // The identifier reply must not start with a status code from 1 to 3. All six of its
            // bytes are shown as text, with non-printable bytes as dots.
            if (getResponse(out value) != Response.Other)
                return null;

            // Process the response
            StringBuilder builder = new StringBuilder();
            for (Int32 i = 0; i < 6; i++)
                if (m_RxBuffer[i] < 0x20 || m_RxBuffer[i] > 127)
                    builder.Append('.');
                else
                    builder.Append((Char)m_RxBuffer[i]);
            return builder.ToString();
        }

        public Response DoRequest(UInt16 id, UInt32 param, out UInt32 value)
        {
            sendRequest(id, param);
            return getResponse(out value);
        }

    }
}
