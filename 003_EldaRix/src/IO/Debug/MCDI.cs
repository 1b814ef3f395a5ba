/*
 * Exposes the native debugger library MCDI.DLL to managed code through platform invoke, binding
 * each static extern method by name to a DLL export with no managed logic in between.
 * InitializeLocal reports a Result code, and memory calls report success as a bool. The runtime
 * loads the DLL on the first call to any method, so a missing DLL surfaces then as an exception.
 */
using System.Runtime.InteropServices;

namespace EldaRix.IO.Debug
{
    // This class is a wrapper for marshalling single DLL functions 
    // It does not use COM because that is heavy and overkill instead it uses 
    // the underlying dll marshalling which is lighter and doesnt require registration

    /// <summary>
    /// RENTEVAN Clean Debugger Interface Wrapper
    /// </summary>
    public static class MCDI
    {
        /// <summary>
        /// Explicit values keep each member equal to the integer the native side returns, since the
        /// enum is marshalled as its underlying 4-byte int; renumbering would misreport results.
        /// </summary>
        public enum Result { 
            Success = 0,
            InternalError = 1,
            LibraryDidNotLoad = 2,
            FunctionDidNotLoad = 3,
            LibraryDidNotInit = 4,
            FailedToStartServer = 5,
            FailedToLocateSystem = 6,
            FailedToLocateDevice = 7,
            FailedToLocateCore = 8
        }

        /// <summary>
        /// CharSet.Ansi converts both strings to single-byte ANSI text; InitializeLocal is the only
        /// method here with string parameters.
        /// </summary>
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern Result InitializeLocal( string library,  string server,  int ndevice);
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern void UnInitialize();
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public  static extern void ResetTarget( bool halt) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern void RunTarget() ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern void StopTarget() ;
        /// <summary>
        /// A bool return is marshalled by default as a 4-byte Win32 BOOL, so any nonzero native
        /// value reads as true.
        /// </summary>
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool IsTargetRunning() ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern uint GetInstructionPointer() ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern void StepTarget( int nsteps) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern void ClearAllTargetBreakPoints() ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern uint SetTargetBreakPoint( uint address) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern void ClearTargetBreakPoint( uint id) ;
        /// <summary>
        /// The ref parameter passes a pointer to the caller's variable, so the native read writes
        /// its result straight into it.
        /// </summary>
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool ReadByte( uint address,  ref byte value) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool Read16BitData( uint address,  ref ushort value) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool Read32BitData( uint address,  ref uint value) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool WriteByte( uint address,  byte value) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool Write16BitData( uint address,  ushort value) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool Write32BitData( uint address,  uint value) ;
        /// <summary>
        /// The byte array is pinned and passed as a pointer, so native writes land in the caller's
        /// array; it must hold at least nbytes bytes, because only the count reaches the DLL.
        /// </summary>
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool ReadBlock( uint address,  int nbytes, byte[] data) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool WriteBlock( uint address,  int nbytes,  byte[] data) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool EraseXC2000FlashSector( uint flashbaseaddress,  uint sectoraddress) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool EraseXC2000FlashPage( uint flashbaseaddress,  uint pageaddress) ;
        [DllImport("MCDI.DLL", CharSet = CharSet.Ansi)]
        public static extern bool WriteXC2000FlashPage( uint flashbaseaddress,  uint pageaddress, byte[] data,  bool erase, bool verify) ;
    }
}
