/*
 * A dialog that creates a new server entry from an existing one and can also copy the source's
 * client folder into a folder derived from the new name. On load it fills the form from the source
 * and suggests a name that does not collide with existing ones. Clicking Clone validates the input
 * and builds the new configuration. It then either prepares an empty folder or copies files on a
 * background task, with progress sent back to the UI thread and a cancellation token that the
 * Cancel button triggers. On success the entry is appended to the loader config and saved, and the
 * form is locked. `_busy` and `_copyCancellation` are shared between the clone handler, `SetBusy`
 * and the Cancel button.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CLCore;
using CLCore.Models;
using CLCore.Updater;

namespace ConquerLoader.Forms.WPF
{
    public partial class CloneServerWindow : Window
    {
        private readonly LoaderConfig _config;
        private readonly ServerConfiguration _source;
        /// <summary>
        /// A new source is created for each copy run, and the Cancel button calls `Cancel()` on it
        /// while `_busy` is true.
        /// </summary>
        private CancellationTokenSource _copyCancellation;
        /// <summary>
        /// True only between the two `SetBusy` calls around a file copy; it blocks a second clone
        /// and changes what the Cancel button does.
        /// </summary>
        private bool _busy;
        /// <summary>
        /// This is the folder the Open Folder button opens; it stays null until a clone succeeds.
        /// </summary>
        private string _createdFolder;

        /// <summary>
        /// Stays null until `FinishSuccess` runs, and closing the dialog reports true only when it
        /// is set.
        /// </summary>
        public ServerConfiguration CreatedServer { get; private set; }

        public CloneServerWindow(LoaderConfig config, ServerConfiguration source)
        {
            InitializeComponent();

            _config = config ?? throw new ArgumentNullException(nameof(config));
            _source = source ?? throw new ArgumentNullException(nameof(source));

            Loaded += CloneServerWindow_Loaded;
        }

        private void CloneServerWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ApplyTranslations();

            // The source path comes from `GetClientDirectory(_source)`, while the destination
            // always comes from `GetCustomClientDirectory(name)`.
            var sourceDir = ClientFolders.GetClientDirectory(_source);
            txtSourceValue.Text = string.Format(
                T("cloneSourceValue", "Servidor: {0}\nCarpeta: {1}"),
                _source.ServerName,
                sourceDir);

            // Prellenar destino con un nombre sugerido que no choque.
            tbxServerName.Text = SuggestUniqueName(_source.ServerName + " copy");
            tbxIp.Text = _source.LoginHost ?? string.Empty;
            tbxLoginPort.Text = _source.LoginPort.ToString();
            tbxGamePort.Text = _source.GamePort.ToString();
            UpdateDestFolderHint();
            // The handler is attached after the first explicit hint update, so each later edit of
            // the name recomputes the destination path.
            tbxServerName.TextChanged += (s, args) => UpdateDestFolderHint();
        }

        private void UpdateDestFolderHint()
        {
            var dest = ClientFolders.GetCustomClientDirectory(tbxServerName.Text);
            txtDestFolder.Text = string.Format(
                T("cloneDestFolder", "Carpeta destino: {0}"),
                dest);
        }

        /// <summary>
        /// Appends an increasing counter until no existing server matches case-insensitively. For
        /// example, if "Alpha copy" exists, the result is "Alpha copy 2", then "Alpha copy 3" if
        /// that one is also taken. When `Servers` is null, the base name is returned unchanged.
        /// </summary>
        private string SuggestUniqueName(string baseName)
        {
            var candidate = baseName;
            var n = 2;
            while (_config.Servers != null && _config.Servers.Any(s =>
                string.Equals(s.ServerName, candidate, StringComparison.OrdinalIgnoreCase)))
            {
                candidate = baseName + " " + n;
                n++;
            }
            return candidate;
        }

        private async void BtnClone_Click(object sender, RoutedEventArgs e)
        {
            // The Clone button is also disabled while busy, but this guard stops any re-entry
            // during the awaited copy.
            if (_busy) return;

            // Validaciones
            var name = (tbxServerName.Text ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(name))
            {
                MessageBox.Show(T("cloneMsgNameRequired", "Escribe un nombre para el nuevo realm."),
                    Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Bloqueamos nombres reservados por el sistema de carpetas.
            if (string.Equals(ClientFolders.SanitizeFolderName(name), "_default",
                    StringComparison.OrdinalIgnoreCase) ||
                string.Equals(ClientFolders.SanitizeFolderName(name), "Clients",
                    StringComparison.OrdinalIgnoreCase))
            {
                MessageBox.Show(T("cloneMsgNameReserved", "Ese nombre esta reservado por el launcher."),
                    Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The trimmed name is compared case-insensitively, which is the same rule
            // `SuggestUniqueName` uses.
            if (_config.Servers != null && _config.Servers.Any(s =>
                string.Equals(s.ServerName, name, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show(T("cloneMsgNameExists", "Ya existe un servidor con ese nombre."),
                    Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (string.IsNullOrWhiteSpace(tbxIp.Text))
            {
                MessageBox.Show(T("cloneMsgIpRequired", "Escribe la IP o host del servidor."),
                    Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Both ports must parse as unsigned integers, so blank, negative or non-digit text is
            // rejected.
            if (!uint.TryParse(tbxLoginPort.Text, out var loginPort) ||
                !uint.TryParse(tbxGamePort.Text, out var gamePort))
            {
                MessageBox.Show(T("cloneMsgPortsInvalid", "Los puertos deben ser numeros validos."),
                    Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var sourceDir = ClientFolders.GetClientDirectory(_source);
            var destDir = ClientFolders.GetCustomClientDirectory(name);
            // `IsChecked` is a nullable bool, so an indeterminate state counts as unchecked.
            var copyFiles = chkCopyFiles.IsChecked == true;

            if (copyFiles)
            {
                // Copying requires the source folder to exist and to contain the client
                // executable.
                if (!Directory.Exists(sourceDir) || !ClientFolders.HasClientExecutable(sourceDir, _source.ExecutableName))
                {
                    MessageBox.Show(
                        T("cloneMsgSourceIncomplete", "La carpeta de origen no tiene un cliente completo (falta Conquer.exe).\nDescarga o repara el servidor de origen primero, o desmarca la copia de archivos."),
                        Title, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                // The prompt appears only when the destination already has entries; an existing
                // empty folder is used without asking.
                if (Directory.Exists(destDir) && Directory.EnumerateFileSystemEntries(destDir).Any())
                {
                    var overwrite = MessageBox.Show(
                        string.Format(T("cloneMsgOverwrite", "La carpeta destino ya existe:\n{0}\n\nSe borrara y se volvera a copiar. Continuar?"), destDir),
                        Title, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (overwrite != MessageBoxResult.Yes) return;
                }
            }

            // Crear el ServerConfiguration clonado
            var created = BuildClonedServer(name, tbxIp.Text.Trim(), loginPort, gamePort);

            // Without a copy, the work stays synchronous: the folder for the new entry is ensured
            // and success is reported straight away.
            if (!copyFiles)
            {
                // Solo crear el realm sin copiar nada.
                ClientFolders.EnsureClientDirectory(created);
                FinishSuccess(created, destDir, copiedFiles: false);
                return;
            }

            // Copia de archivos con dialogo de progreso propio.
            SetBusy(true);
            _copyCancellation = new CancellationTokenSource();
            // `Progress<T>` is created on the UI thread, so it posts each report to that thread's
            // synchronization context.
            var progress = new Progress<CloneProgress>(OnCopyProgress);

            try
            {
                // The same token goes to `Task.Run` and to the copy routine, so a cancel before or
                // during the copy ends in `OperationCanceledException`. `ConfigureAwait(true)`
                // resumes on the UI thread, where `FinishSuccess` touches controls.
                await Task.Run(() => ClientFolders.CloneClientDirectory(sourceDir, destDir, progress, _copyCancellation.Token),
                    _copyCancellation.Token).ConfigureAwait(true);

                _createdFolder = destDir;
                FinishSuccess(created, destDir, copiedFiles: true);
            }
            catch (OperationCanceledException)
            {
                txtProgress.Text = T("cloneCancelled", "Copia cancelada.");
                MessageBox.Show(T("cloneCancelled", "Copia cancelada."), Title, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its full exception text and shown to the user,
                // and the form is unlocked again in `finally`.
                Core.LogWritter.Write("[Clone] " + ex);
                MessageBox.Show(
                    T("cloneFailed", "No se pudo copiar el cliente.") + Environment.NewLine + ex.Message,
                    Title, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                SetBusy(false);
            }
        }

        /// <summary>
        /// Copies the source's settings but uses the one host for both login and game. The group is
        /// a new object with an empty server list, so the clone never shares the source's group
        /// instance. A blank executable name becomes "Conquer.exe". The entry is marked manual and
        /// without a client build.
        /// </summary>
        private ServerConfiguration BuildClonedServer(string name, string host, uint loginPort, uint gamePort)
        {
            ServerDatGroup group = null;
            if (_source.Group != null)
            {
                group = new ServerDatGroup
                {
                    GroupName = _source.Group.GroupName,
                    GroupIcon = _source.Group.GroupIcon,
                    Servers = new List<ServerConfiguration>()
                };
            }

            return new ServerConfiguration
            {
                ServerName = name,
                ServerVersion = _source.ServerVersion,
                LoginHost = host,
                GameHost = host,
                LoginPort = loginPort,
                GamePort = gamePort,
                ExecutableName = string.IsNullOrWhiteSpace(_source.ExecutableName) ? "Conquer.exe" : _source.ExecutableName,
                EnableHostName = _source.EnableHostName,
                UseDirectX9 = _source.UseDirectX9,
                Hostname = _source.Hostname,
                ServerNameMemoryAddress = _source.ServerNameMemoryAddress,
                ServerIcon = _source.ServerIcon,
                Group = group,
                IsManual = true,
                HasClientBuild = false
            };
        }

        private void FinishSuccess(ServerConfiguration created, string destDir, bool copiedFiles)
        {
            // The list is created on first use so that `Add` has a target.
            if (_config.Servers == null)
            {
                _config.Servers = new System.ComponentModel.BindingList<ServerConfiguration>();
            }
            _config.Servers.Add(created);

            // The config is saved right after the add, before any control changes.
            Core.SaveLoaderConfig(_config);

            CreatedServer = created;
            _createdFolder = destDir;
            // The inputs stay disabled after success, while the Cancel button is left enabled so
            // the dialog can be closed.
            btnOpenFolder.Visibility = Visibility.Visible;
            btnClone.IsEnabled = false;
            chkCopyFiles.IsEnabled = false;
            tbxServerName.IsEnabled = false;
            tbxIp.IsEnabled = false;
            tbxLoginPort.IsEnabled = false;
            tbxGamePort.IsEnabled = false;

            var msg = copiedFiles
                ? string.Format(T("cloneSuccessCopied", "Realm clonado.\nArchivos copiados en:\n{0}"), destDir)
                : string.Format(T("cloneSuccessEmpty", "Realm creado.\nCarpeta lista (sin copia de files):\n{0}"), destDir);

            // The dialog stays open so the new folder can be opened; closing it then reports true.
            MessageBox.Show(msg, Title, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private void OnCopyProgress(CloneProgress progress)
        {
            // If a report arrives off the UI thread, the method re-enters itself through a
            // synchronous dispatcher call.
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.Invoke(() => OnCopyProgress(progress));
                return;
            }

            pBar.Visibility = Visibility.Visible;
            txtProgress.Visibility = Visibility.Visible;
            // The bar is clamped to 0–100, so a reported 104.3 shows as 100 and -1 shows as 0.
            pBar.Value = Math.Max(0, Math.Min(100, progress.Percentage));
            txtProgress.Text = string.Format(
                T("cloneProgress", "Copiando... {0} de {1}"),
                ClientUpdater.FormatSize(progress.CompletedBytes),
                ClientUpdater.FormatSize(progress.TotalBytes));
        }

        /// <summary>
        /// Toggles every input together and relabels the Cancel button as a stop action while busy.
        /// Turning busy off leaves the progress bar and text visible with their last values.
        /// </summary>
        private void SetBusy(bool busy)
        {
            _busy = busy;
            btnClone.IsEnabled = !busy;
            btnCancel.Content = busy
                ? T("cloneBtnStop", "Detener")
                : T("btnClose", "Cancelar");
            chkCopyFiles.IsEnabled = !busy;
            tbxServerName.IsEnabled = !busy;
            tbxIp.IsEnabled = !busy;
            tbxLoginPort.IsEnabled = !busy;
            tbxGamePort.IsEnabled = !busy;
            if (busy)
            {
                pBar.Visibility = Visibility.Visible;
                txtProgress.Visibility = Visibility.Visible;
                txtProgress.Text = T("cloneStarting", "Preparando copia...");
                pBar.Value = 0;
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // During a copy, the first click only requests cancellation and keeps the window open.
            // Once cancellation is pending, a further click falls through and closes the dialog.
            if (_busy && _copyCancellation != null && !_copyCancellation.IsCancellationRequested)
            {
                _copyCancellation.Cancel();
                return;
            }

            // In WPF, setting `DialogResult` needs a window opened with `ShowDialog`; the result
            // is true only if a server was created.
            DialogResult = CreatedServer != null;
            Close();
        }

        /// <summary>
        /// The Close button shares the exact cancel-or-close logic above.
        /// </summary>
        private void BtnClose_Click(object sender, RoutedEventArgs e) => BtnCancel_Click(sender, e);

        private void BtnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            // The shell launch is skipped when no folder was created or the folder has since
            // disappeared.
            if (string.IsNullOrWhiteSpace(_createdFolder) || !Directory.Exists(_createdFolder))
            {
                return;
            }
            // `UseShellExecute` hands the folder path to the shell, which opens it in the default
            // file browser.
            Process.Start(new ProcessStartInfo
            {
                FileName = _createdFolder,
                UseShellExecute = true
            });
        }

        /// <summary>
        /// Each visible string is looked up by key, with a built-in Spanish fallback. The Cancel
        /// label matches the one `SetBusy(false)` restores.
        /// </summary>
        private void ApplyTranslations()
        {
            Title = T("cloneWindowTitle", "Clonar servidor");
            txtTitle.Text = Title;
            txtSubtitle.Text = T("cloneWindowSubtitle", "Crea un realm nuevo y, si quieres, copia los archivos del cliente a su carpeta.");
            lblName.Text = T("cloneFieldName", "Nombre del nuevo realm");
            lblIp.Text = T("cloneFieldIp", "IP / host");
            lblLoginPort.Text = T("cloneFieldLoginPort", "Puerto login");
            lblGamePort.Text = T("cloneFieldGamePort", "Puerto game");
            chkCopyFiles.Content = T("cloneCopyFiles", "Tambien copiar archivos del cliente");
            txtCopyHint.Text = T("cloneCopyHint", "La copia es completa e independiente. El updater de ConquerPortal no tocara esta carpeta.");
            btnClone.Content = T("cloneBtnClone", "Clonar");
            btnCancel.Content = T("btnClose", "Cancelar");
            btnOpenFolder.Content = T("cloneBtnOpenFolder", "Abrir carpeta");
        }

        /// <summary>
        /// Every lookup in the window goes through `Core.TranslateText`, which receives both the
        /// key and the fallback.
        /// </summary>
        private string T(string key, string fallback) => Core.TranslateText(key, fallback);
    }
}
