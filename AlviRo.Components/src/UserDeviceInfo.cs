/*
 * Reads device and user properties from the phone's extended property stores and returns them as
 * strings. GetDeviceUniqueId also turns the raw id bytes into a digit string.
 */
using Microsoft.Phone.Info;

namespace AlviRo.Components
{
    public class UserDeviceInfo
    {
        /// <summary>
        /// When "ANID" is present, returns the 32 characters starting at index 2 of its value. When
        /// it is absent, or present with a null value, returns "".
        /// </summary>
        public static string GetUserID()
        {
            object Anid = new object();
            string userId = "";

            if (UserExtendedProperties.TryGetValue("ANID", out Anid))
            {
                if (Anid == null)
                {
                    return string.Empty;
                }
                userId = Anid as string;
                userId = userId.Substring(2, 32);
            }

            return userId;
        }

        /// <summary>
        /// Writes each byte as three decimal digits, zero-padded, and joins them, so the result is
        /// three times the byte count long. For example, bytes {5, 42, 200} give "005042200".
        /// ExceptionHelper sends this string as the device id.
        /// </summary>
        public static string GetDeviceUniqueId()
        {
            byte[] id = DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];

            string digits = "";
            string result = "";

            foreach (byte b in id)
            {
                digits = b.ToString();
                if (1 == digits.Length)
                {
                    digits = "00" + digits;
                }
                else if (2 == digits.Length)
                {
                    digits = "0" + digits;
                }
                result = result + digits;

            }


            return result;
        }

        /// <summary>
        /// This and each getter below call ToString on the stored property value, so numbers such
        /// as memory sizes come back as decimal text.
        /// </summary>
        public static string GetDeviceManufacturer()
        {
            return DeviceExtendedProperties.GetValue("DeviceManufacturer").ToString();
        }

        public static string GetApplicationCurrentMemoryUsage()
        {
            return DeviceExtendedProperties.GetValue("ApplicationCurrentMemoryUsage").ToString();
        }

        public static string GetDeviceName()
        {
            return DeviceExtendedProperties.GetValue("DeviceName").ToString();
        }

        public static string GetDeviceFirmwareVersion()
        {
            return DeviceExtendedProperties.GetValue("DeviceFirmwareVersion").ToString();
        }

        public static string GetDeviceHardwareVersion()
        {
            return DeviceExtendedProperties.GetValue("DeviceHardwareVersion").ToString();
        }

        public static string GetDeviceTotalMemory()
        {
            return DeviceExtendedProperties.GetValue("DeviceTotalMemory").ToString();
        }

        public static string GetApplicationPeakMemoryUsage()
        {
            return DeviceExtendedProperties.GetValue("ApplicationPeakMemoryUsage").ToString();
        }


    }
}
