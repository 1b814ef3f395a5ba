using System;

namespace EldaRix.App.Files
{
  #region ENUMS

  /// <summary>
  /// Flags, so each single type must stay a distinct power of two for the combined categories to
  /// work.
  /// </summary>
  [Flags]
  public enum ApplicationFileType
  {
    None = 0x00,
    Any = 0x01,

    BoxFile = 0x02,
    IntelHex = 0x04,
    IntelHexSlave = 0x08,
    Ec2Template = 0x10,
    Ec3Template = 0x20,
    Chipfile = 0x40,
    Project = 0x80,
    LoggedData = 0x100,
    ZipFile = 0x200,
    ZippedBoxFile = 0x400,

    // combined custom categories
    AllTemplates = Ec3Template | Ec2Template,

    // ECU software can be sent to ECUs as box files, zipped box files and IntelHex files. 
    ECUSofwareSources = BoxFile | IntelHex | IntelHexSlave | ZippedBoxFile
  };

  #endregion
}
