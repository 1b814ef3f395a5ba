using System;

namespace EldaRix.Identifiers
{
    /// <summary>
    /// Flags enum, so a single result can combine several bits, for example SameFamily | SameModel
    /// = 3. NoMatch is 0, so HasFlag(NoMatch) is true for every value; test for it with equality
    /// instead.
    /// </summary>
    [Flags]
    public enum DeviceFileMatch : uint
    {
        NoMatch = 0,        //No match at all. Chipfile is not eligible for download.
        SameFamily = 1,     //Chip in the same family. 
        SameModel = 1 << 1, //Chip should be the same model.
        SameAudience = 1 << 2, //Chip has been tailored for that sales channel.
        /// <summary>
        /// The earlier, same and later variant bits are separate, so code can set more than one of
        /// them.
        /// </summary>
        EarlierVariant = 1 << 3, 
        SameVariant = 1 << 4,   //Chip should be the same variant.
        LaterVariant = 1 << 5,
        SameFirmware = 1 << 6,  //Both logical firmware and functional version are the same.
        /// <summary>
        /// Two firmware comments here call the logical firmware the same yet describe opposite
        /// functional versions; go by the member names.
        /// </summary>
        RelatedEarlierFirmare = 1 << 7,  //Logical firmware is the version as the reference but the functional version is earlier.
        RelatedLaterFirmware = 1 << 8, //Logical firmware is the version as the reference but the functional version is later.
        EarlierFirmware = 1 << 9,
        LaterFirmware = 1 << 10, //Logical firmware version is the same but the functional version is later.
        MuchEarlierFirmware = 1 << 11, 
        MuchLaterFirmware = 1 << 12,
        /// <summary>
        /// The file-format bits, 13 and 14, are independent of the firmware bits.
        /// </summary>
        PreviousFileFormat = 1 << 13, 
        ObsoleteFileFormat = 1 << 14
    }
}
