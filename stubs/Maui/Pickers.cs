// Stand-in for Microsoft.Maui file and media pickers: they return the files handed to the device stand-in.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace Microsoft.Maui.Storage
{
    // What the user picks next: an example or a test hands the path; an empty queue means the user cancelled.
    public static class DevicePicks
    {
        private static readonly ConcurrentQueue<string> Paths = new ConcurrentQueue<string>();

        public static void Hand(string path) => Paths.Enqueue(path);

        // Whether the device has a camera to capture with (MediaPicker.IsCaptureSupported).
        public static bool CaptureSupported { get; set; } = true;

        internal static FileResult Take() => Paths.TryDequeue(out var path) ? new FileResult(path) : null;
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = System.IO.Path.GetFileName(fullPath);
        }

        public string FullPath { get; }
        public string FileName { get; set; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class FilePickerFileType
    {
        private readonly IDictionary<DevicePlatform, IEnumerable<string>> _fileTypes;

        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) { _fileTypes = fileTypes; }
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }
    }

    public static class FilePicker
    {
        public static Task<FileResult> PickAsync(PickOptions options = null) => Task.FromResult(DevicePicks.Take());
    }
}

namespace Microsoft.Maui.Devices
{
    public readonly struct DevicePlatform
    {
        private readonly string _name;

        private DevicePlatform(string name) { _name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public override string ToString() => _name;
    }
}

namespace Microsoft.Maui.Media
{
    public class MediaPickerOptions
    {
    }

    public interface IMediaPicker
    {
        bool IsCaptureSupported { get; }
        Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null);
        Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null);
    }

    public static class MediaPicker
    {
        public static IMediaPicker Default { get; } = new DeviceMediaPicker();

        private sealed class DeviceMediaPicker : IMediaPicker
        {
            public bool IsCaptureSupported => DevicePicks.CaptureSupported;
            public Task<FileResult> PickPhotoAsync(MediaPickerOptions options = null) => Task.FromResult(DevicePicks.Take());
            public Task<FileResult> CapturePhotoAsync(MediaPickerOptions options = null) => Task.FromResult(DevicePicks.Take());
        }
    }
}

namespace Microsoft.Maui.ApplicationModel
{
    // The namespace is imported by the Droid files with nothing in it used; this keeps it in the assembly.
    internal static class NamespaceMarker
    {
    }
}
