/*
 * Runs the lifecycle of an episode details screen. OnCreateView builds two toolbars, a light one
 * and a dark one, plus a loading view, a service-unavailable panel and a recycler view whose rows
 * come from the items sequence. OnDestroyView unhooks and disposes those views. OnResume either
 * rebuilds the rows from an already initialized view model or shows the loading view and starts
 * loading details. The Show and Update methods refresh the whole list or a single row, and return
 * early unless the fragment is resumed. A sign-in fragment result and an activity result set view
 * model flags that later restart playback, a download or autoplay.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Cast.Framework;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.BonusVideos;
using PrileFen.App.Common.Services.Vod.Videos;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using static PrileFen.App.Android.Common.Services.BundleExtensions;
using static PrileFen.App.Android.Common.Services.Vod.ColorExtensions;
using SupportFragment = AndroidX.Fragment.App.Fragment;
using Range = PrileFen.App.Common.Services.Range;

namespace PrileFen.App.Android.Common.Fragments.Details;

public partial class EpisodeFragment : SupportFragment, IFragmentResultListener, AndroidX.Activity.Result.IActivityResultCallback
{
    public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // LoadItems runs before anything else because the items sequence is counted below, when
        // the adapter and the spacing decoration are built.
        LoadItems();

        var view = inflater.Inflate(Resource.Layout.fragment_episode, container, false);

        toolbarFrameLayout = view.FindViewById<FrameLayout>(Resource.Id.frame_layout_toolbar);

        toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
        // Episode may still be null before details load, so the title can start out null;
        // ShowEpisodeDetails sets it again once the episode is known.
        toolbar.Title = viewModel.Episode?.Season.Series.Title;
        toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
        toolbar.NavigationClick += CloseClicked;
        toolbar.InflateMenu(Resource.Menu.menu_episode);
        toolbar.SetBackgroundColor(Color.Transparent);
        toolbar.MenuItemClick += MenuItemClicked;
        CastButtonFactory.SetUpMediaRouteButton(Context, toolbar.Menu, Resource.Id.item_cast);

        // The dark toolbar gets its own menu and night-colored tints, and the scroll handler
        // chooses between the two toolbars by setting their Alpha.
        darkToolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar_dark);
        darkToolbar.Title = viewModel.Episode?.Season.Series.Title;
        darkToolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
        darkToolbar.NavigationClick += CloseClicked;
        darkToolbar.InflateMenu(Resource.Menu.menu_episode_dark);
        darkToolbar.SetBackgroundColor(Color.Transparent);
        darkToolbar.MenuItemClick += MenuItemClicked;
        CastButtonFactory.SetUpMediaRouteButton(Context, darkToolbar.Menu, Resource.Id.item_cast);
        darkToolbar.SetNavigationIconTint((int)this.GetColor(Resource.Color.text_primary_night));
        // The share title and icon tint are set only on the dark toolbar's menu.
        darkToolbar.Menu.FindItem(Resource.Id.item_share)!.SetTitle(localizationService.Get("Views:Main:ShareButton"));
        MenuItemCompat.SetIconTintList(darkToolbar.Menu.FindItem(Resource.Id.item_share)!, global::Android.Content.Res.ColorStateList.ValueOf(this.GetColor(Resource.Color.text_primary_night)));

        loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
        loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

        serviceUnavailableLinearLayout = view.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable);
        // Hidden here; only ShowServiceUnavailable makes it visible.
        serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

        serviceUnavailableTextView = view.FindViewById<TextView>(Resource.Id.text_view_service_unavailable);
        serviceUnavailableTextView.Text = localizationService.Get("Views:Main:ServiceUnavailable:Title");

        serviceUnavailableButton = view.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable);
        serviceUnavailableButton.Text = localizationService.Get("Views:Main:ServiceUnavailable:Button");
        serviceUnavailableButton.Click += RefreshClicked;

        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
        recyclerView.HasFixedSize = true;
        // Fades the toolbar area in over the first 60 dp of scroll. At a density of 2,
        // maxScrollOffset is 120 px. An offset of 30 gives progress 0.25, alpha (int)63.75 = 63
        // and elevation DpToPx(1), and the dark toolbar stays visible. An offset of 90 gives
        // progress 0.75, and the light toolbar is shown instead.
        recyclerScrollListener = new RecyclerScrollListener(() =>
            {
                var primaryTextColor = this.GetColor(Resource.Color.text_primary);
                var backgroundColor = this.GetColor(Resource.Color.background);

                if (viewModel.IsInitialized)
                {
                    var scrollOffset = recyclerView.ComputeVerticalScrollOffset();
                    var maxScrollOffset = Resources.DisplayMetrics.DpToPx(60);
                    // An offset at or past the maximum, or a view model that is not initialized,
                    // skips the fade and falls through to the fully opaque state below.
                    if (scrollOffset < maxScrollOffset)
                    {
                        var progress = (double)scrollOffset / maxScrollOffset;

                        toolbarFrameLayout.SetBackgroundColor(Color.Argb((int)(progress * 255), backgroundColor.R, backgroundColor.G, backgroundColor.B));
                        toolbarFrameLayout.Elevation = (int)Resources.DisplayMetrics.DpToPx(progress * 4);
                        toolbar.SetTitleTextColor((int)Color.Argb((int)(progress * 255), primaryTextColor.R, primaryTextColor.G, primaryTextColor.B));
                        darkToolbar.SetTitleTextColor((int)Color.Argb((int)(progress * 255), primaryTextColor.R, primaryTextColor.G, primaryTextColor.B));

                        if (progress > 0.5)
                        {
                            toolbar.Alpha = 1.0f;
                            darkToolbar.Alpha = 0.0f;
                        }
                        else
                        {
                            toolbar.Alpha = 0.0f;
                            darkToolbar.Alpha = 1.0f;
                        }

                        // Returning here keeps the opaque defaults below from overwriting the
                        // partial fade.
                        return;
                    }
                }

                // This is the fully opaque state: solid background, 4 dp elevation and only the
                // light toolbar visible.
                toolbar.SetTitleTextColor((int)primaryTextColor);
                toolbar.Alpha = 1.0f;
                darkToolbar.Alpha = 0.0f;
                toolbarFrameLayout.SetBackgroundColor(backgroundColor);
                toolbarFrameLayout.Elevation = (int)Resources.DisplayMetrics.DpToPx(4);
            });
        recyclerView.AddOnScrollListener(recyclerScrollListener);
        // The prefetch handler and the scroll-state handler forward to this fragment's
        // PrefetchContentItems and ExecuteLoadingActions.
        var recyclerLayoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Vertical)
        {
            ItemPrefetchEnabled = true,
            PrefetchPageFactor = 1,
            PrefetchHandler = positions => { PrefetchContentItems(positions); },
            ScrollStateHandler = () => { ExecuteLoadingActions(); }
        };
        recyclerView.SetLayoutManager(recyclerLayoutManager);
        // The adapter is sized by the current row count. Its four providers hand view type,
        // creation, binding and unbinding to the fragment's content-item methods.
        adapter = new RecyclerViewAdapter(items.Count())
        {
            ViewResourceProvider = position => GetContentItemViewResource(position),
            InitializationProvider = (viewHolder, viewResource) => InitializeContentItem(viewHolder, viewResource),
            BindingProvider = (viewHolder, position) => BindContentItem(viewHolder, position),
            UnbindingProvider = viewHolder => UnbindContentItem(viewHolder)
        };
        recyclerView.SetAdapter(adapter);
        // Any decoration already at index 0 is removed before the spacing decoration is added.
        if (recyclerView.ItemDecorationCount > 0)
            recyclerView.RemoveItemDecorationAt(0);
        recyclerView.AddItemDecoration(new SpaceItemDecoration
        {
            VerticalSpaceProvider = position => position != items.Count() - 1 ? verticalRowPadding : 0
        });
        // A null item animator turns off RecyclerView change animations, so NotifyChanged
        // refreshes show no animation.
        recyclerView.SetItemAnimator(null);

        // Calling the handler directly sets the toolbar state for the starting offset before any
        // scroll happens.
        recyclerScrollListener.Handler();
        if (viewModel.IsInitialized)
            serviceUnavailableButton.SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());

        // This subscription is removed again at the top of OnDestroyView.
        downloadsService.Downloads.RangeLoaded += DownloadsRangeLoaded;

        return view;
    }

    public override void OnDestroyView()
    {
        // Each teardown step checks for null, so fields that are already cleared are skipped.
        // Event handlers are removed before their view is disposed.
        downloadsService.Downloads.RangeLoaded -= DownloadsRangeLoaded;

        if (serviceUnavailableButton != null)
        {
            serviceUnavailableButton.Click -= RefreshClicked;
            serviceUnavailableButton.Dispose();
            serviceUnavailableButton = null;
        }

        if (serviceUnavailableTextView != null)
        {
            serviceUnavailableTextView.Dispose();
            serviceUnavailableTextView = null;
        }

        if (serviceUnavailableLinearLayout != null)
        {
            serviceUnavailableLinearLayout.Dispose();
            serviceUnavailableLinearLayout = null;
        }

        if (recyclerView != null)
        {
            // The listener is removed from the recycler view before it is disposed and cleared.
            if (recyclerScrollListener != null)
            {
                recyclerView.RemoveOnScrollListener(recyclerScrollListener);
                recyclerScrollListener.Dispose();
                recyclerScrollListener = null;
            }

            // The layout manager and adapter are detached from the recycler view before it is
            // disposed. The adapter object itself is disposed afterwards.
            recyclerView.GetLayoutManager()?.Dispose();
            recyclerView.SetLayoutManager(null);

            recyclerView.SetAdapter(null);
            recyclerView.Dispose();
            recyclerView = null;
        }

        if (adapter != null)
        {
            adapter.Dispose();
            adapter = null;
        }

        if (loadingView != null)
        {
            loadingView.Dispose();
            loadingView = null;
        }

        if (darkToolbar != null)
        {
            darkToolbar.MenuItemClick -= MenuItemClicked;
            darkToolbar.NavigationClick -= CloseClicked;
            darkToolbar.Dispose();
            darkToolbar = null;
        }

        if (toolbar != null)
        {
            toolbar.MenuItemClick -= MenuItemClicked;
            toolbar.NavigationClick -= CloseClicked;
            toolbar.Dispose();
            toolbar = null;
        }

        if (toolbarFrameLayout != null)
        {
            toolbarFrameLayout.Dispose();
            toolbarFrameLayout = null;
        }

        // The base call comes after all view fields are released, and the navigation service frees
        // its view resources last.
        base.OnDestroyView();

        navigationService.FreeViewResources();
    }

	public override void OnResume()
	{
		base.OnResume();

		// Only removes the HasStartedCredits handler; OnDestroy removes it again.
		videoPlaybackService.HasStartedCredits -= HasStartedCredits;

		navigationService.SetDayNightBar(this);

		// Sends the activity event in the background without awaiting it.
		Task.Run(async () => await vodService.Events.SendActivityAsync());

		// An initialized view model is reused. Rows are rebuilt from the data already loaded
		// instead of loading the details again.
		if (viewModel.IsInitialized)
		{
			navigationService.FreeAllViewResources();

			LoadItems();
			adapter.NotifyChanged(items.Count());
			// The download is looked up again by episode id and is null when no download matches.
			viewModel.Download = downloadsService.Downloads.FirstOrDefault(d => d.ContentItemId == viewModel.Episode.Id);

			serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

			loadingView.SetIsLoading(false, false);
			recyclerScrollListener.Handler();

			// Seasons and episodes are loaded only while they are still null.
			if (viewModel.Seasons == null)
				Task.Run(async () => await LoadSeasonsAsync());

			if (viewModel.EpisodesOfSelectedSeason == null)
				Task.Run(async () => await LoadEpisodesOfSelectedSeasonAsync());

			// AutoPlay is set by OnActivityResult and cleared before use, so it fires once.
			// Episode playback is checked before the trailer, and the trailer before a bonus
			// video. For a bonus video, First needs an entry with that id in the selected season.
			if (viewModel.AutoPlay)
			{
				viewModel.AutoPlay = false;

				if (viewModel.HasStartedEpisodePlayback)
					Task.Run(async () => await StartEpisodeAsync(viewModel.AutoPlayPlaybackPosition));
				else if (viewModel.HasStartedTrailerPlayback)
					Task.Run(async () => await StartTrailerAsync(viewModel.AutoPlayPlaybackPosition));
				else if (viewModel.StartedBonusVideoPlaybackId != null)
				{
					startingBonusVideoId = viewModel.StartedBonusVideoPlaybackId;
					Task.Run(async () => await StartBonusVideoAsync(viewModel.SelectedSeason.BonusVideos.First(b => b.Id == startingBonusVideoId), viewModel.AutoPlayPlaybackPosition));
				}
			}
		}
		else
		{
			// Without loaded details, the loading view is shown while LoadEpisodeDetailsAsync runs
			// in the background.
			loadingView.SetIsLoading(true, false);
			Task.Run(async () => await LoadEpisodeDetailsAsync());
		}
	}
	
	public override void OnDestroy()
    {
        videoPlaybackService.HasStartedCredits -= HasStartedCredits;

        // The key is InstanceId plus "-SignedIn", the same key OnFragmentResult matches.
        Activity!.SupportFragmentManager.ClearFragmentResultListener(viewModel.InstanceId + "-SignedIn");

        base.OnDestroy();
    }
	
	public void OnFragmentResult(string requestKey, Bundle bundle)
	{
		// Only the sign-in result for this instance is handled. It pops the back stack back to
		// this episode screen, keeping the screen itself, and then continues whichever action
		// asked for reauthentication.
		if (requestKey == viewModel.InstanceId + "-SignedIn")
		{
			AndroidX.Navigation.Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.PopBackStack(Resource.Id.fragment_episode, false);

			if (viewModel.IsReauthenticatingForPlayback)
			{
				// Both reauthentication flags are cleared, so a later sign-in result starts
				// nothing.
				viewModel.IsReauthenticatingForPlayback = false;
				viewModel.IsReauthenticatingForDownload = false;

				isStartingEpisode = true;
				// The Range of (index, index) refreshes only the header row, so it can show the
				// starting state before StartEpisodeAsync runs.
				adapter.NotifyChanged(items.Count(), new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

				Task.Run(async () => await StartEpisodeAsync());
			}
			else if (viewModel.IsReauthenticatingForDownload)
			{
				viewModel.IsReauthenticatingForPlayback = false;
				viewModel.IsReauthenticatingForDownload = false;

				isStartingDownload = true;
				adapter.NotifyChanged(items.Count(), new Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

				Task.Run(async () => await StartDownloadAsync());
			}
		}
	}

	public void OnActivityResult(Java.Lang.Object result)
	{
		// Results that are not a Bundle are ignored.
		if (result is not Bundle bundle)
			return;

		// An "AutoPlay" event stores the returned playback position. The next OnResume or
		// ShowEpisodeDetails then restarts that playback.
		if (bundle.GetValue<string>("Event") == "AutoPlay")
		{
			viewModel.AutoPlay = true;
			viewModel.AutoPlayPlaybackPosition = bundle.GetValue<long>("CurrentPlaybackPosition");
		}
	}

    private void ShowEpisodeDetails()
    {
        // If the fragment is not resumed the update is dropped; OnResume rebuilds the rows from
        // the view model later.
        if (!IsResumed) return;

        LoadItems();

		// Episode and Tenant are expected to be set once details have loaded.
		toolbar.Title = viewModel.Episode.Season.Series.Title;
		darkToolbar.Title = viewModel.Episode.Season.Series.Title;
		serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

		adapter.NotifyChanged(items.Count());

        serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

        // This call passes true as the second argument, while OnResume passes false.
        loadingView.SetIsLoading(false, true);
        recyclerScrollListener.Handler();

		// Unlike OnResume, both loads start here whether or not their data is already set.
		Task.Run(async () => await LoadSeasonsAsync());
		Task.Run(async () => await LoadEpisodesOfSelectedSeasonAsync());

		if (viewModel.AutoPlay)
		{
			viewModel.AutoPlay = false;

			if (viewModel.HasStartedEpisodePlayback)
				Task.Run(async () => await StartEpisodeAsync(viewModel.AutoPlayPlaybackPosition));
			else if (viewModel.HasStartedTrailerPlayback)
				Task.Run(async () => await StartTrailerAsync(viewModel.AutoPlayPlaybackPosition));
			else if (viewModel.StartedBonusVideoPlaybackId != null)
			{
				startingBonusVideoId = viewModel.StartedBonusVideoPlaybackId;
				Task.Run(async () => await StartBonusVideoAsync(viewModel.SelectedSeason.BonusVideos.First(b => b.Id == startingBonusVideoId), viewModel.AutoPlayPlaybackPosition));
			}
		}

		// Each start flag is cleared before StartEpisode is called, so the request runs once.
		if (viewModel.AutoPlayFromStart)
		{
			viewModel.AutoPlayFromStart = false;
			StartEpisode(false);
		}

		if (viewModel.AutoPlayFromLastPosition)
		{
			viewModel.AutoPlayFromLastPosition = false;
			StartEpisode(true);
		}
	}

    private void ShowServiceUnavailable()
    {
        if (!IsResumed) return;

        if (viewModel.Tenant != null)
            serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

        // A count of 0 empties the list, leaving only the service-unavailable panel showing.
        adapter.NotifyChanged(0);

        serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;
        loadingView.SetIsLoading(false, true);
    }

	/// <summary>
	/// Runs the same load as the first OnResume.
	/// </summary>
	private async Task ReloadEpisodeDetailsAsync()
	{
		await LoadEpisodeDetailsAsync();
	}
	
	private void UpdateEpisodesRow()
    {
        if (!IsResumed) return;

        // Refreshes only the row at the Episodes position in items.
        var index = items.ToList().IndexOf(Item.Episodes);
        adapter.NotifyChanged(items.Count(), new Range(index, index));
    }

    private void ShowEpisodesOfSelectedSeason()
    {
        if (!IsResumed) return;

        // The outer rows are rebuilt first, so the index lookups below use the new row order.
        LoadItems();
        adapter.NotifyChanged(items.Count());

        var index = items.ToList().IndexOf(Item.Episodes);
		// Inner adapters are stored by outer row index. A row with no inner adapter stored is
		// skipped.
		if (innerAdapters.ContainsKey(index))
			innerAdapters[index].NotifyChanged(viewModel.EpisodesOfSelectedSeason.Count());

		index = items.ToList().IndexOf(Item.BonusVideos);
		if (innerAdapters.ContainsKey(index))
			innerAdapters[index].NotifyChanged(viewModel.SelectedSeason.BonusVideos.Count() + ((bool)viewModel.SelectedSeason.HasTrailer! && (bool)viewModel.SelectedSeason.IsTrailerActive! ? 1 : 0));
	}

	private void UpdateHeaderRow()
    {
        if (!IsResumed) return;

        // Refreshes only the header row.
        var index = items.ToList().IndexOf(Item.Header);
        adapter.NotifyChanged(items.Count(), new Range(index, index));
    }

	private void ShowPinInvalid()
	{
		if (!IsResumed) return;

		// The header is refreshed before the dialog opens. The OK button only closes the dialog.
		var index = items.ToList().IndexOf(Item.Header);
		adapter.NotifyChanged(items.Count(), new Range(index, index));

		// The button color is applied after Show, because the positive button is read from the
		// shown dialog.
		new MaterialAlertDialogBuilder(Activity!).SetTitle(localizationService.Get("Views:Dialog:PinInvalid:Title")).SetMessage(localizationService.Get("Views:Dialog:PinInvalid:Message")).SetPositiveButton(localizationService.Get("Views:Dialog:PinInvalid:OkButton"), (s, e) => { }).Show().GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
	}

	private void ShowReauthenticationForDownload()
    {
        if (!IsResumed) return;

        // The header is refreshed before the reauthentication prompt opens.
        var index = items.ToList().IndexOf(Item.Header);
        adapter.NotifyChanged(items.Count(), new Range(index, index));

        new MaterialAlertDialogBuilder(Activity!).SetTitle(localizationService.Get("Views:Reauthenticate:Title")).SetMessage(localizationService.Get("Views:Reauthenticate:ShortContent")).SetPositiveButton(localizationService.Get("Views:Reauthenticate:OkButton"), (s, e) =>
        {
	        // The flag is set before navigating. OnFragmentResult checks it after sign-in to start
	        // the download.
	        viewModel.IsReauthenticatingForDownload = true;

	        var arguments = new Bundle();
	        // ListenerInstanceId passes this view model's InstanceId to the reauthentication
	        // screen.
	        arguments.SetValue("ListenerInstanceId", viewModel.InstanceId);

	        AndroidX.Navigation.Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root)!.TryNavigate(Resource.Id.action_episode_to_reauthenticate_root, arguments);
        }).Show().GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
    }

    private void RefreshHeaderRow()
    {
        if (!IsResumed) return;

        // Makes the same single-row header refresh as UpdateHeaderRow.
        var index = items.ToList().IndexOf(Item.Header);
        adapter.NotifyChanged(items.Count(), new Range(index, index));
    }
}
