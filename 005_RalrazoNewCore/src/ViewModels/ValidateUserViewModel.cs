/*
 * Shows the server's user-validation page from a local copy. Initialise keeps the endpoint and
 * callback and fetches the page through the model. SaveHtmlToStorage rewrites the page, writes it
 * to local storage and points ValidateHtmlLocation at it. The rewritten form submits by GET to a
 * relative PostCaptcha address; PostCaptcha takes such a URI and posts its query string back. An
 * empty reply passes the check; any other reply is saved as the next page.
 */
using System;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Utilities;

namespace Ralrazo.NewCore.ViewModels
{
    public class ValidateUserViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        private readonly ILocalStorage localStorage;
        private Action<bool> finishedCallback;
        private Uri validateHtmlLocation;
        private Uri validationEndpoint;
        /// <summary>
        /// Public field, set to true once PostCaptcha gets an empty reply.
        /// </summary>
        public bool CaptchaPassed;

        public ValidateUserViewModel(IUiOperations uiOperations, IRalrazoModel apiModel, ILocalStorage localStorage)
        {
            this.apiModel = apiModel;
            this.localStorage = localStorage;
        }

        public Uri ValidateHtmlLocation
        {
            get { return this.validateHtmlLocation; }
            set
            {
                this.validateHtmlLocation = value;
                this.OnPropertyChanged("ValidateHtmlLocation");
            }
        }

        public void Initialise(string url, Action<bool> callback)
        {
            this.validationEndpoint = new Uri(url);
            // Only set here, so Initialise must run before PostCaptcha or Canceled invoke it.
            this.finishedCallback = callback;

            this.ExecuteModelAction(
                response => this.apiModel.ValidateUser(this.validationEndpoint, response),
                this.SaveHtmlToStorage,
                (response, exception) =>
                {
                    Logger.Error("Server error not handled", "Initialise", "c:\\Open\\norrovio\\ralrazo\\Ralrazo.NewCore\\ViewModels\\ValidateUserViewModel.cs", 82);
                    return false;
                },
                false);
        }

        public void PostCaptcha(Uri actionUri)
        {
            this.IncrementRunningOperationCount("PostCaptcha", 93, "c:\\Open\\norrovio\\ralrazo\\Ralrazo.NewCore\\ViewModels\\ValidateUserViewModel.cs");
            // For example 'PostCaptcha?a=1&b=2' gives 'a=1&b=2'. A URI with no '?' makes the index
            // throw, and text after a second '?' is dropped.
            string postbody = actionUri.OriginalString.Split('?')[1];

            this.apiModel.PostCaptcha(this.validationEndpoint, postbody, (response, e) =>
            {
                // Decremented before any check, so every reply balances the increment above.
                this.DecrementRunningOperationCount("PostCaptcha", 100, "c:\\Open\\norrovio\\ralrazo\\Ralrazo.NewCore\\ViewModels\\ValidateUserViewModel.cs");
                // On an exception it only logs; finishedCallback is not called and no page is
                // saved.
                if (e != null)
                {
                    Logger.Error("Server error not handled", "PostCaptcha", "c:\\Open\\norrovio\\ralrazo\\Ralrazo.NewCore\\ViewModels\\ValidateUserViewModel.cs", 100);
                    return;
                }
                // An empty reply ends the check: the callback gets false, the opposite of
                // Canceled's true, and GoBack is routed through InvokeActionOnUiThread.
                if (string.IsNullOrEmpty(response))
                {
                    this.finishedCallback(false);
                    this.CaptchaPassed = true;
                    this.UiOperations.InvokeActionOnUiThread(() => this.UiOperations.GoBack());
                }
                else
                {
                    this.SaveHtmlToStorage(response);
                }
            });
        }

        public void Canceled()
        {
            this.finishedCallback(true);
        }

        private void SaveHtmlToStorage(string html)
        {
            html = html.Replace("src=\"//", "src=\"https://");
            html = html.Replace("href=\"//", "href=\"https://");
            html = html.Replace("data-main=\"//", "data-main=\"https://");
            // Removing the form's action and switching POST to GET with action PostCaptcha makes a
            // submit put the fields in a PostCaptcha query string. That is the shape PostCaptcha
            // splits.
            html = html.Replace("action=\"/integrity/checkpoint/\"", string.Empty);
            html = html.Replace("method=\"POST\"", "action=\"PostCaptcha\" method=\"GET\"");

            this.localStorage.WriteFile("\\UserFolder", "CaptchaFile.html", html.StringToStream());
            // The format adds one backslash before the folder, giving the relative URI
            // \\UserFolder\CaptchaFile.html.
            this.ValidateHtmlLocation = new Uri(string.Format("\\{0}\\{1}", "\\UserFolder", "CaptchaFile.html"), UriKind.Relative);
        }
    }
}
