/*
 * Lets the signed-in user edit their profile, password and post privacy. On first navigation it
 * builds a ProfileViewModel from the current user's info; on later returns it clears the saving
 * flag and turns the Done button back on. Tapping Done checks that a username is present, disables
 * the button, and SaveData sends only the changed password and profile values to the view model.
 * The page goes back directly when nothing changed, and it asks before leaving on Back when any
 * field is dirty. Enter-key handlers move focus between fields, and a keyboard-visibility flag
 * lets a tap on the layout take focus away from the inputs.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Navigation;
using Ralrazo.Utilities;
using Ralrazo.ViewModels;
using Ralrazo.Localization;
using Ralrazo.Views;
using Ralrazo.Helpers;
using System.Windows.Input;
using Microsoft.Phone.Shell;
using Ralrazo.NewCore.Contracts.DTOs;
using Ralrazo.Controls;
using Ralrazo.NewCore;
using System.Windows.Controls;

namespace Ralrazo.Views
{
	public partial class EditProfilePage : RalrazoPage
	{
		public EditProfilePage()
			: base(true)
		{
			InitializeComponent();
		}

		protected override void OnPageNavigated(NavigationEventArgs e, object paramz)
		{
			var storage = new LocalStorageHelper();

			if (ViewModel == null)
			{
				// On the first visit the view model is created and initialised. Later visits reuse
				// it, so the fields keep their state.
				ViewModel = new ProfileViewModel(new WebClientHelper(), App.ApiModel, storage, true);
				(ViewModel as ProfileViewModel).Initialise(App.ApiModel.GetCurrentUserInfo(false), "", true);
			}
			else
			{
				var userNamecheck = ViewModel as ProfileViewModel;
				if (userNamecheck != null)
					userNamecheck.IsSaving = false;

				// The Done button stays disabled after a save starts, so a return visit has to
				// turn it back on here.
				EnableAppBar();
			}
		}

		protected override void CreateApplicationBarItems()
		{
			var checkBtn = CreateApplicationBarIconButton(StringLibrary.AppBar_Done, MultiResImageChooserUri.CheckUri);
			checkBtn.Click += SaveButtonOnClick;
			ApplicationBar.Buttons.Add(checkBtn);
		}

		private void SaveButtonOnClick(object sender, EventArgs eventArgs)
		{
			// Takes focus off the input being edited before any field is read.
			Focus();
			if (UserName.IsEmpty())
			{
				MessageBox.Show(StringLibrary.EditProfile_Message_ChooseUsername, StringLibrary.ERROR_ErrorTitle, MessageBoxButton.OK);
				return;
			}

			// Blocks a second tap while the save runs. SaveData turns the button back on only when
			// validation fails, and EnableAppBar turns it on otherwise.
			var appBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
			if (appBarBtn != null)
				appBarBtn.IsEnabled = false;

			SaveData();
		}

		private bool FieldsDirty()
		{
			var viewModel = ViewModel as ProfileViewModel;
			if (viewModel == null)
				return false;

			// Gender counts as changed when the picker index differs from the stored profile
			// gender after InvertGenderId maps it. The current user's info is fetched again on
			// every call.
			return (FullName.IsDirty() ||
				UserName.IsDirty() ||
				Website.IsDirty() ||
				Biography.IsDirty() ||
				GenderPicker.SelectedIndex != viewModel.InvertGenderId(((CoreProfile)(App.ApiModel.GetCurrentUserInfo(false))).Gender ) ||
				PhoneControl.IsDirty() ||
				EmailControl.IsDirty());
		}

		private bool PasswordFieldsDirty()
		{
			return (CurrentPassword.IsDirty() ||
				NewPassword.IsDirty() ||
				ConfirmPassword.IsDirty());
		}

		private void SaveData()
		{
			var viewModel = ViewModel as ProfileViewModel;
			if (viewModel == null)
				return;

			// With nothing changed there is nothing to save, so the page just leaves.
			if (!PasswordFieldsDirty() && !FieldsDirty())
			{
				GoBack();
				return;
			}

			// The password change and the profile save are independent, so one tap can start both.
			if (PasswordFieldsDirty())
				viewModel.ChangePassword(CurrentPassword.PasswordBox.Password, NewPassword.PasswordBox.Password, ConfirmPassword.PasswordBox.Password);

			if (FieldsDirty())
			{
				viewModel.FullName = FullName.GetText();
				viewModel.UserName = UserName.GetText();
				viewModel.Website = Website.GetText();
				viewModel.Biography = Biography.GetText();
				viewModel.Gender = GenderPicker.SelectedIndex;
				viewModel.Phone = PhoneControl.GetText();
				viewModel.Email = EmailControl.GetText();

				// When CheckErrors returns false the profile is not saved and the button comes
				// back for a retry. A password change requested above has already been sent by
				// this point.
				if (!viewModel.CheckErrors())
				{
					var appBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
					if (appBarBtn != null)
						appBarBtn.IsEnabled = true;

					return;
				}

				viewModel.SaveProfileAction(null);
			}
		}

		//prompt user on back press if something is changed.
		protected override void OnBackKeyPress(CancelEventArgs e)
		{
			if (FieldsDirty() || PasswordFieldsDirty())
			{
				// Back navigation is cancelled at once and the confirmation is queued onto the UI
				// thread. Only choosing OK leaves, through GoBack.
				e.Cancel = true;
				Task.Run(() => InvokeActionOnUiThread(() =>
				{
					var messageBoxResult =
						MessageBox.Show(StringLibrary.EditProfile_UnsavedChangesMessage,
						StringLibrary.EditProfile_UnsavedChangesCaption,
						MessageBoxButton.OKCancel);
					if (messageBoxResult == MessageBoxResult.OK)
					{
						GoBack();
					}
				}));
			}

			base.OnBackKeyPress(e);
		}

		public override void EnableAppBar()
		{
			var viewModel = ViewModel as ProfileViewModel;
			if (viewModel != null)
				viewModel.IsSaving = false;
			// Unlike the flag reset above, the button change is wrapped in InvokeActionOnUiThread.
			InvokeActionOnUiThread(() =>
			{
				var appBarBtn = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
				if (appBarBtn != null)
					appBarBtn.IsEnabled = true;
			});
		}


		/// <summary>
		/// The index is the TabIndex of the field where Enter was pressed. TabIndex 0 moves to
		/// UserName, 1 to Website and 2 to Biography, and any other index does nothing. The view
		/// scrolls down by the target field's height so that field stays in view.
		/// </summary>
		void InfoChangeFocus(int index)
		{
			//Set focus
			switch (index)
			{
				case 0:
					InfoScrollViewer.ScrollToVerticalOffset(InfoScrollViewer.VerticalOffset + UserName.ActualHeight);
					UserName.Focus();
					break;
				case 1:
					InfoScrollViewer.ScrollToVerticalOffset(InfoScrollViewer.VerticalOffset + Website.ActualHeight);
					Website.Focus();
					break;
				case 2:
					InfoScrollViewer.ScrollToVerticalOffset(InfoScrollViewer.VerticalOffset + Biography.ActualHeight);
					Biography.Focus();
					break;
			}
		}

		private void Info_MoveTab(object sender, KeyEventArgs e)
		{
			var control = sender as Control;
			if (control == null)
				return;
			// Either Key.Enter or a platform key code of 10 counts as Enter.
			if (e.Key != Key.Enter && e.PlatformKeyCode != 10)
				return;

			InfoChangeFocus(control.TabIndex);
		}

		private void CurrPassword_MoveTab(object sender, KeyEventArgs e)
		{
			var control = sender as Control;
			if (control == null)
				return;
			if (e.Key != Key.Enter && e.PlatformKeyCode != 10)
				return;

			NewPassword.Focus();
		}

		private void NewPassword_MoveTab(object sender, KeyEventArgs e)
		{
			var control = sender as Control;
			if (control == null)
				return;
			if (e.Key != Key.Enter && e.PlatformKeyCode != 10)
				return;

			ConfirmPassword.Focus();
		}

		private void Email_OnKeyDown(object sender, KeyEventArgs e)
		{
			var control = sender as Control;
			if (control == null)
				return;
			if (e.Key != Key.Enter && e.PlatformKeyCode != 10)
				return;

			PhoneControl.Focus();
		}

		private void PostArePrivateCheckBox_Click(object sender, RoutedEventArgs e)
		{
			MessageBoxResult result;
			// IsChecked already holds the new state when Click fires, so unchecked means the user
			// is making posts public. Cancel restores the previous check state. A null IsChecked
			// falls to the branch that makes posts private.
			if (PrivateBox.IsChecked != null && (bool)!PrivateBox.IsChecked)
			{
				result = MessageBox.Show(StringLibrary.Settings_Button_PostsArePrivate_UnsetPrompt, "", MessageBoxButton.OKCancel);
				if (result.Equals(MessageBoxResult.OK))
				{
					var current = ViewModel as ProfileViewModel;
					if (current != null)
					{
						current.PrivateUserToggle = false;
						current.SetPrivacy();
					}
				}
				else
					PrivateBox.IsChecked = true;
			}
			else
			{
				result = MessageBox.Show(StringLibrary.Settings_Button_PostsArePrivate_SetPrompt, "", MessageBoxButton.OKCancel);
				if (result.Equals(MessageBoxResult.OK))
				{
					var current = ViewModel as ProfileViewModel;
					if (current != null)
					{
						current.PrivateUserToggle = true;
						current.SetPrivacy();
					}
				}
				else
					PrivateBox.IsChecked = false;
			}
		}

		//unfocus on tap
		private bool keyboardShowing;

		/// <summary>
		/// Tapping the layout while the keyboard is up moves focus to the page. The flag comes from
		/// the KeyBoard_Showing and KeyBoard_Hiding handlers.
		/// </summary>
		private void LayoutRoot_OnManipulationStarted(object sender, ManipulationStartedEventArgs e)
		{
			if (keyboardShowing)
				Focus();
		}

		private void KeyBoard_Showing(object sender, RoutedEventArgs e)
		{
			keyboardShowing = true;
		}

		private void KeyBoard_Hiding(object sender, RoutedEventArgs e)
		{
			keyboardShowing = false;
		}
	}
}
