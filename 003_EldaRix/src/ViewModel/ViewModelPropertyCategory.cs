/*
 * Flag categories for view-model properties; Data plus Layout gives 0x03.
 */
using System;

namespace EldaRix.ViewModel
{
   [Flags]
   public enum ViewModelPropertyCategory
   {
      None    = 0x00,
      Data    = 0x01,
      Layout  = 0x02,
      Setting = 0x04
   }
}
