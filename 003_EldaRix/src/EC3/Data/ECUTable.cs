/*
 * Wraps a tabular item definition (a setting or a 2D, 3D or 4D table) and moves its MainData block
 * to and from an ECUSystem or a BinaryFile, always at MainAddress. The I/O methods return false
 * for a null target rather than throwing. Otherwise they return the result of the ECUSystem or
 * BinaryFile call. The value methods pass edits and reads straight to MainData.
 */
using System;

using EldaRix.EC3.DataModel;
using EldaRix.VirtualECUManagement;
using EldaRix.Data;
using EldaRix.IO;

namespace EldaRix.EC3.Data
{
    public class ECUTable : UserItem
    {
        public ECUTable(Ec3UserItem itemdef)
            : base(itemdef)
        {
            // Only these four item types are accepted. Any other type throws, even though the base
            // constructor has already run.
            if (  itemdef.UserItemType != Ec3UserItemType.Setting
               && itemdef.UserItemType != Ec3UserItemType.Table2d
               && itemdef.UserItemType != Ec3UserItemType.Table3d
               && itemdef.UserItemType != Ec3UserItemType.Table4d)
                throw new Exception("Table() - Attempt to initialise with a non-tabular definition.");
        }

        public bool SetupLoad(ECUSystem ecu)
        {
            // A missing ECU is reported as false rather than as an exception, and every I/O method
            // here follows that rule.
            if (ecu == null)
                return false;

            return ecu.LoadAddressRange(MainAddress);
        }

        public bool SetupSend(ECUSystem ecu)
        {
            if (ecu == null)
                return false;
            return ecu.SendAddressRange(MainAddress, MainData, 0);
        }

        public bool GetLoadedData(ECUSystem ecu)
        {
            if (ecu == null)
                return false;
            // Hands MainData and MainAddress to the ECU, which fills the block. The result is
            // whatever the ECU reports.
            return ecu.GetLoadedData(MainData, MainAddress, 0);
        }


        public bool LoadFromBinaryFile(BinaryFile datafile)
        {
            if (datafile == null)
                return false;
            return datafile.LoadBlob(MainData, MainAddress, 0);
        }

        public bool SendToBinaryFile(BinaryFile datafile)
        {
            if (datafile == null)
                return false;

            // An item still marked IsVirgin is never written and reports false, just as a null
            // file does.
            if (IsVirgin)
                return false;

            return datafile.SaveBlob(MainData, MainAddress, 0);
        }

        /// <summary>
        /// altered is set by MainData and only passed through here.
        /// </summary>
        public bool SetValues(uint x, uint y, string[,] values, DataStringFormat flags, out bool altered)
        {
            return MainData.SetValues(x, y, values, flags, out altered);
        }

        public bool SetValue(string value, DataStringFormat flags, out bool altered)
        {
            return MainData.SetValue(value, flags, out altered);
        }

        public DataCell GetCell(uint x, uint y, DataStringFormat format)
        {
            return MainData.GetCell(x, y, 0, format);
        }

    }
}
