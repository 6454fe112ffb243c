// Stand-in for the Android APIs that the app calls (a device): the app's storage folders,
// Android.Net.Uri and the remote's key codes. Storage is a folder on this machine; the host
// sets it through Application.Context (tests give each run its own).
using System.IO;

namespace Java.IO
{
    public class File
    {
        readonly string path;

        public File(string path)
        {
            this.path = path;
        }

        public override string ToString()
        {
            return path;
        }
    }
}

namespace Android.Content
{
    public class Context
    {
        readonly string root;

        public Context(string root)
        {
            this.root = root;
        }

        /// <summary>The app's private folder (where SharedPreferences live).</summary>
        public Java.IO.File FilesDir => Folder("files");

        /// <summary>Removable volumes that are not mounted, after the primary one.</summary>
        public int UnmountedVolumes { get; set; }

        /// <summary>
        /// One folder of the given type per storage volume: the primary one, then null for each
        /// volume that is not mounted, as Android gives it.
        /// </summary>
        public Java.IO.File[] GetExternalFilesDirs(string type)
        {
            var dirs = new Java.IO.File[1 + UnmountedVolumes];
            dirs[0] = Folder(Path.Combine("external", type));
            return dirs;
        }

        Java.IO.File Folder(string name)
        {
            string path = Path.Combine(root, name);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; set; } = new Android.Content.Context(
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Dalrero"));
    }
}

namespace Android.OS
{
    public static class Environment
    {
        public const string DirectoryDownloads = "Download";
    }
}

namespace Android.Net
{
    public class Uri
    {
        public string Path { get; private set; }

        public static Uri Parse(string uriString)
        {
            System.Uri uri;
            string path = System.Uri.TryCreate(uriString, System.UriKind.Absolute, out uri)
                ? System.Uri.UnescapeDataString(uri.AbsolutePath)
                : uriString.Split('?', '#')[0];
            return new Uri { Path = path };
        }
    }
}

namespace Android.Views
{
    /// <summary>The remote's keys, with Android's names and values.</summary>
    public enum Keycode
    {
        Back = 4,
        DpadUp = 19,
        DpadDown = 20,
        DpadLeft = 21,
        DpadRight = 22,
        DpadCenter = 23,
        Enter = 66,
        ButtonSelect = 109,
        MediaPlay = 126
    }
}
