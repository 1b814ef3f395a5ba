using EldaRix.TextFile.Structured;

namespace EldaRix.DeviceDescription.EC2
{
    /// <summary>
    /// A keyed entry of an EC2 section that reads itself from its own open block and writes itself
    /// as a new block into the section it belongs to.
    /// </summary>
    public interface IEC2ReadWritable
    {
        /// <summary>
        /// Reads the entry from its block, adding any problems found to errors.
        /// </summary>
        bool Read(StructuredTextBlock block, EC2DocumentErrorList errors);

        /// <summary>
        /// Adds the entry as a block to the given section.
        /// </summary>
        bool Write(StructuredTextBlock parentSection);
    }
}
