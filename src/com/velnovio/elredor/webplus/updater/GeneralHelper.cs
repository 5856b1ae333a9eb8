/*
 * Collects machine-identifying values and version data as static helpers. It reads the physical
 * address of the first network interface that is up and the serial number of the first physical
 * medium WMI reports. It exposes a fixed version of 3.0, both as an object and as "major.minor"
 * text. It also turns stored Base64 text back into a password.
 */
using System;
using System.Net.NetworkInformation;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace com.velnovio.elredor.webplus.updater
{
    public static class GeneralHelper
    {
        public const String _DEFAULT_URL = "https://topup.example";

        private const String _PASSKEY = "YOUR_PASS_KEY";

        public static string getMacAddress()
        {
            string macAddresses = string.Empty;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    macAddresses += nic.GetPhysicalAddress().ToString();
                    // Stops at the first interface that is up, so the result is one address in
                    // enumeration order, or empty when none is up.
                    break;
                }
            }

            return macAddresses;
        }

        /// <summary>
        /// getVersion hands out this same instance, so a caller that changes its fields also
        /// changes what getVersionString returns.
        /// </summary>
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

                // A missing serial becomes the text "null", while no media at all leaves the
                // result empty.
                diskserial += wmi_HD["SerialNumber"] == null ? "null" : wmi_HD["SerialNumber"].ToString();
                break;
            }
            return diskserial;
        }

        // Stored form: Base64 of the 16-byte AES IV followed by the AES-256-CBC encryption of the
        // password's UTF-8 bytes, under the SHA-256 of _PASSKEY. Throws on null or malformed text.
        public static string passdecrypt(string s)
        {
            byte[] data = Convert.FromBase64String(s);
            byte[] iv = new byte[16];
            Array.Copy(data, iv, 16);
            using (Aes aes = Aes.Create())
            {
                aes.Key = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(_PASSKEY));
                aes.IV = iv;
                return Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(data, 16, data.Length - 16));
            }
        }

    }
}
