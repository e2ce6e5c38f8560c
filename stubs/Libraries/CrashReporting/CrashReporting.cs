// Stand-in for the CrashReporting library: CrashSaver writes each crash as a text file in the app's
// isolated store (folder CrashLogs) and lists the ones kept; CrashSender posts them to ServerUri and
// deletes each one the server took. With no ServerUri nothing is sent and the files stay.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Windows.Storage;

namespace CrashReporting
{
    public static class CrashSaver
    {
        internal const string Folder = "CrashLogs";

        public static async Task<List<StorageFile>> GetPersistedCrashes()
        {
            var crashes = new List<StorageFile>();
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.DirectoryExists(Folder))
                {
                    return crashes;
                }

                foreach (string name in store.GetFileNames(Folder + "/*"))
                {
                    crashes.Add(await StorageFile.GetFileFromPathAsync(Folder + "/" + name));
                }
            }

            return crashes;
        }

        /// <summary>Saves the crash; gives the file and the text written to it.</summary>
        public static Tuple<StorageFile, string> SaveLog(string app, Exception exception)
        {
            DateTime now = DateTime.UtcNow;
            string log = app + " " + now.ToString("o", CultureInfo.InvariantCulture) + Environment.NewLine + exception;
            string path = Folder + "/" + app + "-" + now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + ".txt";
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(Folder);
                using (var writer = new StreamWriter(store.CreateFile(path), Encoding.UTF8))
                {
                    writer.Write(log);
                }
            }

            return Tuple.Create(StorageFile.GetFileFromPathAsync(path).AsTask().Result, log);
        }
    }

    public static class CrashSender
    {
        /// <summary>Where reports are posted; none (the default) sends nothing.</summary>
        public static Uri ServerUri { get; set; }

        /// <summary>Posts each report as plain text; a report the server took is deleted, one it did not is kept for next time.</summary>
        public static async Task PostReportsToServer(List<StorageFile> reports)
        {
            if (ServerUri == null)
            {
                return;
            }

            foreach (StorageFile report in reports)
            {
                byte[] body;
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var file = store.OpenFile(report.Path, FileMode.Open, FileAccess.Read))
                using (var copy = new MemoryStream())
                {
                    file.CopyTo(copy);
                    body = copy.ToArray();
                }

                try
                {
                    WebRequest request = WebRequest.Create(ServerUri);
                    request.Method = "POST";
                    request.ContentType = "text/plain; charset=utf-8";
                    using (Stream stream = await request.GetRequestStreamAsync())
                    {
                        stream.Write(body, 0, body.Length);
                    }

                    using (await request.GetResponseAsync())
                    {
                    }
                }
                catch (WebException)
                {
                    continue;
                }

                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    store.DeleteFile(report.Path);
                }
            }
        }
    }
}
