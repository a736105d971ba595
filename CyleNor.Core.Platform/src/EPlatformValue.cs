namespace CyleNor.Core.Platform
{
    // <summary>Values the platform reads or writes through a (sysfs) value file, see InitValueFiles</summary>
    public enum EPlatformValue
    {
        DisplayBrightnessWrite,     // display brightness, write
        DisplayBrightnessRead,      // display brightness, read
        PowerUsb,                   // 1 = powered via USB
        PowerAc,                    // 1 = powered via AC adapter
        Eth0CarrierLink,            // 1 = carrier on eth0
        BatteryCapacity,            // battery charge in percent
    }
}
