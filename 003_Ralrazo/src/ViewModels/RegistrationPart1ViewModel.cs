/*
 * Runs the first registration step: picking a profile picture from the camera, the photo library,
 * Facebook or Twitter, checking the password, and submitting account creation. Each picture source
 * ends in ShowSelectedPhoto, which puts the image on the register page and, when PictureBytes is
 * null, encodes a 615x615 JPEG into it once the image has opened. A social source with no stored
 * access token sets LoggingIntoSocialNetwork and navigates to a login page, and
 * ReturnedFromSocialLogin must be called afterwards to run the matching callback and clear the
 * flag. Register checks username, password and email in turn, may ask the user to confirm the
 * email, then passes PictureBytes and the form fields to ApiModel.AccountCreate.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using System.Windows.Media.Imaging;
using Ralrazo.Helpers;
using Ralrazo.Models;
using Ralrazo.NewCore;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;
using Ralrazo.Navigation;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.Logging;
using Ralrazo.Views;
using Microsoft.Phone;
using Microsoft.Phone.Tasks;
using TweetSharp;

namespace Ralrazo.ViewModels
{
    public class RegistrationPart1ViewModel : UsernameViewModel
    {
        private readonly ICommand addFromLibraryCommand;
        private readonly ICommand addFromFacebookCommand;
        private readonly ICommand addFromTwitterCommand;
        private readonly ICommand takePhotoCommand;
        private readonly IWebClientHelper clientHelper;

        public enum SocialNetwork { None, Twitter, Facebook }

        /// <summary>
        /// Records which login page was opened so ReturnedFromSocialLogin knows which picture
        /// callback to resume; None means no login is pending.
        /// </summary>
        public SocialNetwork LoggingIntoSocialNetwork;

        private bool profilePictureUploading;
        private bool fbUserSupplied;
        private string password;
        private EventHandler<RoutedEventArgs> profileImageOpenedHandler;
        /// <summary>
        /// Holds the encoded JPEG. It is an empty array at start and after ClearFbFields, which is
        /// what Register sends when no picture was chosen. Null means a remote image is still
        /// loading and the ImageOpened handler will encode it.
        /// </summary>
        private byte[] PictureBytes
        {
            get;
            set;
        }

        public ICommand TakePhotoCommand
        {
            get { return takePhotoCommand; }
        }

        public ICommand AddFromLibraryCommand
        {
            get { return addFromLibraryCommand; }
        }

        public ICommand AddFromFacebookCommand
        {
            get { return addFromFacebookCommand; }
        }

        public ICommand AddFromTwitterCommand
        {
            get { return addFromTwitterCommand; }
        }

        public bool ProfilePictureUploading
        {
            get { return this.profilePictureUploading; }
            set
            {
                this.SetProperty(ref this.profilePictureUploading, value,
                                 "ProfilePictureUploading");
            }
        }

        public bool FbUserSupplied
        {
            get { return this.fbUserSupplied; }
            set
            {
                this.SetProperty(ref this.fbUserSupplied, value,
                                 "FbUserSupplied");
            }
        }

        public string Password
        {
            get { return this.password; }
            set
            {
                this.SetProperty(ref this.password, value,
                                 "Password");
            }
        }

       
        /// <summary>
        /// Each command wraps one of the picture actions below, and the picture starts out as empty
        /// bytes rather than null, so an early ImageOpened handler cannot treat it as pending.
        /// </summary>
        public RegistrationPart1ViewModel(IRalrazoModel apiModel, IWebClientHelper clientHelper)
            : base(apiModel)
        {
            PictureBytes = new byte[0];
            this.clientHelper = clientHelper;
            this.takePhotoCommand = new DelegateCommand(this.TakePhotoAction);
            this.addFromLibraryCommand = new DelegateCommand(this.AddFromLibraryAction);
            addFromFacebookCommand = new DelegateCommand(AddProfilePicFromFacebookAction);
            addFromTwitterCommand = new DelegateCommand(AddProfilePicFromTwitterAction);
            FbUserSupplied = false;
        }

        /// <summary>
        /// ProfilePictureUploading is set here to mark a picture as pending; the ImageOpened
        /// handler or a callback that finds no token clears it. FbUserSupplied makes Register skip
        /// the email confirmation prompt and go to the find-friends page after the account is
        /// created.
        /// </summary>
        public void PopulateFbSignupFields(FacebookUser facebookUser)
        {
            FullName = facebookUser.Name;
            Email = facebookUser.Email;
            ProfilePictureUploading = true;
            FbUserSupplied = true;
        }

        /// <summary>
        /// With a stored token the profile is fetched at once; otherwise the Twitter login page is
        /// opened and the fetch waits for ReturnedFromSocialLogin.
        /// </summary>
        public void AddProfilePicFromTwitterAction(object obj)
        {
            if (String.IsNullOrEmpty(App.SettingsModel.TwitterAccessToken))
            {
                LoggingIntoSocialNetwork = SocialNetwork.Twitter;
                this.UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/twitterpage.xaml"));
            }
            else
            {
                AddProfilePicFromTwitterCallback();
            }
        }

        /// <summary>
        /// Returns at once when no login is pending, so calling it on every return to the page is
        /// harmless.
        /// </summary>
        public void ReturnedFromSocialLogin()
        {
            if (LoggingIntoSocialNetwork == SocialNetwork.None) return;

            switch (LoggingIntoSocialNetwork)
            {
                case SocialNetwork.Facebook:
                    AddProfilePicFromFacebookCallback();
                    break;
                case SocialNetwork.Twitter:
                    AddProfilePicFromTwitterCallback();
                    break;
            }

            // Reset so that a later return to the page does not fetch the picture again.
            LoggingIntoSocialNetwork = SocialNetwork.None;
        }

        /// <summary>
        /// Fetches the Facebook picture directly, without the token check and login navigation that
        /// AddProfilePicFromFacebookAction performs.
        /// </summary>
        public void GetFacebookProfilePic()
        {
            AddProfilePicFromFacebookCallback();
        }

        /// <summary>
        /// The token is checked again because this also runs after the login page, where the user
        /// may not have signed in.
        /// </summary>
        public void AddProfilePicFromTwitterCallback()
        {
            if (!String.IsNullOrEmpty(App.SettingsModel.TwitterAccessToken))
            {
                var service = Models.TwitterModel.GetTwitterService();

                service.AuthenticateWith(App.SettingsModel.TwitterAccessToken, App.SettingsModel.TwitterTokenSecret);
                // The TweetSharp callback may not run on the UI thread, so the BitmapImage is
                // created through the dispatcher. Removing "_normal" from the URL drops the
                // small-size suffix from the Twitter image address.
                service.GetUserProfile(new GetUserProfileOptions { IncludeEntities = false },
                                           (u, r) =>
                                           {
                                               if (u != null && !String.IsNullOrEmpty(u.ProfileImageUrl))
                                               {
                                                   System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() => SetPhotoFromUri(new Uri(u.ProfileImageUrl.Replace("_normal", ""))));
                                               }
                                           });
            }
            else
            {
                // No token means login was not completed, so the pending-upload flag is cleared
                // here, because no image will open.
                ProfilePictureUploading = false;
            }
        }

        public void TakePhotoAction(object obj)
        {
            // The captured photo arrives in CapturePhotoCompleted.
            var task = new CameraCaptureTask();
            task.Completed += CapturePhotoCompleted;
            task.Show();
        }

        private void AddFromLibraryAction(object obj)
        {
            // The same 615 size that GetByteStreamFromBitmapImage encodes to; setting both pixel
            // sizes makes the chooser return a square crop.
            const int requestWidth = 615;

            var task = new PhotoChooserTask { PixelHeight = requestWidth, PixelWidth = requestWidth };
            task.Completed += SelectPhotoCompleted;
            task.Show();
        }

        public void AddProfilePicFromFacebookAction(object obj)
        {
            if (String.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                LoggingIntoSocialNetwork = SocialNetwork.Facebook;
                UiOperations.NavigateTo(NavigationUtility.GetNavigationUri("/views/facebookpage.xaml"));
            }
            else
            {
                AddProfilePicFromFacebookCallback();
            }
        }

        /// <summary>
        /// Facebook images load from a URI, so encoding is left to the ImageOpened handler through
        /// SetPhotoFromUri.
        /// </summary>
        public void AddProfilePicFromFacebookCallback()
        {
            if (!String.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
            {
                SetPhotoFromUri(FacebookHelper.GetProfilePictureUri());
            }
            else
            {
                ProfilePictureUploading = false;
            }
        }

        /// <summary>
        /// The remote image has not downloaded yet, so PictureBytes is set to null to leave
        /// encoding to the ImageOpened handler that ShowSelectedPhoto attaches.
        /// </summary>
        private void SetPhotoFromUri(Uri photoUri)
        {
            var img = new System.Windows.Media.Imaging.BitmapImage(photoUri);
            PictureBytes = null;
            ShowSelectedPhoto(img);
        }

        private void SelectPhotoCompleted(object sender, PhotoResult e)
        {
            // A cancelled or failed chooser leaves the current picture unchanged.
            if (e.TaskResult == TaskResult.OK)
            {
                SetPhotoFromStream(e.ChosenPhoto);
            }
        }

        /// <summary>
        /// SetSource decodes the stream right away, so the bytes can be encoded at once; because
        /// PictureBytes is then not null, the ImageOpened handler will not encode it again.
        /// </summary>
        private void SetPhotoFromStream(Stream stream)
        {
            var image = new System.Windows.Media.Imaging.BitmapImage();
            image.SetSource(stream);
            PictureBytes = GetByteStreamFromBitmapImage(image);
            ShowSelectedPhoto(image);
        }

        private void CapturePhotoCompleted(object sender, PhotoResult e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // Crops the capture to a centred square. For example, 3264x2448 gives x = (3264 -
                // 2448) / 2 = 408, y = 0 and size 2448; a square photo keeps x = y = 0 and size =
                // width.
                WriteableBitmap bitmap = PictureDecoder.DecodeJpeg(e.ChosenPhoto);
                int y = 0;
                int x = 0;
                int size = bitmap.PixelWidth;
                if (bitmap.PixelWidth > bitmap.PixelHeight)
                {
                    x = (bitmap.PixelWidth - bitmap.PixelHeight) / 2;
                    size = bitmap.PixelHeight;
                }
                else if (bitmap.PixelHeight > bitmap.PixelWidth)
                {
                    y = (bitmap.PixelHeight - bitmap.PixelWidth) / 2;
                    size = bitmap.PixelWidth;
                }

                var thumbnail = new WriteableBitmap(size, size);
                // Each thumbnail index i maps to column i % size and row i / size, shifted by x
                // and y into the source. With size 2448 and source width 3264, i = 2449 reads the
                // source at row 1, column 409, which is index 1 * 3264 + 409.
                for (int i = 0; i < thumbnail.Pixels.Length; i++)
                {
                    int rx = i % thumbnail.PixelWidth + x;
                    int ry = i / thumbnail.PixelWidth + y;
                    thumbnail.Pixels[i] = bitmap.Pixels[ry * bitmap.PixelWidth + rx];
                }

                // The cropped capture is encoded straight away, as it is already decoded.
                PictureBytes = GetByteStreamFromBitmapImage(thumbnail);
                ShowSelectedPhoto(thumbnail);
            }
        }

        /// <summary>
        /// Only works when UiOperations is the RegisterPage; on any other view it returns without
        /// showing the image or attaching a handler.
        /// </summary>
        private void ShowSelectedPhoto(System.Windows.Media.ImageSource image)
        {
            var registerPage = UiOperations as RegisterPage;
            if (registerPage == null) return;

            // The previous handler is removed before a new one is attached, so only the handler
            // for the latest image runs; it encodes when PictureBytes is null.
            if (profileImageOpenedHandler != null)
            {
                registerPage.ProfileImage.ImageOpened -= profileImageOpenedHandler;
            }
            // Clears the uploading flag once the image has loaded, and encodes the captured image
            // only when no bytes were produced beforehand, as with URI sources.
            profileImageOpenedHandler = (sender, args) =>
            {
                ProfilePictureUploading = false;
                if (PictureBytes == null)
                {
                    PictureBytes = GetByteStreamFromBitmapImage(image);
                }
            };
            // The handler is attached before Source is set, so it is in place when the image
            // opens.
            registerPage.ProfileImage.ImageOpened += profileImageOpenedHandler;
            registerPage.ProfileImage.Source = image;
            registerPage.ProfileImage.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Scales any image source to cover a 615x615 square, cropping the overflow through
        /// UniformToFill, and returns it as a quality-100 JPEG. A null source throws
        /// ArgumentNullException.
        /// </summary>
        private static byte[] GetByteStreamFromBitmapImage(System.Windows.Media.ImageSource bitmapImage)
        {
            if (bitmapImage == null)
            {
                throw new ArgumentNullException("bitmapImage");
            }

            const int photoDisplaySize = 615;
            var image = new System.Windows.Controls.Image
            {
                Source = bitmapImage,
                Height = photoDisplaySize,
                Width = photoDisplaySize,
                Stretch = System.Windows.Media.Stretch.UniformToFill
            };
            var thumbnail = new WriteableBitmap(photoDisplaySize, photoDisplaySize);
            // Render with an identity transform draws the sized Image control into the bitmap.
            // Invalidate then commits the rendered pixels before SaveJpeg reads them.
            thumbnail.Render(image, new System.Windows.Media.ScaleTransform());
            using (var mediaStream = new MemoryStream())
            {
                thumbnail.Invalidate();
                thumbnail.SaveJpeg(mediaStream, photoDisplaySize, photoDisplaySize, 0, 100);

                return mediaStream.ToArray();
            }
        }

        /// <summary>
        /// Returns true when there is an error and shows the message itself. Null, empty or shorter
        /// than 6 characters fails: "abcde" is rejected and "abcdef" passes.
        /// </summary>
        public bool CheckPasswordError()
        {
            if (string.IsNullOrEmpty(Password) ||
                Password.Length < 6)
            {
                ShowMessageControl(MessageDisplayType.Error,
                    DisplayMessages.InvalidPasswordLength);
                return true;
            }
            return false;
        }

        public void Register()
        {
            // A username error also turns the username box red, but only on the RegisterPage.
            if (CheckUsernameError())
            {
                var registerPage = UiOperations as RegisterPage;
                if (registerPage != null)
                {
                    registerPage.Username.BorderBrush =
                        (Application.Current.Resources["InvalidRedBrush"] as System.Windows.Media.SolidColorBrush);
                }

                // Each early return re-enables the app bar so the user can correct the form and
                // submit again.
                SendEnableAppBar();
                return;
            }

            // The || stops at the first failing check, so the email is checked, and its message
            // shown, only after the password passes.
            if (CheckPasswordError() ||
                CheckEmailError())
            {
                SendEnableAppBar();
                return;
            }

            // Users who typed their own email must confirm it first; declining stops registration.
            // Facebook users skip this step.
            if (!FbUserSupplied)
            {
                if (!UiOperations.ShowRegisterEmailMessage(Email))
                {
                    SendEnableAppBar();
                    return;
                }
            }

            if (UiOperations.NetworkAvailable)
            {
                // Wraps the API call so ExecuteModelAction can supply the response callback.
                // PictureBytes may be the empty array when no picture was chosen.
                Action<Action<AccountCreateResponse, Exception>> accountCreate = response => ApiModel.AccountCreate(clientHelper, Email, UserName, Password, FullName, PictureBytes, response);

                Action<AccountCreateResponse> success = response =>
                {
                    // On success a Facebook token obtained during signup is sent to the server in
                    // the background; a failure there is only logged and does not stop navigation.
                    if (response.Created)
                    {
                        App.SettingsModel.ShowNuxPhotoPopup = true;
                        if (!String.IsNullOrEmpty(App.SettingsModel.FacebookAccessToken))
                        {
                            App.ApiModel.StoreFacebookToken(App.SettingsModel.FacebookAccessToken, (@base, exception) =>
                            {
                                if (exception != null)
                                {
                                    Logger.Info(exception.Message);
                                }
                            });
                        }

                        // Facebook signups go straight to finding friends, and others go to the
                        // optional registration page.
                        this.UiOperations.NavigateTo(!FbUserSupplied ?
                            NavigationUtility.GetNavigationUri("/views/OptionalRegisterPage.xaml") :
                            NavigationUtility.GetNavigationUri("/views/NuxFindFriendsPage.xaml"),
                            true);
                    }
                    else
                    {
                        SendEnableAppBar();

                        // Only the first non-empty category is shown, in the order email,
                        // password, username, device id. Limit and IP errors are instead joined
                        // into one message, one per line.
                        if (response.Errors.EmailErrors != null &&
                            response.Errors.EmailErrors.Any())
                        {
                            ShowMessageControl(MessageDisplayType.Error, response.Errors.EmailErrors[0], false);
                        }
                        else if (response.Errors.PasswordErrors != null &&
                            response.Errors.PasswordErrors.Any())
                        {
                            ShowMessageControl(MessageDisplayType.Error,
                                response.Errors.PasswordErrors[0], false);
                        }
                        else if (response.Errors.UsernameErrors != null &&
                            response.Errors.UsernameErrors.Any())
                        {
                            ShowMessageControl(MessageDisplayType.Error,
                                response.Errors.UsernameErrors[0], false);
                        }
                        else if (response.Errors.DeviceId != null &&
                            response.Errors.DeviceId.Any())
                        {
                            ShowMessageControl(MessageDisplayType.Error,
                                response.Errors.DeviceId[0], false);
                        }
                        else if (response.Errors.LimitErrors != null)
                        {
                            var sb = new System.Text.StringBuilder();
                            foreach (var t in response.Errors.LimitErrors)
                            {
                                var error = t;
                                sb.Append(error);
                                sb.Append("\n");
                            }

                            ShowMessageControl(MessageDisplayType.Error, sb.ToString(), false);
                        }
                        else if (response.Errors.IpErrors != null)
                        {
                            var sb = new System.Text.StringBuilder();
                            foreach (var t in response.Errors.IpErrors)
                            {
                                var error = t;
                                sb.Append(error);
                                sb.Append("\n");
                            }

                            ShowMessageControl(MessageDisplayType.Error, sb.ToString(), false);
                        }
                        else
                        {
                            // Reached when none of the error lists checked above matched, so
                            // nothing is shown to the user.
                            Logger.Warning("Failed to register user");
                        }
                    }
                };

                // Logs the server error and re-enables the app bar; the false result is returned
                // to ExecuteModelAction.
                Func<AccountCreateResponse, Exception, bool> onServerError = (response, exception) =>
                {
                    SendEnableAppBar();
                    Logger.Error("Server error not handled");
                    return false;
                };

                ExecuteModelAction(accountCreate, success, onServerError);
            }
            else
            {
                // Without a network no request is made; the app bar is re-enabled and the user is
                // told.
                SendEnableAppBar();
                UiOperations.ShowMessage(DisplayErrors.NetworkUnavailable);
            }
        }

        /// <summary>
        /// Returns the picture and Facebook-supplied fields to their starting state and removes the
        /// image from the register page.
        /// </summary>
        public void ClearFbFields()
        {
            PictureBytes = new byte[0];
            FullName = string.Empty;
            Email = string.Empty;
            ProfilePictureUploading = false;
            FbUserSupplied = false;

            var registerPage = UiOperations as RegisterPage;
            if (registerPage != null)
            {
                registerPage.ProfileImage.Source = null;
            }
        }
    }
}
