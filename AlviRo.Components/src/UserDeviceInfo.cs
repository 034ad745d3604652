using Microsoft.Phone.Info;

namespace AlviRo.Components
{
    public class UserDeviceInfo
    {
        /// <summary>
        /// Returns 32 characters starting at index 2 of the ANID; an ANID shorter than 34
        /// characters makes Substring throw. Empty when the property is absent or null.
        /// </summary>
        public static string GetUserID()
        {
            object Anid = new object();
            string Anid2 = "";

            if (UserExtendedProperties.TryGetValue("ANID", out Anid))
            {
                if (Anid == null)
                {
                    return string.Empty;
                }
                Anid2 = Anid as string;
                // A value that is not a string makes the cast give null and Substring throw.
                Anid2 = Anid2.Substring(2, 32);
            }

            return Anid2;
        }

        /// <summary>
        /// Each byte becomes three decimal digits, e.g. bytes 7, 42, 200 give "007042200", so the
        /// string length is always three times the byte count.
        /// </summary>
        public static string GetDeviceUniqueId()
        {
            byte[] id = DeviceExtendedProperties.GetValue("DeviceUniqueId") as byte[];

            string temp1 = "";
            string result = "";

            // Throws if the platform returns no DeviceUniqueId byte array.
            foreach (byte temp in id)
            {
                temp1 = temp.ToString();
                if (1 == temp1.Length)
                {
                    temp1 = "00" + temp1;
                }
                else if (2 == temp1.Length)
                {
                    temp1 = "0" + temp1;
                }
                result = result + temp1;

            }


            return result;
        }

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
