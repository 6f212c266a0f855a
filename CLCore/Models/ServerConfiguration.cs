/*
 * Holds one saved server entry as plain settable properties with no defaults or checks of its own.
 * Ports and the version are unsigned, and each entry points to its ServerDatGroup. Its ServerName
 * also chooses the entry's client folder.
 */
namespace CLCore.Models
{
    /// <summary>
    /// One saved game-server entry.
    /// </summary>
    public class ServerConfiguration
    {
        public string ServerName { get; set; }
        public uint ServerVersion { get; set; }
        public string LoginHost { get; set; }
        public string GameHost { get; set; }
        public uint LoginPort { get; set; }
        public uint GamePort { get; set; }
        public string ExecutableName { get; set; }
        public bool EnableHostName { get; set; }
        public bool UseDirectX9 { get; set; }
        public string Hostname { get; set; }
        public string ServerNameMemoryAddress { get; set; }
        public string ServerIcon { get; set; }
        public ServerDatGroup Group { get; set; }
        public bool IsManual { get; set; }
        public bool HasClientBuild { get; set; }
    }
}
