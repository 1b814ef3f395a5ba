/*
 * Flag results of an Intel HEX read; Complete is zero, and each failure is its own bit, so TimeOut
 * plus CheckSumFail gives 640.
 */
namespace EldaRix.TextFile.IntelHex
{
   using System;
 
   [Flags]
   public enum IntelHexReadResult
   {
      Complete           =   0,
      ParametersInvalid  =   1,
      NoStream           =   2,
      NotStarted         =   4,
      CharsBeforeColon   =   8,
      IllegalCharacter   =  16,
      NotTerminated      =  32,
      PartTerminated     =  64,
      TimeOut            = 128,
      OverLimit          = 256,
      CheckSumFail       = 512
   }
}
