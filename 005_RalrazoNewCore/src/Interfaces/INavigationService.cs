/*
 * Navigates to a URI with optional parameters, goes back, or opens a URI in the web browser.
 */
using System;

namespace Ralrazo.NewCore.Interfaces
{
    public interface INavigationService
    {
        bool GoBack();
        void InvokeWebBrowser(string uri);
        void NavigateTo(Uri uri, object queryParams = null, string differentiator = null);
    }
}
