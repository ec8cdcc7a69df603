/*
 * Holds the plugin's identifier, name and version; the plugin attribute uses the name and version.
 */

namespace MoonApproved
{
    public static class MyPluginInfo
    {
        public const string PLUGIN_GUID = "MoonApproved";
        public const string PLUGIN_NAME = "MoonApproved";
        public const string PLUGIN_VERSION = "1.1.2";
    }

}
