/*
 * Drives a report-or-validation flow that runs through server-supplied HTML pages. Initialise sets
 * the validation endpoint and fetches the first page. SaveHtmlToStorage rewrites that page so its
 * forms submit as GET to a "PostCaptcha" action, writes it to local storage and points
 * ValidateHtmlLocation at it. PostCaptcha then sends the submitted query back to the same
 * endpoint. An empty reply means success, while a non-empty reply is another page that goes
 * through the same rewrite-and-store step. RemoveTag removes the current user's tag from the
 * reported item.
 */
namespace Ralrazo.NewCore.ViewModels
{
    using System;
    using Ralrazo.NewCore.API;
    using Ralrazo.NewCore.Contracts.DTOs;
    using Ralrazo.NewCore.Interfaces;
    using Ralrazo.NewCore.Logging;
    using Ralrazo.NewCore.Utilities;

    public class ReportInappropriateViewModel : ViewModelBase
    {
        private readonly IRalrazoModel apiModel;
        private readonly ILocalStorage localStorage;
        private Uri validateHtmlLocation;
        private Uri validationEndpoint;
        /// <summary>
        /// Set to true only when PostCaptcha receives an empty, error-free reply.
        /// </summary>
        public bool CaptchaPassed;
        private FeedItem feedItem;

        public ReportInappropriateViewModel(IRalrazoModel apiModel, ILocalStorage localStorage)
        {
            this.apiModel = apiModel;
            this.localStorage = localStorage;
        }

        public Uri ValidateHtmlLocation
        {
            get
            {
                return validateHtmlLocation;
            }
            set
            {
                validateHtmlLocation = value;
                OnPropertyChanged("ValidateHtmlLocation");
            }
        }

        /// <summary>
        /// Keeps the item so that RemoveTag can act on it later, and derives the endpoint from the
        /// item's Id. PostCaptcha reuses this endpoint.
        /// </summary>
        public void Initialise(FeedItem inappropriateFeedItem)
        {
            feedItem = inappropriateFeedItem;
            Uri reportMediaUri = UriHelper.GetReportMediaUri(inappropriateFeedItem.Id);
            validationEndpoint = reportMediaUri;
            ExecuteModelAction(response => apiModel.ValidateUser(validationEndpoint, response), SaveHtmlToStorage,
                                (response, exception) =>
                                    {
                                        Logger.Error("Server error not handled");

                                        return false;
                                    });
        }

        /// <summary>
        /// The string must be an absolute URI, since the single-argument Uri constructor is used.
        /// This overload leaves feedItem unset, so RemoveTag returns without doing anything after
        /// it.
        /// </summary>
        public void Initialise(string id)
        {
            validationEndpoint = new Uri(id);
            ExecuteModelAction(response => apiModel.ValidateUser(validationEndpoint, response), SaveHtmlToStorage,
                                (response, exception) =>
                                {
                                    Logger.Error("Server error not handled");

                                    return false;
                                });
        }

        /// <summary>
        /// The running-operation count is raised before the call and lowered first thing in the
        /// callback, so it returns to balance on every outcome.
        /// </summary>
        public void PostCaptcha(Uri actionUri)
        {
            IncrementRunningOperationCount();
            // Takes the text between the first and second '?' in the URI. A GET form places its
            // fields there, which is why the stored page is rewritten to submit by GET.
            var query = actionUri.OriginalString.Split('?')[1];
            apiModel.PostCaptcha(validationEndpoint, query, (response, e) =>
                                                  {
                                                      DecrementRunningOperationCount();
                                                      if (e != null)
                                                      {
                                                          Logger.Error("Server error not handled");
                                                      }
                                                      else if (string.IsNullOrEmpty(response))
                                                      {
                                                          CaptchaPassed = true;
                                                          UiOperations.InvokeActionOnUiThread(() =>
                                                          UiOperations.GoBack());
                                                      }
                                                      else
                                                      {
                                                          // A non-empty reply is treated as the next page, for
                                                          // example a retry, and it replaces the stored file.
                                                          SaveHtmlToStorage(response);
                                                      }
                                                  });
        }

        public void Canceled()
        {
        }

        private void SaveHtmlToStorage(string html)
        {
                // Protocol-relative links ("//host/...") are given an https scheme so that they
                // still resolve when the page is loaded from local storage.
                html = html.Replace(@"src=""//", @"src=""https://");
                html = html.Replace(@"href=""//", @"href=""https://");
                html = html.Replace(@"data-main=""//", @"data-main=""https://");
                // The specific form with an empty action is rewritten before the general POST
                // replacement. Without this order, that form would keep its empty action next to
                // the new one.
                html = html.Replace(@"method=""POST"" action=""""", @"action=""PostCaptcha"" method=""GET""");
                html = html.Replace(@"method=""POST""", @"action=""PostCaptcha"" method=""GET""");
                
                localStorage.WriteFile("\\UserFolder", "CaptchaFile.html", QueryCacheManager.StringToStream(html));
                // Once the page contains the thank-you text, the view is sent to a dismiss URI
                // carrying a message instead of being shown the stored file.
                if (html.Contains(@"Thank you for your report"))
                {
                    ValidateHtmlLocation = new Uri(string.Format("ralrazo://browser/dismiss?message=Thank%20you"));
                }
                else
                {
                    ValidateHtmlLocation = new Uri("\\" + "\\UserFolder" + "\\" + "CaptchaFile.html", UriKind.Relative);
                }
            }

        /// <summary>
        /// Does nothing unless Initialise(FeedItem) supplied an item that has tags.
        /// </summary>
        public void RemoveTag()
        {
            if (feedItem == null || feedItem.UserTags == null)
            {
                return;
            }

            // Each tag's user key is compared with the current user's key. That key is fetched
            // again on every iteration.
            foreach (var userTag in feedItem.UserTags.In)
            {
                if (userTag.User.Key == apiModel.GetCurrentUserInfo(false).Key)
                {
                    feedItem.UserTags.In.Remove(userTag);
                    // The method returns right after Remove, so the loop never advances over the
                    // changed collection and only the first match is removed.
                    return;
                }
            }
        }
    }
}
