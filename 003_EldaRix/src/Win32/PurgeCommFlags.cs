/*
 * Flags for purging serial queues; RxClear plus TxClear gives 0xC.
 */
using System;

namespace EldaRix.Win32
{
   [FlagsAttribute]
   public enum PurgeCommFlags : uint 
   {
      RxAbort = 0x2,
      RxClear = 0x8,
      TxAbort = 0x1,
      TxClear = 0x4
   }
}
