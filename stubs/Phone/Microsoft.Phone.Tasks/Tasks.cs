// Stand-in for Microsoft.Phone.Tasks' launchers: a launched task is recorded (the Host prints what was
// asked) and nothing opens.
using System;
using System.Collections.Generic;

namespace Microsoft.Phone.Tasks
{
    /// <summary>Stand-in hook for the Host: the launchers shown so far, oldest first.</summary>
    public static class LaunchedTasks
    {
        private static readonly List<object> Shown = new List<object>();

        public static IList<object> All
        {
            get
            {
                lock (Shown)
                {
                    return Shown.ToArray();
                }
            }
        }

        public static void Clear()
        {
            lock (Shown)
            {
                Shown.Clear();
            }
        }

        internal static void Record(object task)
        {
            lock (Shown)
            {
                Shown.Add(task);
            }
        }
    }

    public sealed class WebBrowserTask
    {
        public Uri Uri { get; set; }

        public void Show()
        {
            LaunchedTasks.Record(this);
        }

        public override string ToString()
        {
            return "WebBrowserTask " + Uri;
        }
    }

    public sealed class EmailComposeTask
    {
        public string To { get; set; }

        public string Cc { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public void Show()
        {
            LaunchedTasks.Record(this);
        }

        public override string ToString()
        {
            return "EmailComposeTask to " + To + ": " + Subject;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Linq;
    using System.Windows;
    using StbImageWriteSharp;

    public enum TaskResult
    {
        None,
        OK,
        Cancel
    }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs()
        {
        }

        public TaskEventArgs(TaskResult taskResult)
        {
            TaskResult = taskResult;
        }

        public TaskResult TaskResult { get; set; }

        public Exception Error { get; set; }
    }

    public class PhotoResult : TaskEventArgs
    {
        public PhotoResult()
        {
        }

        public PhotoResult(TaskResult taskResult)
            : base(taskResult)
        {
        }

        public Stream ChosenPhoto { get; internal set; }

        public string OriginalFileName { get; internal set; }
    }

    public abstract class ChooserBase<TTaskEventArgs> where TTaskEventArgs : TaskEventArgs
    {
        public event EventHandler<TTaskEventArgs> Completed;

        public virtual void Show()
        {
            LaunchedTasks.Record(this);
            // The result comes on the dispatcher with the app never left; on the phone the app is
            // deactivated while the chooser is open, and Completed is raised once it returns.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                TTaskEventArgs result = Choose();
                if (Completed != null)
                {
                    Completed(this, result);
                }
            });
        }

        internal abstract TTaskEventArgs Choose();
    }

    /// <summary>The camera takes a generated picture.</summary>
    public sealed class CameraCaptureTask : ChooserBase<PhotoResult>
    {
        internal override PhotoResult Choose()
        {
            // Always OK here; on the phone the user can cancel, which gives TaskResult.Cancel and
            // no photo.
            return new PhotoResult(TaskResult.OK)
            {
                ChosenPhoto = new MemoryStream(GeneratedPictures.Jpeg(640, 480, DateTime.Now.Second)),
                OriginalFileName = "CameraCapture.jpg"
            };
        }

        public override string ToString()
        {
            return "CameraCaptureTask";
        }
    }

    /// <summary>
    /// The user picks the first picture of the store's "Pictures" folder (seeded with generated
    /// pictures when empty), cropped to PixelWidth x PixelHeight when they are set.
    /// </summary>
    public sealed class PhotoChooserTask : ChooserBase<PhotoResult>
    {
        public int PixelWidth { get; set; }

        public int PixelHeight { get; set; }

        /// <summary>
        /// Only stored here; on the phone it offers a camera button in the chooser.
        /// </summary>
        public bool ShowCamera { get; set; }

        internal override PhotoResult Choose()
        {
            string name = GeneratedPictures.Names().First();
            byte[] bytes;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(GeneratedPictures.Folder + "/" + name, FileMode.Open, FileAccess.Read))
            {
                var copy = new MemoryStream();
                file.CopyTo(copy);
                bytes = copy.ToArray();
            }

            if (PixelWidth > 0 && PixelHeight > 0)
            {
                var bitmap = Microsoft.Phone.PictureDecoder.DecodeJpeg(new MemoryStream(bytes));
                var cropped = new MemoryStream();
                System.Windows.Media.Imaging.Extensions.SaveJpeg(bitmap, cropped, PixelWidth, PixelHeight, 0, 90);
                bytes = cropped.ToArray();
            }

            // Always OK here; the phone's chooser can also be cancelled.
            return new PhotoResult(TaskResult.OK) { ChosenPhoto = new MemoryStream(bytes), OriginalFileName = name };
        }

        public override string ToString()
        {
            return "PhotoChooserTask";
        }
    }

    public sealed class ShareMediaTask
    {
        public string FilePath { get; set; }

        public void Show()
        {
            LaunchedTasks.Record(this);
        }

        public override string ToString()
        {
            return "ShareMediaTask " + FilePath;
        }
    }

    /// <summary>Pictures made up for the camera and the phone's picture folder.</summary>
    internal static class GeneratedPictures
    {
        internal const string Folder = "Pictures";

        internal static byte[] Jpeg(int width, int height, int seed)
        {
            var data = new byte[width * height * 3];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int p = (y * width + x) * 3;
                    data[p] = (byte)(x * 255 / width);
                    data[p + 1] = (byte)(y * 255 / height);
                    data[p + 2] = (byte)(seed * 37);
                }
            }

            var jpeg = new MemoryStream();
            new ImageWriter().WriteJpg(data, width, height, ColorComponents.RedGreenBlue, jpeg, 90);
            return jpeg.ToArray();
        }

        /// <summary>The picture files of the folder, seeded with three pictures when there are none.</summary>
        internal static string[] Names()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(Folder))
                {
                    store.CreateDirectory(Folder);
                }

                string[] names = store.GetFileNames(Folder + "/*.jpg").OrderBy(n => n, StringComparer.Ordinal).ToArray();
                if (names.Length > 0)
                {
                    return names;
                }

                for (int i = 0; i < 3; i++)
                {
                    using (Stream file = store.CreateFile(Folder + "/Picture" + i + ".jpg"))
                    {
                        byte[] bytes = Jpeg(800, 800, i);
                        file.Write(bytes, 0, bytes.Length);
                    }
                }

                return store.GetFileNames(Folder + "/*.jpg").OrderBy(n => n, StringComparer.Ordinal).ToArray();
            }
        }
    }
}
