using System.Runtime.InteropServices;
using System.Text;

namespace EldaRix.IO.USB.TestEquipment.Pico
{
    /// <summary>
    /// Calls into the PicoScope 2000 series driver (ps2000.dll). Every call takes the handle that
    /// OpenUnit returned; a handle of 0 or less means no unit was opened.
    /// </summary>
    public static class PicoScope
    {
        public enum Channel : short
        {
            ChannelA = 0,
            ChannelB = 1
        }

        public enum Range : short
        {
            Range_10MV = 0,
            Range_20MV,
            Range_50MV,
            Range_100MV,
            Range_200MV,
            Range_500MV,
            Range_1V,
            Range_2V,
            Range_5V,
            Range_10V,
            Range_20V
        }

        [DllImport("ps2000.dll", EntryPoint = "ps2000_open_unit")]
        public static extern short OpenUnit();

        [DllImport("ps2000.dll", EntryPoint = "ps2000_close_unit")]
        public static extern short CloseUnit(short handle);

        [DllImport("ps2000.dll", EntryPoint = "ps2000_get_unit_info")]
        public static extern short GetUnitInfo(short handle, StringBuilder text, short length, short line);

        [DllImport("ps2000.dll", EntryPoint = "ps2000_set_channel")]
        public static extern short SetChannel(short handle, Channel channel, short enabled, short dc, Range range);

        [DllImport("ps2000.dll", EntryPoint = "ps2000_set_trigger2")]
        public static extern short SetTrigger2(short handle, short source, short threshold, short direction, float delay, short autotrigger_ms);

        [DllImport("ps2000.dll", EntryPoint = "ps2000_get_timebase")]
        public static extern short GetTimebase(short handle, short timebase, int nsamples, out int timeinterval, out short timeunits, short oversample, out int maxsamples);

        [DllImport("ps2000.dll", EntryPoint = "ps2000_run_block")]
        public static extern short RunBlock(short handle, int nvalues, short timebase, short oversample, out int timeindisposed_ms);

        [DllImport("ps2000.dll", EntryPoint = "ps2000_ready")]
        public static extern short Isready(short handle);

        [DllImport("ps2000.dll", EntryPoint = "ps2000_stop")]
        public static extern short Stop(short handle);

        [DllImport("ps2000.dll", EntryPoint = "ps2000_get_times_and_values")]
        public static extern int GetTimesAndValues(short handle, int[] times, short[] bufferA, short[] bufferB, short[] bufferC, short[] bufferD, out short overflow, short timeunits, int nvalues);
    }
}
