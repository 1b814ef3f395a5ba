using System;
using System.Linq;
using EldaRix.EC3;

namespace EldaRix.EC3.DataModel
{
    /// <summary>
    /// A delegate definition for ECU data change notifications.
    /// </summary>
    /// <param name="node">The node that was initiated the update chain</param>
    /// <param name="updatetime">The time of the update</param>
    public delegate void ECUDataUpdateDelegate(IECUDataNode node, DateTime updatetime);

    /// <summary>
    /// Possible return codes from ECU data set attempts.
    /// </summary>
    public enum DataSetResult
    {
        /// <summary>
        /// The data was succesfully set.
        /// </summary>
        Success,
        /// <summary>
        /// The data was succesfully set to an identical value, so no change was made.
        /// </summary>
        NoChange,
        /// <summary>
        /// The data exceeded the limits, so it was revised to be within limits.
        /// </summary>
        Clipped,
        /// <summary>
        /// The data was ignored as it exceeded the limits.
        /// </summary>
        OutOfRange,
        /// <summary>
        /// There is no data present, the default value should be used.
        /// </summary>
        NoData,
        /// <summary>
        /// The data set operation is not supported.
        /// </summary>
        NotSupported,
        /// <summary>
        /// The data was not in a suitable format to be interpered.
        /// </summary>
        FormatError,
        /// <summary>
        /// The data cannot be set as it is read-only.
        /// </summary>
        ReadOnly
    };

    // This describes the cell state of manipulated data
    [Flags] public enum ECUDataCellStatus
    {
        /// <summary>
        /// Only the values shown here are defined; the zero value means no status bit is set.
        /// </summary>
        None           = 0,
        /// <summary>
        /// Set once the cell holds a value.
        /// </summary>
        Initialized    = 0x0001,
        /// <summary>
        /// Increased and Decreased are separate bits so one change can be recorded in either
        /// direction.
        /// </summary>
        Increased      = 0x0002,
        Decreased      = 0x0004,
        /// <summary>
        /// Modified is 0x0006, the union of Increased and Decreased. A HasFlag(Modified) test is
        /// true only when both bits are set, so a test for any change has to mask with Modified and
        /// compare against zero.
        /// </summary>
        Modified       = 0x0006,
        /// <summary>
        /// Interpolated and Calibrated take their own bits, so either can be combined with the
        /// change direction bits.
        /// </summary>
        Interpolated   = 0x0008,
        Calibrated     = 0x0010
    };

    /// <summary>
    /// An interface used by file defined nodes in the ECU data tree as required for file updates.
    /// </summary>
    public interface IECUDataNode
    {
        /// <summary>
        /// Called by the data node when an update is required outside the normal update cycle.
        /// </summary>
        /// <param name="updatetime">The time of the update</param>
        void OnUpdate (DateTime updatetime);
    }
}
