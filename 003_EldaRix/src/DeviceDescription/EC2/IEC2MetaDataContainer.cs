namespace EldaRix.DeviceDescription.EC2
{
    /// <summary>
    /// An EC2 element that links itself to other parts of the document once every section has been
    /// read.
    /// </summary>
    public interface IEC2MetaDataContainer
    {
        /// <summary>
        /// Resolves the references of this element against the document.
        /// </summary>
        bool PostRead(EC2Document root);
    }
}
