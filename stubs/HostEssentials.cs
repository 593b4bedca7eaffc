// Stands in for the Mac Catalyst implementations of the MAUI Essentials services the app calls,
// which throw on plain net10.0: AppInfo, DeviceInfo, Clipboard (in-process text), FileSystem and
// SecureStorage (files in the user data folder, Host.DataDirectory) and FilePicker (the host's
// file-open dialog). Install sets them through Essentials' internal SetCurrent/SetDefault.
using System.Reflection;
using System.Text.Json;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Stubs
{
    internal static class HostEssentials
    {
        public static void Install()
        {
            Set(typeof(AppInfo), "SetCurrent", new HostAppInfo());
            Set(typeof(DeviceInfo), "SetCurrent", new HostDeviceInfo());
            Set(typeof(Clipboard), "SetDefault", new HostClipboard());
            Set(typeof(FileSystem), "SetCurrent", new HostFileSystem());
            Set(typeof(SecureStorage), "SetDefault", new HostSecureStorage());
            Set(typeof(FilePicker), "SetDefault", new HostFilePicker());
        }

        private static void Set(Type facade, string setter, object implementation)
        {
            facade.GetMethod(setter, BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new[] { implementation });
        }

        /// <summary>Name and versions of the app assembly; VersionString "1.2.3" and BuildString "1.2.3.4" for version 1.2.3.4.</summary>
        private sealed class HostAppInfo : IAppInfo
        {
            private static AssemblyName App => Host.AppAssembly.GetName();

            public string PackageName => App.Name;

            public string Name => App.Name;

            public Version Version => App.Version;

            public string VersionString => App.Version.ToString(3);

            public string BuildString => App.Version.ToString();

            /// <summary>
            /// Fixed at Light in this stub, where MAUI on Mac Catalyst reports the system's current
            /// appearance.
            /// </summary>
            public AppTheme RequestedTheme => AppTheme.Light;

            public AppPackagingModel PackagingModel => AppPackagingModel.Packaged;

            public LayoutDirection RequestedLayoutDirection => LayoutDirection.LeftToRight;

            /// <summary>
            /// Does nothing in this stub, where MAUI opens the app's page in the system settings.
            /// </summary>
            public void ShowSettingsUI()
            {
            }
        }

        private sealed class HostDeviceInfo : IDeviceInfo
        {
            public string Model => "Mac";

            public string Manufacturer => "Apple";

            public string Name => Environment.MachineName;

            /// <summary>
            /// A fixed version in this stub, where MAUI reads the version of the running system.
            /// </summary>
            public string VersionString => "15.0";

            public Version Version => new Version(15, 0);

            public DevicePlatform Platform => DevicePlatform.MacCatalyst;

            public DeviceIdiom Idiom => DeviceIdiom.Desktop;

            public DeviceType DeviceType => DeviceType.Physical;
        }

        /// <summary>
        /// Text lives only in this object for the process, where MAUI's clipboard uses the system
        /// pasteboard.
        /// </summary>
        private sealed class HostClipboard : IClipboard
        {
            private string text;

            public bool HasText => !string.IsNullOrEmpty(text);

            public event EventHandler<EventArgs> ClipboardContentChanged;

            public Task SetTextAsync(string value)
            {
                text = value;
                ClipboardContentChanged?.Invoke(this, EventArgs.Empty);
                return Task.CompletedTask;
            }

            public Task<string> GetTextAsync() => Task.FromResult(text);
        }

        private sealed class HostFileSystem : IFileSystem
        {
            public string AppDataDirectory => Directory.CreateDirectory(Host.DataDirectory).FullName;

            public string CacheDirectory => Directory.CreateDirectory(Path.Combine(Host.DataDirectory, "Cache")).FullName;

            /// <summary>Package files are the files beside the app's binaries.</summary>
            public Task<Stream> OpenAppPackageFileAsync(string filename)
            {
                return Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
            }

            public Task<bool> AppPackageFileExistsAsync(string filename)
            {
                return Task.FromResult(File.Exists(Path.Combine(AppContext.BaseDirectory, filename)));
            }
        }

        /// <summary>Keys and values in SecureStorage.json of the data folder.</summary>
        private sealed class HostSecureStorage : ISecureStorage
        {
            private static readonly object Gate = new object();

            /// <summary>
            /// Keys and values are kept as plain JSON in a file, where MAUI keeps them in the
            /// Keychain.
            /// </summary>
            private static string FilePath => Path.Combine(Directory.CreateDirectory(Host.DataDirectory).FullName, "SecureStorage.json");

            public Task<string> GetAsync(string key)
            {
                lock (Gate)
                {
                    return Task.FromResult(Read().TryGetValue(key, out string value) ? value : null);
                }
            }

            public Task SetAsync(string key, string value)
            {
                lock (Gate)
                {
                    Dictionary<string, string> values = Read();
                    values[key] = value;
                    Write(values);
                }
                return Task.CompletedTask;
            }

            public bool Remove(string key)
            {
                lock (Gate)
                {
                    Dictionary<string, string> values = Read();
                    bool removed = values.Remove(key);
                    Write(values);
                    return removed;
                }
            }

            public void RemoveAll()
            {
                lock (Gate)
                {
                    Write(new Dictionary<string, string>());
                }
            }

            private static Dictionary<string, string> Read()
            {
                return File.Exists(FilePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
                    : new Dictionary<string, string>();
            }

            private static void Write(Dictionary<string, string> values)
            {
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
            }
        }

        /// <summary>Asks the host's file-open dialog; its FileResult gives FullPath and FileName.</summary>
        private sealed class HostFilePicker : IFilePicker
        {
            public async Task<FileResult> PickAsync(PickOptions options = null)
            {
                string path = await HostDialogs.PickOpenPathAsync(options?.PickerTitle);
                return path == null ? null : new FileResult(path, "application/octet-stream");
            }

            public async Task<IEnumerable<FileResult>> PickMultipleAsync(PickOptions options = null)
            {
                // Returns at most one file, unlike MAUI, which lets the user pick several.
                FileResult file = await PickAsync(options);
                return file == null ? null : new[] { file };
            }
        }
    }
}
