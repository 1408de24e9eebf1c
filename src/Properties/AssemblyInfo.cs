namespace AILIMIT.Properties
{
    class AssemblyInfo
    {
        public const string PLUGIN_GUID = "com.alvevan.ailimit";
        public const string PLUGIN_NAME = "Alvevan AILIMIT";
        public const string PLUGIN_VERSION = "1.1.0";
    }
}
