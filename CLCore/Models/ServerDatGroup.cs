using System.Collections.Generic;

namespace CLCore.Models
{
    /// <summary>
    /// A named group of server entries.
    /// </summary>
    public class ServerDatGroup
    {
        public string GroupName { get; set; }
        public string GroupIcon { get; set; }
        public List<ServerConfiguration> Servers { get; set; }
    }
}
