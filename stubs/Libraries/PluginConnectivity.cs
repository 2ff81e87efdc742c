// Stand-in for the Xam.Plugin.Connectivity package (Plugin.Connectivity), which no registry here
// serves: the device is connected unless a caller (the host, a test) sets IsConnected to false.
namespace Plugin.Connectivity
{
    public class DeviceConnectivity
    {
        public bool IsConnected { get; set; } = true;
    }

    public static class CrossConnectivity
    {
        public static DeviceConnectivity Current { get; } = new DeviceConnectivity();
    }
}
