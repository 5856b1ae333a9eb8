using System;
using System.Net.NetworkInformation;
using System.Management;

namespace com.velnovio.elredor.webplus.updater
{
    public static class GeneralHelper
    {
        public const String _DEFAULT_URL = "https://topup.example";

        public static string getMacAddress()
        {
            string macAddresses = string.Empty;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    macAddresses += nic.GetPhysicalAddress().ToString();
                    break;
                }
            }

            return macAddresses;
        }

        private static SystemVersion version = new SystemVersion() { majorversion = 3, minorversion = 0 };

        public static SystemVersion getVersion()
        {
            return version;
        }

        public static string getVersionString()
        {
            return version.majorversion + "." + version.minorversion;
        }

        public static string getHddSerial()
        {
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PhysicalMedia");
            string diskserial = "";
            foreach (ManagementObject wmi_HD in searcher.Get())
            {

                diskserial += wmi_HD["SerialNumber"] == null ? "null" : wmi_HD["SerialNumber"].ToString();
                break;
            }
            return diskserial;
        }

    }
}
