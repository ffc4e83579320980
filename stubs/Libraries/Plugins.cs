// Stand-ins for the Xamarin plugins that no registry here serves (Plugin.Settings,
// Plugin.DeviceInfo, Plugin.LocalNotifications, Plugin.Media), on the phone of StandIn.Phone:
// settings kept in a file so they survive a restart, notifications on the phone's screen, and a
// gallery and camera on the phone's storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using StandIn;

namespace Plugin.Settings.Abstractions
{
    public interface ISettings
    {
        T GetValueOrDefault<T>(string key, T defaultValue, string fileName = null);

        bool AddOrUpdateValue<T>(string key, T value, string fileName = null);

        void Clear(string fileName = null);
    }
}

namespace Plugin.Settings
{
    using Plugin.Settings.Abstractions;

    public static class CrossSettings
    {
        private sealed class FileSettings : ISettings
        {
            private static string FilePath => Path.Combine(Phone.DataDir, "settings.json");

            private static Dictionary<string, string> Read()
            {
                return File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
            }

            /// <summary>
            /// Every method here ignores fileName, so all keys share one settings.json and Clear
            /// removes them all, while Plugin.Settings keeps a separate store for each file name.
            /// </summary>
            public T GetValueOrDefault<T>(string key, T defaultValue, string fileName = null)
            {
                return Read().TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T)) : defaultValue;
            }

            public bool AddOrUpdateValue<T>(string key, T value, string fileName = null)
            {
                var values = Read();
                values[key] = Convert.ToString(value);
                Directory.CreateDirectory(Phone.DataDir);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
                return true;
            }

            public void Clear(string fileName = null)
            {
                File.Delete(FilePath);
            }
        }

        public static ISettings Current { get; } = new FileSettings();
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public interface IDeviceInfo
    {
        string Model { get; }
    }
}

namespace Plugin.DeviceInfo
{
    using Plugin.DeviceInfo.Abstractions;

    public static class CrossDeviceInfo
    {
        private sealed class Info : IDeviceInfo
        {
            /// <summary>
            /// The model is a fixed string, where the plugin reports the device's own model.
            /// </summary>
            public string Model => "StandIn Phone";
        }

        public static IDeviceInfo Current { get; } = new Info();
    }
}

namespace Plugin.LocalNotifications.Abstractions
{
    public interface ILocalNotifications
    {
        void Cancel(int id);
    }
}

namespace Plugin.LocalNotifications
{
    using Plugin.LocalNotifications.Abstractions;

    public static class CrossLocalNotifications
    {
        private sealed class Notifications : ILocalNotifications
        {
            public void Cancel(int id)
            {
                Phone.Cancel(null, id);
            }
        }

        public static ILocalNotifications Current { get; } = new Notifications();
    }
}

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        Large,
        Medium,
        Small
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }

    public class StoreMediaOptions
    {
        public string Directory { get; set; }

        public string Name { get; set; }
    }

    public class StoreCameraMediaOptions : StoreMediaOptions
    {
    }

    public class StoreVideoOptions : StoreCameraMediaOptions
    {
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream()
        {
            return File.OpenRead(Path);
        }

        public void Dispose()
        {
        }
    }

    public interface IMedia
    {
        Task<bool> Initialize();

        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        bool IsPickPhotoSupported { get; }

        bool IsTakeVideoSupported { get; }

        bool IsPickVideoSupported { get; }

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);

        Task<MediaFile> PickVideoAsync();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }
}

namespace Plugin.Media
{
    using Plugin.Media.Abstractions;

    /// <summary>
    /// The gallery is the phone's Pictures and Movies folders: a pick takes the newest file there.
    /// The camera writes a blank picture or clip where the options ask.
    /// </summary>
    public static class CrossMedia
    {
        private sealed class Media : IMedia
        {
            public Task<bool> Initialize() => Task.FromResult(true);

            /// <summary>
            /// These are always true, where the plugin reports what the device actually supports.
            /// </summary>
            public bool IsCameraAvailable => true;

            public bool IsTakePhotoSupported => true;

            public bool IsPickPhotoSupported => true;

            public bool IsTakeVideoSupported => true;

            public bool IsPickVideoSupported => true;

            /// <summary>
            /// No picker is shown: the newest file is returned at once, or null when the folder is
            /// empty or missing. The plugin instead lets the user choose and gives null only on
            /// cancel.
            /// </summary>
            private static Task<MediaFile> Pick(string folder)
            {
                var dir = new DirectoryInfo(System.IO.Path.Combine(Phone.DataDir, folder));
                var newest = dir.Exists ? dir.GetFiles().OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault() : null;
                return Task.FromResult(newest == null ? null : new MediaFile(newest.FullName));
            }

            private static Task<MediaFile> Take(StoreMediaOptions options, string extension)
            {
                var dir = System.IO.Path.Combine(Phone.DataDir, options?.Directory ?? "Camera");
                Directory.CreateDirectory(dir);
                var path = System.IO.Path.Combine(dir, options?.Name ?? DateTime.UtcNow.Ticks + extension);
                File.WriteAllBytes(path, new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                return Task.FromResult(new MediaFile(path));
            }

            /// <summary>
            /// PhotoSize is ignored, so the picked file is never resized as the plugin would resize
            /// it.
            /// </summary>
            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Pick("Pictures");

            public Task<MediaFile> PickVideoAsync() => Pick("Movies");

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Take(options, ".jpg");

            public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Take(options, ".mp4");
        }

        public static IMedia Current { get; } = new Media();
    }
}
