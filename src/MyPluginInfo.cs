// mod data
using HarmonyLib;

namespace AILIMIT
{
    /// <summary>
    /// Compile-time constants giving this plugin's identifier, display name and version string.
    /// </summary>
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "AILIMIT";
        public const string PLUGIN_NAME = "My first plugin";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
