/*
 * Shows one feed item and its comments. Navigation either reuses the existing PhotosViewModel,
 * creates one from a FeedItem parameter, or creates one from a media id and fetches it with
 * Refresh. Video autoplay is tried after navigation and whenever the view model raises
 * FeedItemFetched, and that handler is removed again when navigating away. The media element is
 * removed before leaving or refreshing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Ralrazo.Controls;
using Ralrazo.NewCore;
using Ralrazo.Helpers;
using Ralrazo.Utilities;
using Ralrazo.Localization;
using Microsoft.Phone.Controls;

namespace Ralrazo.Views
{
	public partial class PhotoPage : RalrazoPage
	{
		public PhotoPage()
			: base(true)
		{
			InitializeComponent();
		}

		private void TryToAutoplay()
		{
			if (FeedItemPresenterControl.IsVideo)
				FeedItemPresenterControl.HandleAutoPlay();
		}

		protected override void OnPageNavigated(NavigationEventArgs e, object pageParam)
		{
			if (ViewModel != null)
			{
				var photoVM = ViewModel as PhotosViewModel;
				if (photoVM == null)
					return;

				if (photoVM.FeedItem != null)
				{
					photoVM.FeedItem.FirstItem.SetComments();

					// The UI update runs only when a FeedItemPresenter is found in the visual
					// tree.
					var attemptCheckVideo = UiHelper.FindVisualChild<FeedItemPresenter>(this);
					if (attemptCheckVideo != null)
						photoVM.FeedItem.FirstItem.UpdateUi();

					TryToAutoplay();
				}
			}
			else if (pageParam is FeedItem)
			{
				ViewModel = new PhotosViewModel(this, App.ApiModel, pageParam as FeedItem);
				// Autoplay is queued on the dispatcher rather than run straight away.
				Dispatcher.BeginInvoke(TryToAutoplay);
			}
			else
			{
				// Any parameter that is not a FeedItem is taken as a media id, which is null if it
				// is not a string. Refresh fetches the item, and FeedItemFetched then triggers
				// autoplay.
				var mediaId = pageParam as string;
				ViewModel = new PhotosViewModel(this, App.ApiModel, mediaId);
				(ViewModel as PhotosViewModel).Refresh(null);
			}

			(ViewModel as PhotosViewModel).FeedItemFetched += OnFeedItemFetched;
		}

		private void OnFeedItemFetched(object sender, EventArgs e)
		{
			TryToAutoplay();
		}

		protected override void OnNavigatingFrom(NavigatingCancelEventArgs e)
		{
			base.OnNavigatingFrom(e);

			// Required otherwise when leaving a fullscreen the media element will look really odd.
			FeedItemPresenterControl.RemoveMediaElement();
			
			var standard = ViewModel as PhotosViewModel;
			if (standard != null)
				standard.FeedItemFetched -= OnFeedItemFetched;
		}

		protected override void RefreshPage()
		{
			// Required otherwise wehen refreshing the media element will look strange.
			FeedItemPresenterControl.RemoveMediaElement();
			PhotosViewModel viewModel = ViewModel as PhotosViewModel;
			viewModel.Refresh(null);
		}
	}
}
