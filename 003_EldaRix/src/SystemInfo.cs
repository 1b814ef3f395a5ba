/*
 * Reports machine details as display strings: the CPU name and installed RAM through WMI queries
 * on this computer's root\cimv2 namespace, disk sizes through DriveInfo, and OS, machine name,
 * screen and runtime values from Environment and Screen. Every member is static and recomputes on
 * each read, so repeated reads repeat the WMI query or drive scan. Every disk member uses the
 * first drive that is both ready and fixed. GetHardDiskProperties reads total and free space from
 * that one drive in a single pass, while the two separate properties each do their own scan.
 */
using System;
using System.Text;
using System.Management;
using System.IO;
using System.Windows.Forms;

//
//  Get/Set of various machine/operating system attributes
//
namespace EldaRix
{
    public class SystemInfo
    {
        //  name of first cpu in machine
        public static string ProcessorName
        {
            get
            {
                string cpuname = "";

                ManagementScope Scope;
                // The scope path is built as two backslashes, the machine name, then root\cimv2,
                // which points WMI at the standard namespace on this computer.
                Scope = new ManagementScope("\\\\" + Environment.MachineName + "\\root\\cimv2");

                StringBuilder Query = new StringBuilder();
                Query.Append("SELECT Name FROM Win32_Processor");

                ObjectQuery OQuery = new ObjectQuery(Query.ToString());
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher(Scope, OQuery);
                ManagementObjectCollection Collection = Searcher.Get();

                foreach (ManagementObject Os in Collection)
                {
                    // Only the Name of the first processor returned is used; if there are no
                    // results, the property returns an empty string.
                    cpuname += Os["Name"].ToString();

                    // we'll just get the first processor
                    break;
                }

                return cpuname;
            }
        }

        //
        //  get the amount of memory in machine
        //
        public static string SystemRAM
        {
            get
            {
                ManagementScope Scope;
                Scope = new ManagementScope("\\\\" + Environment.MachineName + "\\root\\cimv2");

                StringBuilder Query = new StringBuilder();

                // Win32_PhysicalMemory returns one row per memory module, and Capacity is that
                // module's size in bytes.
                Query.Append("SELECT Capacity FROM Win32_PhysicalMemory");

                ObjectQuery OQuery = new ObjectQuery(Query.ToString());
                ManagementObjectSearcher Searcher = new ManagementObjectSearcher(Scope, OQuery);
                ManagementObjectCollection Collection = Searcher.Get();

                long ramcapacity;

                // add the RAM from all the memory banks
                ramcapacity = 0;

                foreach (ManagementObject Os in Collection)
                {
                    // Capacities are summed over all rows, so two 8 GiB modules give 17179869184
                    // bytes before formatting.
                    ramcapacity += System.Convert.ToInt64(Os["Capacity"].ToString());
                }

                return StringUtility.DataAmountToString(ramcapacity);
            }
        }

        //
        //  Get the OS name
        //
        public static string OperatingSystemName
        {
            get
            {
                return Environment.OSVersion.ToString();
            }
        }

        //
        //  Get the disk capacity of the first ready fixed drive
        //
        public static string HardDriveTotalCapacity
        {
            get
            {
                // Ask for information about all logical drive
                DriveInfo[] driveinfo = DriveInfo.GetDrives();

                long harddrivecapacity = 0;

                // use the capacity of the first ready fixed drive
                foreach (DriveInfo eachdrive in driveinfo)
                {
                    // Drives that are not ready or not fixed are skipped; if none qualifies, 0 is
                    // passed to the formatter.
                    if (eachdrive.IsReady && eachdrive.DriveType == DriveType.Fixed)
                    {
                        harddrivecapacity = eachdrive.TotalSize;
                        break;
                    }
                }

                return StringUtility.DataAmountToString(harddrivecapacity);
            }
        }

        //
        //  Get the unused capacity of the first ready fixed drive
        //
        public static string HardDriveFreeCapacity
        {
            get
            {
                // Ask for information about all logical drive
                DriveInfo[] driveinfo = DriveInfo.GetDrives();

                long totalavailablespace = 0;

                foreach (DriveInfo eachdrive in driveinfo)
                {
                    if (eachdrive.IsReady && eachdrive.DriveType == DriveType.Fixed)
                    {
                        // TotalFreeSpace counts all free bytes on the drive, regardless of any
                        // disk quota on the calling user.
                        totalavailablespace = eachdrive.TotalFreeSpace;
                        break;
                    }
                }

                return StringUtility.DataAmountToString(totalavailablespace);
            }
        }

        //
        //  get the total and unused capacity
        //
        public static void GetHardDiskProperties(out string totalsize, out string freesize)
        {
            // Both outputs start empty and stay empty when no ready fixed drive exists.
            totalsize = "";
            freesize = "";

            // Ask for information about all logical drive
            DriveInfo[] driveinfo = DriveInfo.GetDrives();

            foreach (DriveInfo eachdrive in driveinfo)
            {
                // only read the first ready fixed drive
                if (eachdrive.IsReady && eachdrive.DriveType == DriveType.Fixed)
                {
                    totalsize = StringUtility.DataAmountToString(eachdrive.TotalSize);
                    freesize = StringUtility.DataAmountToString(eachdrive.TotalFreeSpace);

                    // The guard keeps the ratio from dividing by zero; for example, 50 GB free out
                    // of 200 GB appends " (25.00%)".
                    if (eachdrive.TotalSize>0)
                    {
                        freesize += String.Format(" ({0:F2}%)", ((float)eachdrive.TotalFreeSpace/(float)eachdrive.TotalSize)*100f);
                    }

                    break;
                }
            }

            return;
        }

        //
        //  Computer Name
        //
        public static string PCName
        {
            get
            {
                return Environment.MachineName;
            }
        }

        //
        //  Default Desktop Resolution
        //
        public static string DesktopResolution
        {
            get
            {
                // Uses the primary screen's full bounds, for example "1920 x 1080"; other monitors
                // are ignored.
                return String.Format("{0} x {1}", Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
            }
        }


        //
        //  Colour depth
        //
        public static string ColourResolution
        {
            get
            {
                // Reads BitsPerPixel of the primary screen, so a value of 32 gives "32-bit".
                return String.Format("{0}-bit", Screen.PrimaryScreen.BitsPerPixel);
            }
        }


        //
        //  .NET Framework version
        //
        public static string NetFrameworkVersion
        {
            get
            {
                // Environment.Version is the version of the running common language runtime.
                return Environment.Version.ToString();
            }
        }

    }
}
