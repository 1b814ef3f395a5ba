using EldaRix.IO;

namespace EldaRix.EC3.Data
{
    /// <summary>
    /// A user item whose value is read as a snapshot from a running ECU, and read back scaled in
    /// the unit the template defines it in.
    /// </summary>
    public class Channel : UserItem
    {
        public Channel(Ec3UserItem definition)
            : base(definition)
        {
        }

        /// <summary>
        /// The value scaled by the template's scaling into its defining unit, or the plain value
        /// without scaling.
        /// </summary>
        public double DefiningUnitScaledValue
        {
            get
            {
                if (Definition.OutputAxis != null && Definition.OutputAxis.IsScalingDefined)
                {
                    return Definition.OutputAxis.Scaling.ScaleValue(DecimalValue);
                }
                return DecimalValue;
            }
        }

        /// <summary>
        /// The presented text followed by the defining unit's symbol, when there is one.
        /// </summary>
        public string TextWithUnitSymbol
        {
            get
            {
                if (string.IsNullOrEmpty(DefiningUnitSymbol)) return Text;
                return Text + " " + DefiningUnitSymbol;
            }
        }

        /// <summary>
        /// Reads the item's current value from the ECU with one real-time pass, trying up to
        /// attempts times. The system must not be running real-time already.
        /// </summary>
        public bool TakeSnapshot(ECUSystem system, int attempts)
        {
            if (system == null) return false;

            if (system.AddRealtime(MainData, MainAddress, 0, true) == null) return false;

            try
            {
                for (int n = 0; n < attempts; n++)
                {
                    if (system.RunRealtimeOnce()) return true;
                }
                return false;
            }
            finally
            {
                system.RemoveRealtime(MainData);
            }
        }
    }
}
