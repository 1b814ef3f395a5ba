/*
 * Read stages in the order a record's characters arrive: start, two length, four address, two
 * type, data pairs, two checksum, two terminator.
 */
namespace EldaRix.TextFile.IntelHex
{
   public enum ReadIntelHexStage
   {
      NotStarted,
      Length1stChar,
      Length2ndChar,
      Address1stChar,
      Address2ndChar,
      Address3rdChar,
      Address4thChar,
      Type1stChar,
      Type2ndChar,
      Data1stChar,
      Data2ndChar,
      Checksum1stChar,
      Checksum2ndChar,
      Terminator1stChar,
      Terminator2ndChar,
      Complete
   }
}
