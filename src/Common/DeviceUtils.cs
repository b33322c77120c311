/*
 * Reports whether Unity classifies the running device as handheld.
 */
using UnityEngine;

namespace Common
{
    public static class DeviceUtils
    {
        public static bool IsMobile()
        {
            return (SystemInfo.deviceType == DeviceType.Handheld);
        }
    }
}
