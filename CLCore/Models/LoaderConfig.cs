using System.ComponentModel;

namespace CLCore.Models
{
    /// <summary>
    /// The launcher's saved settings: the server entries the dialog clones from and adds to.
    /// </summary>
    public class LoaderConfig
    {
        public BindingList<ServerConfiguration> Servers { get; set; } = new BindingList<ServerConfiguration>();
    }
}
