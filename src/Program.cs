using System;
using System.Linq;
using System.Windows;
using CLCore;

namespace ConquerLoader.Forms.WPF
{
    public static class Program
    {
        /// <summary>
        /// Opens the clone dialog for the saved server named by the first argument, or for the
        /// first saved server when no name is given.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var config = Core.LoadLoaderConfig();
            var server = args.Length > 0
                ? config.Servers.FirstOrDefault(s => string.Equals(s.ServerName, args[0], StringComparison.OrdinalIgnoreCase))
                : config.Servers.FirstOrDefault();
            if (server == null)
            {
                MessageBox.Show(Core.TranslateText("cloneMsgServerNotFound", "No hay ningun servidor guardado con ese nombre."),
                    Core.TranslateText("cloneWindowTitle", "Clonar servidor"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // ShowDialog, because the window sets DialogResult, which only a dialog may.
            new CloneServerWindow(config, server).ShowDialog();
        }
    }
}
