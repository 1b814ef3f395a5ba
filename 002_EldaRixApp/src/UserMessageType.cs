/*
 * Message display flags, one bit each, so options combine: Warning | YesNo is 18.
 */
using System;

namespace EldaRix.App
{
  #region ENUMS
  [Flags]
  public enum UserMessageType
  {
    Default=0,
    Query=1,
    Warning=2,
    CriticalWarning=4,
    Error=8,
    YesNo=16,
    Cancel=32,
    Help=64,
    ShowAgain=128,
  }
  #endregion
}
