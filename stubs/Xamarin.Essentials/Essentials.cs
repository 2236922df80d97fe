// Stand-in for Xamarin.Essentials: its netstandard build throws on every device call, so this assembly
// of the same name holds just the members DraveRen calls. The user's choices come from queues a caller
// fills (FilePicker.Queued); what the app asks to open is recorded (Launcher.Opened, Browser.Opened).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public class DevicePlatform
    {
        readonly string name;
        DevicePlatform(string name) => this.name = name;
        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");
        public override string ToString() => name;
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes) => FileTypes = fileTypes;
        public IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    public class PickOptions
    {
        public string PickerTitle { get; set; }
        public FilePickerFileType FileTypes { get; set; }
    }

    public class FileBase
    {
        public FileBase(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
        }
        public string FullPath { get; }
        public string FileName { get; set; }
        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public class FileResult : FileBase
    {
        public FileResult(string fullPath) : base(fullPath) { }
    }

    public class ReadOnlyFile : FileBase
    {
        public ReadOnlyFile(string fullPath) : base(fullPath) { }
    }

    public static class FilePicker
    {
        /// <summary>The files the user will pick, in order; nothing queued means the user cancels.</summary>
        public static readonly ConcurrentQueue<string> Queued = new ConcurrentQueue<string>();

        public static Task<FileResult> PickAsync(PickOptions options = null) =>
            Task.FromResult(Queued.TryDequeue(out var path) ? new FileResult(path) : null);
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public static class Connectivity
    {
        /// <summary>
        /// Unlike Xamarin.Essentials, which reports the device's current connection, this stub
        /// always reports full internet access.
        /// </summary>
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;
    }

    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action) => Device.BeginInvokeOnMainThread(action);
    }

    public class OpenFileRequest
    {
        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        public static readonly ConcurrentQueue<string> Opened = new ConcurrentQueue<string>();

        public static Task OpenAsync(OpenFileRequest request)
        {
            Opened.Enqueue(request.File.FullPath);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike Xamarin.Essentials, which tells whether an app could handle the URI, this stub
        /// opens nothing: it only records the URI and always returns true.
        /// </summary>
        public static Task<bool> TryOpenAsync(Uri uri)
        {
            Opened.Enqueue(uri.ToString());
            return Task.FromResult(true);
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred,
        External
    }

    public enum BrowserTitleMode
    {
        Default,
        Show,
        Hide
    }

    public class BrowserLaunchOptions
    {
        public BrowserLaunchMode LaunchMode { get; set; }
        public BrowserTitleMode TitleMode { get; set; }
        public System.Drawing.Color PreferredControlColor { get; set; }
    }

    public static class Browser
    {
        public static readonly ConcurrentQueue<string> Opened = new ConcurrentQueue<string>();

        public static Task OpenAsync(string uri) => OpenAsync(uri, new BrowserLaunchOptions());

        /// <summary>
        /// Unlike Xamarin.Essentials, which opens a browser and uses these options, this stub
        /// ignores the options and only records the address.
        /// </summary>
        public static Task OpenAsync(string uri, BrowserLaunchOptions options)
        {
            Opened.Enqueue(uri);
            return Task.CompletedTask;
        }
    }
}
