/*
 * Manages the movie details screen across its lifecycle: it releases view objects when the view is
 * destroyed, refreshes or loads the details on resume, and reacts to sign-in and activity results.
 * OnResume either rebuilds the list from an already initialized view model or shows the loading
 * view and starts loading. When OnActivityResult has set the AutoPlay flag, OnResume restarts
 * movie, trailer or bonus video playback at the stored position. OnFragmentResult resumes a
 * playback or download that was waiting on sign-in, and OnDestroy removes that listener.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Activity.Result;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Lifecycle;
using AndroidX.Navigation;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Videos;

namespace PrileFen.App.Android.Common.Fragments.Details;

public partial class MovieFragment : Fragment, IFragmentResultListener, IActivityResultCallback
{
	public override void OnDestroyView()
	{
		// Unsubscribe first so the downloads collection no longer calls back into this fragment
		// once its views are released.
		downloadsService.Downloads.RangeLoaded -= DownloadsRangeLoaded;

		if (this.serviceUnavailableButton is not null)
		{
			// The handler is detached before disposal, and the field is nulled so a second
			// teardown skips this block.
			this.serviceUnavailableButton.Click -= RefreshClicked;
			this.serviceUnavailableButton.Dispose();
			this.serviceUnavailableButton = null;
		}

		this.serviceUnavailableTextView?.Dispose();
		this.serviceUnavailableTextView = null;

		this.serviceUnavailableLinearLayout?.Dispose();
		this.serviceUnavailableLinearLayout = null;

		if (this.recyclerView is not null)
		{
			if (this.recyclerScrollListener is not null)
			{
				// The scroll listener, layout manager and adapter are all detached before the
				// recycler view itself is disposed, so the recycler view holds no references to
				// objects that have already been disposed.
				this.recyclerView.RemoveOnScrollListener(this.recyclerScrollListener);
				this.recyclerScrollListener.Dispose();
				this.recyclerScrollListener = null;
			}

			this.recyclerView.GetLayoutManager()?.Dispose();
			this.recyclerView.SetLayoutManager(null);
			this.recyclerView.SetAdapter(null);
			this.recyclerView.Dispose();
			this.recyclerView = null;
		}

		// Disposed only after the recycler view has dropped it through SetAdapter(null).
		this.adapter?.Dispose();
		this.adapter = null;

		this.loadingView?.Dispose();
		this.loadingView = null;

		if (this.darkToolbar is not null)
		{
			this.darkToolbar.MenuItemClick -= MenuItemClicked;
			this.darkToolbar.NavigationClick -= CloseClicked;
			this.darkToolbar.Dispose();
			this.darkToolbar = null;
		}

		if (this.toolbar is not null)
		{
			this.toolbar.MenuItemClick -= MenuItemClicked;
			this.toolbar.NavigationClick -= CloseClicked;
			this.toolbar.Dispose();
			this.toolbar = null;
		}

		this.toolbarFrameLayout?.Dispose();
		this.toolbarFrameLayout = null;

		// Fragment-level cleanup runs before the base call, and the navigation service frees its
		// resources only after the base teardown.
		base.OnDestroyView();

		this.navigationService.FreeViewResources();
	}

	public override void OnResume()
	{
		base.OnResume();

		this.navigationService.SetDayNightBar(this);
		Task.Run(async () => await this.vodService.Events.SendActivityAsync());

		// An initialized view model means the details are already loaded, so the list is rebuilt
		// from it instead of being fetched again.
		if (this.viewModel.IsInitialized)
		{
			this.navigationService.FreeAllViewResources();
			LoadItems();
			this.adapter.NotifyChanged(this.items.Count());
			// Refreshed on every resume because downloads may have changed; it is null when no
			// download matches the movie id.
			this.viewModel.Download = this.downloadsService.Downloads.FirstOrDefault(d => d.ContentItemId == this.viewModel.Movie.Id);
			this.serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
			this.loadingView.SetIsLoading(false, false);
			// Runs the scroll handler once without a real scroll, so scroll-dependent state
			// matches the rebuilt list.
			this.recyclerScrollListener.Handler.Invoke();

			if (this.viewModel.AutoPlay)
			{
				// Cleared before starting so a later resume does not replay the same playback.
				this.viewModel.AutoPlay = false;

				if (this.viewModel.HasStartedMoviePlayback)
					Task.Run(async () => await StartMovieAsync(this.viewModel.AutoPlayPlaybackPosition));
				else if (this.viewModel.HasStartedTrailerPlayback)
					Task.Run(async () => await StartTrailerAsync(this.viewModel.AutoPlayPlaybackPosition));
				else if (this.viewModel.StartedBonusVideoPlaybackId is not null)
				{
					// Set before StartBonusVideoAsync runs, because the call itself takes only the
					// position.
					this.startingBonusVideoId = this.viewModel.StartedBonusVideoPlaybackId;
					Task.Run(async () => await StartBonusVideoAsync(this.viewModel.AutoPlayPlaybackPosition));
				}
			}
		}
		else
		{
			// On first load the spinner is shown synchronously, and the details are then fetched
			// off the UI thread.
			this.loadingView.SetIsLoading(true, false);

			Task.Run(async () => await LoadMovieDetailsAsync());
		}
	}

	public override void OnDestroy()
	{
		// Must use the same key that OnFragmentResult checks, the view model's InstanceId plus
		// "-SignedIn".
		Activity.SupportFragmentManager.ClearFragmentResultListener(this.viewModel.InstanceId + "-SignedIn");

		base.OnDestroy();
	}

	public void OnFragmentResult(string requestKey, Bundle bundle)
	{
		if (requestKey == this.viewModel.InstanceId + "-SignedIn")
		{
			// Pops back to the movie screen, which removes the sign-in screens above it; false
			// keeps the movie fragment itself on the stack.
			AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).PopBackStack(Resource.Id.fragment_movie, false);

			if (this.viewModel.IsReauthenticatingForPlayback)
			{
				// Both flags are cleared so only one pending action runs, and playback takes
				// precedence when both are set.
				this.viewModel.IsReauthenticatingForPlayback = false;
				this.viewModel.IsReauthenticatingForDownload = false;
				this.isStartingMovie = true;
				// The range starts and ends at the header's index, so only the header row is
				// refreshed to show the starting state.
				this.adapter.NotifyChanged(this.items.Count(), new App.Common.Services.Range(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
				Task.Run(async () => await StartMovieAsync());
			}
			else if (this.viewModel.IsReauthenticatingForDownload)
			{
				this.viewModel.IsReauthenticatingForPlayback = false;
				this.viewModel.IsReauthenticatingForDownload = false;
				this.isStartingDownload = true;
				this.adapter.NotifyChanged(this.items.Count(), new App.Common.Services.Range(this.items.ToList().IndexOf(Item.Header), this.items.ToList().IndexOf(Item.Header)));
				Task.Run(async () => await StartDownloadAsync());
			}
		}
	}

	public void OnActivityResult(Java.Lang.Object? result)
	{
		// Null or non-Bundle results are ignored.
		if (result is not Bundle data)
			return;

		if (data.GetValue<string>("Event") == "AutoPlay")
		{
			// Only the flag and position are recorded here; OnResume acts on them when the
			// fragment returns.
			this.viewModel.AutoPlay = true;
			this.viewModel.AutoPlayPlaybackPosition = data.GetValue<long>("CurrentPlaybackPosition");
		}
	}
}
