// Stand-in for Microsoft.Phone.Info: the device's properties, as a plain WVGA phone with the
// process's memory use.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Phone.Info
{
    public enum PowerSource
    {
        Battery,
        External
    }

    public static class DeviceExtendedProperties
    {
        public static object GetValue(string propertyName)
        {
            object value;
            if (!TryGetValue(propertyName, out value))
            {
                throw new ArgumentOutOfRangeException("propertyName");
            }

            return value;
        }

        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            switch (propertyName)
            {
                // Both memory values come from the managed heap's current size, so the peak value
                // is no peak, unlike the phone, which reports the whole process's current and peak
                // memory.
                case "ApplicationCurrentMemoryUsage":
                    propertyValue = GC.GetTotalMemory(false);
                    return true;
                case "ApplicationPeakMemoryUsage":
                    propertyValue = GC.GetTotalMemory(false);
                    return true;
                case "ApplicationWorkingSetLimit":
                    // What a phone with 1 GB lets an app use (a 512 MB phone: 188743680).
                    propertyValue = 300L * 1024 * 1024;
                    return true;
                case "DeviceTotalMemory":
                    propertyValue = 1024L * 1024 * 1024;
                    return true;
                case "PhysicalScreenResolution":
                    propertyValue = new Size(480, 800);
                    return true;
                case "RawDpiX":
                    propertyValue = 0.0;
                    return true;
                default:
                    propertyValue = null;
                    return false;
            }
        }
    }

    public static class DeviceStatus
    {
        public static string DeviceManufacturer
        {
            get { return "Headless"; }
        }

        public static string DeviceName
        {
            get { return "StandIn"; }
        }

        public static string DeviceFirmwareVersion
        {
            get { return "1.0"; }
        }

        public static string DeviceHardwareVersion
        {
            get { return "1.0"; }
        }

        public static long DeviceTotalMemory
        {
            get { return 1024L * 1024 * 1024; }
        }

        public static long ApplicationCurrentMemoryUsage
        {
            get { return GC.GetTotalMemory(false); }
        }

        public static PowerSource PowerSource
        {
            get { return PowerSource.External; }
        }

        /// <summary>
        /// PowerSourceChanged is never raised, and PowerSource is always External here.
        /// </summary>
        public static event EventHandler PowerSourceChanged;
    }
}
