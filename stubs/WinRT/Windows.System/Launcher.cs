// Stand-in for Windows.System.Launcher: the phone would hand the URI to whatever handles its scheme
// (settings pages, the photo viewer, the lens picker). Here each asked URI is recorded in
// LaunchedUris, which the Host prints.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.System
{
    public static class Launcher
    {
        public static readonly List<Uri> LaunchedUris = new List<Uri>();

        public static IAsyncOperation<bool> LaunchUriAsync(Uri uri)
        {
            lock (LaunchedUris)
            {
                LaunchedUris.Add(uri);
            }

            return new TaskAsyncOperation<bool>(Task.FromResult(true));
        }
    }
}
