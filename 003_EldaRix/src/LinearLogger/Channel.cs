/*
 * A source record that adds a channel mode and a user interval to the parent, type, segment and
 * address the base constructor checks and stores.
 */
namespace EldaRix.LinearLogger
{
    public class Channel : SourceRecordBase
    {
        public ChannelMode Mode { get; protected set; }

        public UserInterval Interval { get; protected set; }

        public Channel(ILinearLogger parent, SourceType type, ushort segment, ushort address, ChannelMode mode, UserInterval interval) : base(parent, type, segment, address)
        {
            Mode = mode;
            Interval = interval;
        }
    }
}
