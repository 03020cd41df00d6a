/*
 * Reads the hardware and system values the licence calls identify this computer by, through WMI
 * queries with a fallback to Environment. Each read catches its own failures and returns an empty
 * string or an empty list, so callers need no exception handling.
 */
using System;
using System.Collections.Generic;
using System.Management;

namespace seltalor.MyClass
{
    /// <summary>
    /// Hardware and system information of this computer (WMI) used by the licence calls.
    /// A value that cannot be read is "" (an empty list for the disks).
    /// </summary>
    public class MacClass
    {
        /// <summary>
        /// One physical disk as WMI reports it; both values are trimmed and may be null when WMI
        /// has no value.
        /// </summary>
        public class HardDriveInfo
        {
            public string Model { get; set; }
            public string PhysicalSN { get; set; }
        }

        public static List<HardDriveInfo> GetHardDriveInfo()
        {
            List<HardDriveInfo> lstDrive = new List<HardDriveInfo>();
            try
            {
                // Returns every disk that WMI lists. If the query fails partway, the disks read
                // before the failure are kept.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Model, SerialNumber FROM Win32_DiskDrive"))
                {
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        lstDrive.Add(new HardDriveInfo
                        {
                            Model = Convert.ToString(mo["Model"])?.Trim(),
                            PhysicalSN = Convert.ToString(mo["SerialNumber"])?.Trim()
                        });
                    }
                }
            }
            catch (Exception)
            {
            }
            return lstDrive;
        }

        public static string GetCPUID()
        {
            return ReadWmi("SELECT ProcessorId FROM Win32_Processor", "ProcessorId");
        }

        public static string GetCPUName()
        {
            return ReadWmi("SELECT Name FROM Win32_Processor", "Name");
        }

        public static string GetOSName()
        {
            string strName = ReadWmi("SELECT Caption FROM Win32_OperatingSystem", "Caption");
            // An empty WMI result means the query failed or had no caption, so the .NET version
            // string is used instead and the name is never empty.
            return strName.Length > 0 ? strName : Environment.OSVersion.ToString();
        }

        public static string GetComputerName()
        {
            return Environment.MachineName;
        }

        private static string ReadWmi(string strQuery, string strProperty)
        {
            try
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(strQuery))
                {
                    // Only the first instance is read; on a machine with several processors the
                    // first one stands for all of them.
                    foreach (ManagementObject mo in searcher.Get())
                    {
                        return Convert.ToString(mo[strProperty])?.Trim() ?? "";
                    }
                }
            }
            catch (Exception)
            {
            }
            return "";
        }
    }
}
