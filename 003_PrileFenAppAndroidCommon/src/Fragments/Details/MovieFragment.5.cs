using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Gms.Cast.Framework;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.View;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Downloads;
using PrileFen.App.Android.Common.Services.Downloads.Offline;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Playback;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Playback;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Playlists;
using PrileFen.App.Common.Services.Vod.Videos;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    public partial class MovieFragment : Fragment, IFragmentResultListener
    {
        /// <summary>
        /// Suggestion pages arrive off the UI thread. The update is posted to the view and dropped
        /// if the fragment is not resumed.
        /// </summary>
        private void SuggestionsRangeLoaded(object sender, PrileFen.App.Common.Services.Range e)
        {
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                // Inner adapters are keyed by outer row position. If the suggestions row is
                // absent, IndexOf returns -1 and no adapter is notified.
                var position = items.ToList().IndexOf(Item.Suggestions);
                if (innerAdapters.ContainsKey(position))
                {
                    innerAdapters[position].NotifyChanged(viewModel.Movie.Suggestions.Count, e);
                }
            });
        }

        /// <summary>
        /// This handler ignores updates until the view model is initialized, because the lookup
        /// needs Movie.Id.
        /// </summary>
        private void DownloadsRangeLoaded(object sender, PrileFen.App.Common.Services.Range range)
        {
            if (!viewModel.IsInitialized)
            {
                return;
            }

            // Take the download for this movie by content id, or null if there is none.
            viewModel.Download = downloadsService.Downloads.FirstOrDefault(d => d.ContentItemId == viewModel.Movie.Id);

            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                if (items.Count() > 0)
                {
                    // Only the header row is refreshed; the range starts and ends at its index.
                    adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));
                }
            });
        }

        private void InitializeParticipant(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_monogram);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_subtitle).Visibility = ViewStates.Visible;
        }

        private void BindParticipant(RecyclerViewHolder viewHolder, int position)
        {
            // The position indexes directly into Participants, so the inner adapter's count must
            // match that collection.
            var participant = viewModel.Movie.Participants.ElementAt(position);

            var width = GetAvatarItemWidth();
            var height = GetAvatarItemHeight();
            // Each avatar cell gets an explicit fixed width and height.
            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

            var titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
            var subtitleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_subtitle);

            viewHolder.GetView<TextView>(Resource.Id.text_view_monogram).Text = participant.Person.Monogram;
            titleTextView.Text = participant.Person.Name;

            // A non-blank description wins; otherwise a localized role is derived from kind and
            // gender.
            if (!string.IsNullOrWhiteSpace(participant.Description))
            {
                subtitleTextView.Text = participant.Description;
            }
            else
            {
                subtitleTextView.Text = localizationService.GetParticipantKind(participant.Kind, participant.Person.Gender);
            }
        }

        private void ParticipantClicked(RecyclerViewHolder viewHolder)
        {
            // BindingAdapterPosition is relative to this inner adapter, matching the Participants
            // index.
            var position = viewHolder.BindingAdapterPosition;

            var participant = viewModel.Movie.Participants.ElementAt(position);

            Bundle bundle = navigationService.GetBundle(participant.Person);

            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_person, bundle);
        }

        private void InitializeFurtherLink(RecyclerViewHolder viewHolder)
        {
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
        }

        private void BindFurtherLink(RecyclerViewHolder viewHolder, int position)
        {
            var link = viewModel.Movie.FurtherLinks.ElementAt(position);

            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = link.Title;
        }

        private void FurtherLinkClicked(RecyclerViewHolder viewHolder)
        {
            var position = viewHolder.BindingAdapterPosition;

            var link = viewModel.Movie.FurtherLinks.ElementAt(position);

            // URL targets open in a Custom Tab tinted with the tenant colour. Every other target
            // uses in-app navigation.
            var urlTarget = link.Target as UrlTarget;
            if (urlTarget != null)
            {
                var customTabsParams = new AndroidX.Browser.CustomTabs.CustomTabColorSchemeParams.Builder()
                    .SetToolbarColor(viewModel.Tenant.HighlightColor.ToColor())
                    .Build();

                var customTabsIntent = new AndroidX.Browser.CustomTabs.CustomTabsIntent.Builder()
                    .SetDefaultColorSchemeParams(customTabsParams)
                    .Build();

                customTabsIntent.LaunchUrl(Activity, global::Android.Net.Uri.Parse(urlTarget.Url));

                return;
            }

            Bundle bundle = navigationService.GetBundle(link.Target, null);

            Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(link.Target), bundle);
        }

        private void RefreshClicked(object sender, EventArgs e)
        {
            loadingView.SetIsLoading(true);

            Task.Run(async () =>
            {
                await LoadMovieDetailsAsync();
            });
        }

        /// <summary>
        /// When not initialized, the list stays empty so the adapter shows no rows.
        /// </summary>
        private void LoadItems()
        {
            var items = new List<Item>();

            if (!viewModel.IsInitialized)
            {
                this.items = items;

                return;
            }

            // Row order is fixed: header, optional awards, bonus videos, suggestions and cast,
            // then footer. Header and footer always appear once initialized.
            items.Add(Item.Header);

            if (viewModel.Movie.Awards.Any())
            {
                items.Add(Item.Awards);
            }

            // The bonus row also appears with only an active trailer. HasTrailer and
            // IsTrailerActive must be non-null here, since .Value throws on null.
            if (viewModel.Movie.BonusVideos.Any() || (viewModel.Movie.HasTrailer.Value && viewModel.Movie.IsTrailerActive.Value))
            {
                items.Add(Item.BonusVideos);
            }

            if (viewModel.Tenant.Features.Contains(Feature.Suggestions))
            {
                items.Add(Item.Suggestions);
            }

            if (viewModel.Movie.Participants.Any())
            {
                items.Add(Item.Participants);
            }

            items.Add(Item.Footer);

            this.items = items;
        }

        private async Task LoadMovieDetailsAsync()
        {
            try
            {
                // The 100 ms delay sets a minimum load time. The movie task's exception still
                // propagates to the catch.
                await Task.WhenAll(viewModel.InitializeMovieAsync(), Task.Delay(100));
            }
            catch (Exception exception)
            {
                // The failure is only recorded here; the UI step below reads ErrorMessage to pick
                // the error layout.
                viewModel.ErrorMessage = exception.Message;
            }

            Activity.RunOnUiThread(() =>
            {
                // Skip UI work if the fragment is no longer resumed when loading finishes.
                if (!IsResumed)
                {
                    return;
                }

                // Rebuild the rows from the freshly loaded movie before choosing a layout.
                LoadItems();

                if (!string.IsNullOrWhiteSpace(viewModel.ErrorMessage))
                {
                    toolbarFrameLayout.Visibility = ViewStates.Gone;
                    toolbar.Title = null;
                    darkToolbar.Title = null;

                    serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;

                    loadingView.SetIsLoading(false);
                }
                else
                {
                    if (viewModel.Movie?.Title != null)
                    {
                        toolbarFrameLayout.Visibility = ViewStates.Visible;
                    }

                    serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

                    // A new adapter is created because the row count may have changed after
                    // loading.
                    adapter = new RecyclerViewAdapter(items.Count())
                    {
                        ViewResourceProvider = (position) =>
                        {
                            return GetContentItemViewResource(position);
                        },
                        InitializationProvider = (viewHolder, viewResource) =>
                        {
                            InitializeContentItem(viewHolder, viewResource);
                        },
                        BindingProvider = (viewHolder, position) =>
                        {
                            BindContentItem(viewHolder, position);
                        },
                        UnbindingProvider = (viewHolder) =>
                        {
                            UnbindContentItem(viewHolder);
                        },
                    };

                    recyclerView.SetAdapter(adapter);

                    // Recompute the toolbar fade for the new content.
                    recyclerScrollListener.Handler();

                    loadingView.SetIsLoading(false);
                }
            });
        }

        private async Task ToggleWatchlistAsync()
        {
            try
            {
                if (viewModel.IsInWatchlist)
                {
                    await vodService.RemoveContentItemFromWatchlistAsync(viewModel.Movie);
                }
                else
                {
                    await vodService.AddContentItemToWatchlistAsync(viewModel.Movie);
                }

                // Flip the flag only after the service call succeeded. On failure it keeps its
                // previous value.
                viewModel.IsInWatchlist = !viewModel.IsInWatchlist;
            }
            catch (Exception exception) when (exception.Message == "Stream closed")
            {
                return;
            }
            catch (Exception exception)
            {
                // Any other failure is shown through the service-unavailable layout below.
                viewModel.ErrorMessage = exception.Message;
            }

            Activity.RunOnUiThread(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(viewModel.ErrorMessage))
                {
                    toolbarFrameLayout.Visibility = ViewStates.Gone;

                    serviceUnavailableLinearLayout.Visibility = ViewStates.Visible;

                    loadingView.SetIsLoading(false);
                }
                else
                {
                    loadingView.SetIsLoading(false);

                    adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));
                }
            });
        }

        private void StartMovie(bool? fromLastPosition)
        {
            // This flag blocks a second start while one is in progress. It is set just before
            // playback starts and cleared when StartMovieAsync succeeds or fails. A cancelled or
            // rejected PIN leaves it unset.
            if (isStartingMovie)
            {
                return;
            }

            // IsActive must be non-null; an inactive film never starts.
            if (!viewModel.Movie.IsActive.Value)
            {
                return;
            }

            // Clear any earlier PIN so a value from a previous start is never reused. It is set
            // again only after the server accepts the new one.
            viewModel.Pin = null;

            if (viewModel.Movie.IsPinRequired.Value)
            {
                TextInputEditText textInputEditText = null;

                var dialog = new MaterialAlertDialogBuilder(Activity)
                    .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                    .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Message"))
                    .SetView(Resource.Layout.view_pin)
                    .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (sender, e) =>
                    {
                        // textInputEditText is assigned after Show() below. This callback only
                        // runs on a button press, by which point it is set.
                        var pin = ((TextView)textInputEditText).Text;

                        Task.Run(async () =>
                        {
                            // The result has three states. True plays the film, false shows the
                            // invalid-PIN dialog, and null (the check threw) shows the
                            // connection-error dialog.
                            bool? isPinValidated = null;

                            try
                            {
                                isPinValidated = await vodService.IsPinValidAsync(viewModel.Movie, pin);
                            }
                            catch { }

                            Activity.RunOnUiThread(() =>
                            {
                                if (isPinValidated == true)
                                {
                                    viewModel.Pin = pin;

                                    // Set the guard and refresh the header before playback starts,
                                    // so a second tap is ignored.
                                    isStartingMovie = true;

                                    adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

                                    Task.Run(async () =>
                                    {
                                        // The three branches pick where the film resumes. The
                                        // first uses the position of the session already playing,
                                        // but only when the same film is loaded, its saved
                                        // position still matches the loaded item, and the live
                                        // position lies strictly between 2000 ms and 4000 ms
                                        // before the end. For a 90-minute film (5,400,000 ms) that
                                        // window is 2,001 to 5,395,999 ms.
                                        if (viewModel.Movie.Id == viewModel.CurrentItem?.ContentItem?.Id &&
                                            viewModel.Movie.PlaybackPosition == viewModel.CurrentItem?.ContentItem?.PlaybackPosition &&
                                            (long?)viewModel.PlaybackPosition.TotalMilliseconds > 2000
                                            && (long?)viewModel.PlaybackPosition.TotalMilliseconds < (long?)viewModel.CurrentVideo.Duration.TotalMilliseconds - 4000)
                                        {
                                            await StartMovieAsync(initialPlaybackPosition: (long?)viewModel.PlaybackPosition.TotalMilliseconds, fromLastPosition);
                                        }
                                        else if (((long?)viewModel.Movie.PlaybackPosition > 2000
                                            && (long?)viewModel.Movie.PlaybackPosition < (long?)viewModel.CurrentVideo.Duration.TotalMilliseconds - 4000)
                                            && ((long?)viewModel.PlaybackPosition.TotalMilliseconds <= 2000
                                            || (long?)viewModel.PlaybackPosition.TotalMilliseconds >= (long?)viewModel.CurrentVideo.Duration.TotalMilliseconds - 4000))
                                        {
                                            await StartMovieAsync(initialPlaybackPosition: (long?)viewModel.Movie.PlaybackPosition, fromLastPosition);
                                        }
                                        else
                                        {
                                            // When neither position lies inside the window, no
                                            // initial position is passed, so playback starts from
                                            // the service's default.
                                            await StartMovieAsync(fromLastPosition: fromLastPosition);
                                        }
                                    });
                                }
                                else if (isPinValidated == false)
                                {
                                    var invalidDialog = new MaterialAlertDialogBuilder(Activity)
                                        .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                                        .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Error:Invalid"))
                                        .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (sender, e) => { })
                                        .Show();

                                    invalidDialog.GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                                }
                                else
                                {
                                    var connectionDialog = new MaterialAlertDialogBuilder(Activity)
                                        .SetTitle(localizationService.Get("Views:Dialog:PinRequired:Title"))
                                        .SetMessage(localizationService.Get("Views:Dialog:PinRequired:Error:Connection"))
                                        .SetPositiveButton(localizationService.Get("Views:Dialog:PinRequired:OkButton"), (sender, e) => { })
                                        .Show();

                                    connectionDialog.GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                                }
                            });
                        });
                    })
                    .SetNegativeButton(localizationService.Get("Views:Dialog:PinRequired:CancelButton"), (sender, e) => { })
                    .Show();

                dialog.GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                dialog.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_pin).Hint = localizationService.Get("Views:Dialog:PinRequired:Placeholder");
                textInputEditText = dialog.FindViewById<TextInputEditText>(Resource.Id.text_input_edit_text_pin);

                // OK is enabled only while the PIN field holds non-blank text.
                textInputEditText.TextChanged += (sender, e) =>
                {
                    dialog.GetButton((int)DialogButtonType.Positive).Enabled = !string.IsNullOrWhiteSpace(((TextView)textInputEditText).Text);
                };
            }
            else
            {
                // Set the guard, then refresh the header row so it reflects the starting state.
                isStartingMovie = true;

                adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));

                Task.Run(async () =>
                {
                    // The same resume rules apply as in the PIN path: live position first, then
                    // saved position, then the default. The 2000 ms lower and 4000 ms upper
                    // margins must stay equal in both paths.
                    if (viewModel.Movie.Id == viewModel.CurrentItem?.ContentItem?.Id &&
                        viewModel.Movie.PlaybackPosition == viewModel.CurrentItem?.ContentItem?.PlaybackPosition &&
                        (long?)viewModel.PlaybackPosition.TotalMilliseconds > 2000
                        && (long?)viewModel.PlaybackPosition.TotalMilliseconds < (long?)viewModel.CurrentVideo.Duration.TotalMilliseconds - 4000)
                    {
                        await StartMovieAsync(initialPlaybackPosition: (long?)viewModel.PlaybackPosition.TotalMilliseconds, fromLastPosition);
                    }
                    else if (((long?)viewModel.Movie.PlaybackPosition > 2000
                        && (long?)viewModel.Movie.PlaybackPosition < (long?)viewModel.CurrentVideo.Duration.TotalMilliseconds - 4000)
                        && ((long?)viewModel.PlaybackPosition.TotalMilliseconds <= 2000
                        || (long?)viewModel.PlaybackPosition.TotalMilliseconds >= (long?)viewModel.CurrentVideo.Duration.TotalMilliseconds - 4000))
                    {
                        await StartMovieAsync(initialPlaybackPosition: (long?)viewModel.Movie.PlaybackPosition, fromLastPosition);
                    }
                    else
                    {
                        await StartMovieAsync(fromLastPosition: fromLastPosition);
                    }
                });
            }
        }

        private async Task StartMovieAsync(long? initialPlaybackPosition = null, bool? fromLastPosition = null)
        {
            try
            {
                bool? loadMovieByPlaylist = null;
                List<PlaylistItem> playlistItems = null;
                List<int> shuffledIndices = null;
                if (viewModel.Movie is PlaylistItem playlistItem)
                {
                    loadMovieByPlaylist = true;
                    playlistItems = await vodService.GetPlaylistItemsAsync(playlistItem.Playlist);
                    // There is one shuffled index per playlist item, and every queue loop below
                    // reads its slots through this list.
                    shuffledIndices = Extensions.GenerateShuffledIndices(playlistItems.Count);
                }

                await Task.WhenAll(videoPlaybackService.StartMovieAsync(viewModel.Movie, viewModel.CurrentItem, loadingActions: (castPlayback) =>
                {
                    // The loading step only touches the queues while the trailer is playing. The
                    // cast branch pauses it and builds the cast queue; the local branch pauses it
                    // and may rebuild the local queue.
                    if (castPlayback && viewModel.Trailer?.IsPlaying == true)
                    {
                        viewModel.Trailer.Player.Pause();

                        if (viewModel.Movie is PlaylistItem playlistItem)
                        {
                            if (loadMovieByPlaylist == true)
                            {
                                if (viewModel.Movie.HasTrailer == true)
                                {
                                    // When a trailer exists, this empty-URL, zero-length entry
                                    // takes slot 0 of the cast queue. The film then sits at index
                                    // 1, which the SetStartIndex(1) calls below rely on.
                                    var trailerAdBreakClipInfo = new global::Android.Gms.Cast.MediaInfo.Builder("")
                                        .SetStreamDuration(0)
                                        .Build();

                                    viewModel.CastPlayback.PlaylistManager.AddItem(trailerAdBreakClipInfo);
                                }

                                var movieMediaInfo = new global::Android.Gms.Cast.MediaInfo.Builder(playlistItem.ContentUrl[viewModel.SelectedQuality])
                                    .SetContentUrl(playlistItem.ContentUrl[viewModel.SelectedQuality])
                                    .SetStreamDuration((long)playlistItem.Duration.TotalMilliseconds)
                                    .Build();

                                viewModel.CastPlayback.PlaylistManager.AddItem(movieMediaInfo);

                                var subtitles = viewModel.Movie.Subtitles.Where(s => s.IsActive == true).ToList();
                                for (var i = 0; i < subtitles.Count; i++)
                                {
                                    var subtitle = subtitles[i];

                                    // Cast track IDs start at 1, so the first active subtitle gets
                                    // ID 1, the second ID 2, and so on.
                                    var subtitleMediaTrack = new global::Android.Gms.Cast.MediaTrack.Builder(i + 1, global::Android.Gms.Cast.MediaTrack.TypeText)
                                        .SetContentId(subtitle.Url)
                                        .SetSubtype(global::Android.Gms.Cast.MediaTrack.SubtypeSubtitles)
                                        .SetName(subtitle.Title)
                                        .SetLanguage(subtitle.Culture ?? subtitle.Kind)
                                        .SetContentUri(global::Android.Net.Uri.Parse(subtitle.Url))
                                        .Build();

                                    movieMediaInfo.MediaTracks.Add(subtitleMediaTrack);
                                }

                                // The loop starts at 1, so the first shuffled slot is never queued
                                // here. The film itself was added explicitly above.
                                for (var i = 1; i < playlistItems.Count; i++)
                                {
                                    var itemIndex = shuffledIndices[i];

                                    var nextPlaylistItem = playlistItems[itemIndex];

                                    var nextMediaInfo = new global::Android.Gms.Cast.MediaInfo.Builder(nextPlaylistItem.ContentUrl[viewModel.SelectedQuality])
                                        .SetContentUrl(nextPlaylistItem.ContentUrl[viewModel.SelectedQuality])
                                        .SetStreamDuration((long)nextPlaylistItem.Duration.TotalMilliseconds)
                                        .Build();

                                    viewModel.CastPlayback.PlaylistManager.AddItem(nextMediaInfo);
                                }
                            }
                            else
                            {
                                if (viewModel.Movie.HasTrailer == true)
                                {
                                    // This trailer placeholder shifts the film to cast index 1,
                                    // matching the start index set after loading.
                                    var trailerAdBreakClipInfo = new global::Android.Gms.Cast.MediaInfo.Builder("")
                                        .SetStreamDuration(0)
                                        .Build();

                                    viewModel.CastPlayback.PlaylistManager.AddItem(trailerAdBreakClipInfo);
                                }

                                var movieMediaInfo = new global::Android.Gms.Cast.MediaInfo.Builder(playlistItem.ContentUrl[viewModel.SelectedQuality])
                                    .SetContentUrl(playlistItem.ContentUrl[viewModel.SelectedQuality])
                                    .SetStreamDuration((long)playlistItem.Duration.TotalMilliseconds)
                                    .Build();

                                viewModel.CastPlayback.PlaylistManager.AddItem(movieMediaInfo);

                                var subtitles = viewModel.Movie.Subtitles.Where(s => s.IsActive == true).ToList();
                                for (var i = 0; i < subtitles.Count; i++)
                                {
                                    var subtitle = subtitles[i];

                                    var subtitleMediaTrack = new global::Android.Gms.Cast.MediaTrack.Builder(i + 1, global::Android.Gms.Cast.MediaTrack.TypeText)
                                        .SetContentId(subtitle.Url)
                                        .SetSubtype(global::Android.Gms.Cast.MediaTrack.SubtypeSubtitles)
                                        .SetName(subtitle.Title)
                                        .SetLanguage(subtitle.Culture ?? subtitle.Kind)
                                        .SetContentUri(global::Android.Net.Uri.Parse(subtitle.Url))
                                        .Build();

                                    movieMediaInfo.MediaTracks.Add(subtitleMediaTrack);
                                }
                            }
                        }
                        else
                        {
                            if (viewModel.Movie.HasTrailer == true)
                            {
                                // This placeholder keeps the film at cast index 1 when a trailer
                                // exists. Removing it breaks the later SetStartIndex(1).
                                var trailerAdBreakClipInfo = new global::Android.Gms.Cast.MediaInfo.Builder("")
                                    .SetStreamDuration(0)
                                    .Build();

                                viewModel.CastPlayback.PlaylistManager.AddItem(trailerAdBreakClipInfo);
                            }

                            // Only MP4 and DASH videos are queued for cast. DASH needs an explicit
                            // content type, and subtitles are attached only to MP4.
                            if (viewModel.CurrentVideo is Mp4Video)
                            {
                                var movieMediaInfo = new global::Android.Gms.Cast.MediaInfo.Builder(viewModel.CurrentVideo.Url)
                                    .SetContentUrl(viewModel.CurrentVideo.Url)
                                    .SetStreamDuration((long)viewModel.CurrentVideo.Duration.TotalMilliseconds)
                                    .Build();

                                viewModel.CastPlayback.PlaylistManager.AddItem(movieMediaInfo);

                                var subtitles = viewModel.Movie.Subtitles.Where(s => s.IsActive == true).ToList();
                                for (var i = 0; i < subtitles.Count; i++)
                                {
                                    var subtitle = subtitles[i];

                                    var subtitleMediaTrack = new global::Android.Gms.Cast.MediaTrack.Builder(i + 1, global::Android.Gms.Cast.MediaTrack.TypeText)
                                        .SetContentId(subtitle.Url)
                                        .SetSubtype(global::Android.Gms.Cast.MediaTrack.SubtypeSubtitles)
                                        .SetName(subtitle.Title)
                                        .SetLanguage(subtitle.Culture ?? subtitle.Kind)
                                        .SetContentUri(global::Android.Net.Uri.Parse(subtitle.Url))
                                        .Build();

                                    movieMediaInfo.MediaTracks.Add(subtitleMediaTrack);
                                }
                            }
                            else if (viewModel.CurrentVideo is DashVideo)
                            {
                                var movieMediaInfo = new global::Android.Gms.Cast.MediaInfo.Builder(viewModel.CurrentVideo.Url)
                                    .SetContentUrl(viewModel.CurrentVideo.Url)
                                    .SetStreamDuration((long)viewModel.CurrentVideo.Duration.TotalMilliseconds)
                                    .SetContentType("application/dash+xml")
                                    .Build();

                                viewModel.CastPlayback.PlaylistManager.AddItem(movieMediaInfo);
                            }
                        }
                    }
                    else if (!castPlayback && viewModel.Trailer?.IsPlaying == true)
                    {
                        if (viewModel.Movie is PlaylistItem playlistItem && loadMovieByPlaylist == true)
                        {
                            viewModel.Trailer.Player.Pause();
                        }
                        else
                        {
                            viewModel.Trailer.Player.Pause();
                            // The local queue becomes the paused trailer's current item followed
                            // by the film. This keeps the trailer at index 0 and the film at index
                            // 1.
                            viewModel.LocalPlayback.ExoPlayer.SetMediaItem(viewModel.Trailer.Player.CurrentMediaItem);
                            viewModel.LocalPlayback.ExoPlayer.AddMediaItem(viewModel.CurrentVideo.MediaItem);
                        }
                    }
                }, successfulActions: () =>
                {
                    if (viewModel.Movie is PlaylistItem playlistItem)
                    {
                        if (loadMovieByPlaylist == true)
                        {
                            if (fromLastPosition == true)
                            {
                                PlaylistItem lastPlaylistItem = null;

                                var playlistUrl = viewModel.Movie.ParentContentItems.FirstOrDefault()?.GetUrl(viewModel.Tenant.SelfAssignableUrlKind == UrlKind.Generated, viewModel.CurrentItem != null, UrlFormat.Default);

                                var lastContentItemEntry = viewModel.RecentlyWatchedContentItemEntries?.FirstOrDefault(e => e.Url == playlistUrl);
                                if (lastContentItemEntry?.LastContentItemId != null)
                                {
                                    lastPlaylistItem = viewModel.RecentlyWatchedPlaylistItems?.FirstOrDefault(i => i.Id == lastContentItemEntry.LastContentItemId);
                                }

                                if (lastPlaylistItem != null)
                                {
                                    viewModel.LocalPlayback.PlaylistManager.AddItem(lastPlaylistItem.MediaItem);
                                }
                                else
                                {
                                    // With a remembered last item, only that item is queued.
                                    // Otherwise items are queued around the film in the shuffled
                                    // order these loops walk: earlier slots, the trailer if any,
                                    // the film, then the remaining slots.
                                    for (var i = 0; i < playlistItems.IndexOf((PlaylistItem)viewModel.Movie) - 1; i++)
                                    {
                                        viewModel.LocalPlayback.PlaylistManager.AddItem(playlistItems[shuffledIndices[i]].MediaItem);
                                    }

                                    if (viewModel.Movie.HasTrailer == true)
                                    {
                                        viewModel.LocalPlayback.PlaylistManager.AddItem(viewModel.Trailer.MediaItem);
                                    }

                                    viewModel.LocalPlayback.PlaylistManager.AddItem(((PlaylistItem)viewModel.Movie).MediaItem);

                                    for (var i = playlistItems.IndexOf((PlaylistItem)viewModel.Movie); i < playlistItems.Count; i++)
                                    {
                                        viewModel.LocalPlayback.PlaylistManager.AddItem(playlistItems[shuffledIndices[i]].MediaItem);
                                    }

                                    for (var i = 1; i < playlistItems.IndexOf((PlaylistItem)viewModel.Movie); i++)
                                    {
                                        viewModel.LocalPlayback.PlaylistManager.AddItem(playlistItems[shuffledIndices[i]].MediaItem);
                                    }
                                }
                            }
                            else
                            {
                                if (viewModel.Movie.HasTrailer == true)
                                {
                                    viewModel.LocalPlayback.PlaylistManager.AddItem(viewModel.Trailer.MediaItem);
                                }

                                viewModel.LocalPlayback.PlaylistManager.AddItem(((PlaylistItem)viewModel.Movie).MediaItem);

                                // Slot 0 of the shuffled order is skipped. The film and its
                                // optional trailer were queued just before.
                                for (var i = 1; i < playlistItems.Count; i++)
                                {
                                    var itemIndex = shuffledIndices[i];

                                    viewModel.LocalPlayback.PlaylistManager.AddItem(playlistItems[itemIndex].MediaItem);
                                }
                            }

                            // Locally, the trailer is queued ahead of the film when present, so
                            // the film is window 1. Without a trailer, the default position of the
                            // first window is used.
                            if (viewModel.Movie.HasTrailer == false)
                            {
                                viewModel.LocalPlayback.ExoPlayer.SeekToDefaultPosition();
                            }
                            else
                            {
                                // Seek to window 1, position 0, which is the film following the
                                // queued trailer.
                                viewModel.LocalPlayback.ExoPlayer.Seek(1, 0);
                            }
                        }
                        else
                        {
                            viewModel.LocalPlayback.PlaylistManager.AddItem(playlistItem.MediaItem);

                            // Only this single item is queued here, so window 0 is the film.
                            viewModel.LocalPlayback.ExoPlayer.Seek(0, 0);
                        }
                    }
                    else
                    {
                        viewModel.LocalPlayback.PlaylistManager.AddItem(viewModel.Trailer.MediaItem);

                        viewModel.LocalPlayback.ExoPlayer.SeekToDefaultPosition();
                    }
                }));

                // The cast start index must match the queue built above: 0 with no trailer, 1 when
                // a trailer placeholder precedes the film. SetStartIndex runs only when a cast
                // session exists.
                if (viewModel.Movie is PlaylistItem)
                {
                    if (loadMovieByPlaylist == true)
                    {
                        if (viewModel.Movie.HasTrailer == false)
                        {
                            if (viewModel.CastPlayback != null)
                            {
                                viewModel.CastPlayback.PlaylistManager.SetStartIndex(0);
                            }
                        }
                        else
                        {
                            if (viewModel.CastPlayback != null)
                            {
                                viewModel.CastPlayback.PlaylistManager.SetStartIndex(1);
                            }
                        }
                    }
                    else
                    {
                        if (viewModel.Movie.HasTrailer == false)
                        {
                            if (viewModel.CastPlayback != null)
                            {
                                viewModel.CastPlayback.PlaylistManager.SetStartIndex(0);
                            }
                        }
                        else
                        {
                            if (viewModel.CastPlayback != null)
                            {
                                viewModel.CastPlayback.PlaylistManager.SetStartIndex(1);
                            }
                        }
                    }
                }
                else
                {
                    if (viewModel.Movie.HasTrailer == false)
                    {
                        if (viewModel.CastPlayback != null)
                        {
                            viewModel.CastPlayback.PlaylistManager.SetStartIndex(0);
                        }
                    }
                    else
                    {
                        if (viewModel.CastPlayback != null)
                        {
                            viewModel.CastPlayback.PlaylistManager.SetStartIndex(1);
                        }
                    }
                }

                Activity.RunOnUiThread(() =>
                {
                    // Close any open DialogFragment before leaving for the player.
                    foreach (var dialog in Activity.SupportFragmentManager.Fragments.OfType<DialogFragment>())
                    {
                        dialog.Dismiss();
                    }

                    // For playlist items, refresh the recently-watched positions and watched flags
                    // from the playback now in progress.
                    if (viewModel.Movie is PlaylistItem playlistItem)
                    {
                        foreach (var item in viewModel.RecentlyWatchedPlaylistItems)
                        {
                            item.PlaybackPosition = videoPlaybackService.GetPlaybackPosition(item, viewModel.CastPlayback, viewModel.LocalPlayback);
                            item.IsWatched = videoPlaybackService.GetIsWatched(item);
                        }
                    }

                    // Take a fresh snapshot of position and watched state, so the bundle and the
                    // detail screen agree with the running playback.
                    viewModel.Movie.PlaybackPosition = videoPlaybackService.GetPlaybackPosition(viewModel.Movie, viewModel.CastPlayback, viewModel.LocalPlayback);
                    viewModel.Movie.IsWatched = videoPlaybackService.GetIsWatched(viewModel.Movie);

                    Bundle bundle = navigationService.GetBundle(viewModel.Movie);

                    // Without a cast session, open the local player and make sure ExoPlayer is
                    // playing.
                    if (viewModel.CastPlayback == null)
                    {
                        Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.ToMediaPlayer, bundle);

                        if (viewModel.LocalPlayback.ExoPlayer.IsPlaying == false)
                        {
                            viewModel.LocalPlayback.ExoPlayer.Play();
                        }
                    }
                    else
                    {
                        // A non-null CastPlayback is taken to mean a current cast session with a
                        // remote client exists.
                        var session = CastContext.GetSharedInstance(Context).SessionManager.CurrentCastSession;
                        var client = session.RemoteMediaClient;

                        if (client.IsPlaying == false)
                        {
                            client.Play();
                        }

                        var castControlView = Activity.FindViewById<CastControlView>(Resource.Id.cast_control_view_root);

                        // In the cast control view's first child, only the background child stays
                        // visible.
                        var controlPanel = (LinearLayout)castControlView.GetChildAt(0);
                        for (var i = 0; i < controlPanel.ChildCount; i++)
                        {
                            var child = controlPanel.GetChildAt(i);

                            child.Visibility = child.Id == Resource.Id.cast_control_view_background ? ViewStates.Visible : ViewStates.Gone;
                        }

                        // If the cast control view is hidden, a bundle flag asks the player screen
                        // to show it. If it is already visible, only a toast confirms the start.
                        if (castControlView.Visibility == ViewStates.Gone)
                        {
                            bundle.PutBoolean("to_cast_control_view", true);
                        }
                        else
                        {
                            Toast.MakeText(Context, localizationService.Get("Views:CastPlayback:Started"), ToastLength.Short).Show();
                        }

                        Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.ToMediaPlayer, bundle);
                    }

                    // Release the start guard only after navigation has been issued.
                    isStartingMovie = false;
                });
            }
            catch (Exception exception)
            {
                Activity.RunOnUiThread(() =>
                {
                    var dialog = new MaterialAlertDialogBuilder(Activity)
                        .SetTitle(localizationService.Get("Views:MediaPlayer:Error:Title"))
                        .SetMessage(exception.Message)
                        .SetPositiveButton(localizationService.Get("General:OkButton"), (s, e) => { })
                        .Show();

                    dialog.GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());

                    // Release the guard on failure too, then refresh the header so it leaves the
                    // starting state.
                    isStartingMovie = false;

                    if (viewModel != null)
                    {
                        adapter.NotifyChanged(items.Count(), new PrileFen.App.Common.Services.Range(items.ToList().IndexOf(Item.Header), items.ToList().IndexOf(Item.Header)));
                    }
                });
            }
        }

        private async Task StartTrailerAsync(long? initialPlaybackPosition = null)
        {
            try
            {
                await videoPlaybackService.StartTrailerAsync(viewModel.Movie, viewModel.CurrentItem);

                if (initialPlaybackPosition != null)
                {
                    // The wait dialog is shown only when a start position is requested. It cannot
                    // be cancelled and closes once the player reaches that position.
                    Activity.RunOnUiThread(() =>
                    {
                        var dialog = new MaterialAlertDialogBuilder(Activity)
                            .SetView(Resource.Layout.loading_view)
                            .SetCancelable(false)
                            .Show();

                        var width = (int)(DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 200d));
                        var height = (int)(DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 150d));
                        dialog.Window.SetLayout(width, height);

                        dialog.Window.SetBackgroundDrawableResource(Resource.Drawable.shape_content_item);

                        var loadingView = dialog.FindViewById<LoadingView>(Resource.Id.loading_view);
                        loadingView.Preferences.ProgressIndicatorTrackColor = viewModel.Tenant.HighlightColor.ToColor();
                        loadingView.Preferences.ProgressIndicatorShape = Resource.Style.ShapeAppearance_MaterialComponents_SmallComponent;

                        // The wait dialog shows its spinner at once, unlike the screen's 1.5 s
                        // delay.
                        loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
                        loadingView.SetIsLoading(true);

                        TimeSpan currentPosition = TimeSpan.Zero;
                        TimeSpan lastPosition = TimeSpan.Zero;

                        void onTimeChanged(object sender, PlaybackPositionChangedArgs e)
                        {
                            currentPosition = viewModel.IsCasting ? TimeSpan.FromMilliseconds(viewModel.CastPlayback.PlaybackPosition) : TimeSpan.FromMilliseconds(viewModel.LocalPlayback.ExoPlayer.CurrentPosition);

                            // Keep the spinner while the reported position is unchanged, still
                            // zero, or more than 500 ms short of the requested start. With a
                            // target of 60,000 ms, 59,400 keeps waiting and 59,600 proceeds.
                            if (currentPosition == lastPosition || currentPosition == TimeSpan.Zero || currentPosition + TimeSpan.FromMilliseconds(500) < TimeSpan.FromMilliseconds(initialPlaybackPosition.Value))
                            {
                                loadingView.SetIsLoading(true);

                                return;
                            }

                            // Unsubscribe before seeking, so the seek's own position updates do
                            // not run this handler again.
                            viewModel.LocalPlayback.OnPlaybackPositionChanged -= onTimeChanged;

                            if (viewModel.Movie.Id == viewModel.CurrentItem?.ContentItem?.Id &&
                                viewModel.Movie.PlaybackPosition == viewModel.CurrentItem?.ContentItem?.PlaybackPosition)
                            {
                                // Resume at the requested position only if at least 30 s remain
                                // and the film is not marked watched. Otherwise restart from 0.
                                // With a duration of 100 s, a position of 70 s resumes and 71 s
                                // restarts.
                                if (currentPosition + TimeSpan.FromSeconds(30) <= viewModel.CurrentVideo.Duration && !viewModel.Movie.IsWatched)
                                {
                                    viewModel.LocalPlayback.ExoPlayer.Seek((long)initialPlaybackPosition);
                                    viewModel.LocalPlayback.ExoPlayer.Play();
                                }
                                else
                                {
                                    viewModel.LocalPlayback.ExoPlayer.Seek(0);
                                    viewModel.LocalPlayback.ExoPlayer.Play();
                                }
                            }

                            dialog.Dismiss();
                        }

                        viewModel.LocalPlayback.OnPlaybackPositionChanged += onTimeChanged;
                    });
                }
            }
            catch (Exception exception)
            {
                Activity.RunOnUiThread(() =>
                {
                    var dialog = new MaterialAlertDialogBuilder(Activity)
                        .SetTitle(localizationService.Get("Views:MediaPlayer:Error:Title"))
                        .SetMessage(exception.Message)
                        .SetPositiveButton(localizationService.Get("General:OkButton"), (s, e) => { })
                        .Show();

                    dialog.GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                });
            }
        }

        private async Task StartBonusVideoAsync(long? initialPlaybackPosition = null)
        {
            try
            {
                // The bonus video and the trailer load in parallel. The trailer is prepared
                // without starting.
                await Task.WhenAll(videoPlaybackService.StartBonusVideoAsync(viewModel.Movie, viewModel.CurrentItem), videoPlaybackService.StartTrailerAsync(viewModel.Movie, viewModel.CurrentItem, playAfterLoading: false));

                if (initialPlaybackPosition != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        var dialog = new MaterialAlertDialogBuilder(Activity)
                            .SetView(Resource.Layout.loading_view)
                            .SetCancelable(false)
                            .Show();

                        var width = (int)(DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 200d));
                        var height = (int)(DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 150d));
                        dialog.Window.SetLayout(width, height);

                        dialog.Window.SetBackgroundDrawableResource(Resource.Drawable.shape_content_item);

                        var loadingView = dialog.FindViewById<LoadingView>(Resource.Id.loading_view);
                        loadingView.Preferences.ProgressIndicatorTrackColor = viewModel.Tenant.HighlightColor.ToColor();
                        loadingView.Preferences.ProgressIndicatorShape = Resource.Style.ShapeAppearance_MaterialComponents_SmallComponent;

                        loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
                        loadingView.SetIsLoading(true);

                        TimeSpan currentPosition = TimeSpan.Zero;
                        TimeSpan lastPosition = TimeSpan.Zero;

                        void onTimeChanged(object sender, PlaybackPositionChangedArgs e)
                        {
                            currentPosition = viewModel.IsCasting ? TimeSpan.FromMilliseconds(viewModel.CastPlayback.PlaybackPosition) : TimeSpan.FromMilliseconds(viewModel.LocalPlayback.ExoPlayer.CurrentPosition);

                            // Keep the spinner while the position is unchanged, zero, or more than
                            // 500 ms short of the target. A target of 60,000 ms is reached at
                            // 59,501 ms or later.
                            if (currentPosition == lastPosition || currentPosition == TimeSpan.Zero || currentPosition + TimeSpan.FromMilliseconds(500) < TimeSpan.FromMilliseconds(initialPlaybackPosition.Value))
                            {
                                loadingView.SetIsLoading(true);

                                return;
                            }

                            // Unsubscribe first so this handler runs at most once after the target
                            // position is reached.
                            viewModel.LocalPlayback.OnPlaybackPositionChanged -= onTimeChanged;

                            if (viewModel.Movie.Id == viewModel.CurrentItem?.ContentItem?.Id &&
                                viewModel.Movie.PlaybackPosition == viewModel.CurrentItem?.ContentItem?.PlaybackPosition)
                            {
                                // At least 30 s must remain and the film must be unwatched to
                                // resume. Otherwise playback restarts at 0.
                                if (currentPosition + TimeSpan.FromSeconds(30) <= viewModel.CurrentVideo.Duration && !viewModel.Movie.IsWatched)
                                {
                                    viewModel.LocalPlayback.ExoPlayer.Seek((long)initialPlaybackPosition);
                                    viewModel.LocalPlayback.ExoPlayer.Play();
                                }
                                else
                                {
                                    viewModel.LocalPlayback.ExoPlayer.Seek(0);
                                    viewModel.LocalPlayback.ExoPlayer.Play();
                                }
                            }

                            dialog.Dismiss();
                        }

                        viewModel.LocalPlayback.OnPlaybackPositionChanged += onTimeChanged;
                    });
                }
            }
            catch (Exception exception)
            {
                Activity.RunOnUiThread(() =>
                {
                    var dialog = new MaterialAlertDialogBuilder(Activity)
                        .SetTitle(localizationService.Get("Views:MediaPlayer:Error:Title"))
                        .SetMessage(exception.Message)
                        .SetPositiveButton(localizationService.Get("General:OkButton"), (s, e) => { })
                        .Show();

                    dialog.GetButton((int)DialogButtonType.Positive).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                });
            }
        }

        private async Task StartDownloadAsync()
        {
            // The header reads IsStartingDownload. It is refreshed once when the flag is set and
            // again after the download is added and the flag cleared.
            viewModel.IsStartingDownload = true;

            Activity.RunOnUiThread(() =>
            {
                var position = items.ToList().IndexOf(Item.Header);
                adapter.NotifyItemChanged(position);
            });

            await Task.Run(async () =>
            {
                // The movie must be a VideoItem; otherwise this cast throws InvalidCastException.
                viewModel.Download = await downloadsService.AddDownloadAsync((VideoItem)viewModel.Movie);

                viewModel.IsStartingDownload = false;

                Activity.RunOnUiThread(() =>
                {
                    var position = items.ToList().IndexOf(Item.Header);
                    adapter.NotifyItemChanged(position);
                });
            });
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = Android.Common.Services.FragmentExtensions.GetService<VodService>(this);
            localizationService = Android.Common.Services.FragmentExtensions.GetService<LocalizationService>(this);
            imagingService = Android.Common.Services.FragmentExtensions.GetService<ImagingService>(this);
            navigationService = Android.Common.Services.FragmentExtensions.GetService<NavigationService>(this);
            videoPlaybackService = Android.Common.Services.FragmentExtensions.GetService<VideoPlaybackService>(this);
            downloadsService = Android.Common.Services.FragmentExtensions.GetService<DownloadsService>(this);

            viewModel = Android.Common.Services.FragmentExtensions.GetViewModel<MovieViewModel>(this, Arguments);

            // These are fixed paddings: 20 dp horizontally and 30 dp between rows.
            horizontalFragmentPadding = (int)DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 20d);
            verticalRowPadding = (int)DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 30d);

            // The result key carries the view model's InstanceId, so only this screen's sign-in
            // results are delivered here.
            Activity.SupportFragmentManager.SetFragmentResultListener(viewModel.InstanceId + "-SignedIn", this, this);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // Rows are built before the adapter is created, because the adapter takes its count
            // from them.
            LoadItems();

            var root = inflater.Inflate(Resource.Layout.fragment_movie, container, false);

            toolbarFrameLayout = root.FindViewById<FrameLayout>(Resource.Id.frame_layout_toolbar);

            toolbar = root.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.Title = viewModel.Movie?.Title;
            toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
            toolbar.NavigationClick += CloseClicked;
            toolbar.InflateMenu(Resource.Menu.menu_movie);
            toolbar.SetBackgroundColor(Color.Transparent);
            toolbar.MenuItemClick += MenuItemClicked;
            CastButtonFactory.SetUpMediaRouteButton(Context, toolbar.Menu, Resource.Id.item_cast);

            darkToolbar = root.FindViewById<MaterialToolbar>(Resource.Id.toolbar_dark);
            darkToolbar.Title = viewModel.Movie?.Title;
            darkToolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
            darkToolbar.NavigationClick += CloseClicked;
            darkToolbar.InflateMenu(Resource.Menu.menu_movie_dark);
            darkToolbar.SetBackgroundColor(Color.Transparent);
            darkToolbar.MenuItemClick += MenuItemClicked;
            CastButtonFactory.SetUpMediaRouteButton(Context, darkToolbar.Menu, Resource.Id.item_cast);

            darkToolbar.SetNavigationIconTint(this.GetColor(Resource.Color.text_primary_night));
            darkToolbar.Menu.FindItem(Resource.Id.item_share).SetTitle(localizationService.Get("Views:Main:ShareButton"));
            MenuItemCompat.SetIconTintList(darkToolbar.Menu.FindItem(Resource.Id.item_share), ColorStateList.ValueOf(this.GetColor(Resource.Color.text_primary_night)));

            loadingView = root.FindViewById<LoadingView>(Resource.Id.loading_view);
            // The 1.5 s delay keeps the spinner hidden for fast loads.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5d);

            serviceUnavailableLinearLayout = root.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable);
            serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;

            serviceUnavailableTextView = root.FindViewById<TextView>(Resource.Id.text_view_service_unavailable);
            serviceUnavailableTextView.Text = localizationService.Get("Views:Main:ServiceUnavailable:Title");

            serviceUnavailableButton = root.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable);
            serviceUnavailableButton.Text = localizationService.Get("Views:Main:ServiceUnavailable:Button");
            serviceUnavailableButton.Click += RefreshClicked;

            recyclerView = root.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            // Fixed size is set on the outer list; row changes arrive through item notifications.
            recyclerView.HasFixedSize = true;
            recyclerScrollListener = new RecyclerScrollListener(() =>
            {
                var primaryTextColor = this.GetColor(Resource.Color.text_primary);
                var backgroundColor = this.GetColor(Resource.Color.background);

                if (viewModel.IsInitialized)
                {
                    var offset = recyclerView.ComputeVerticalScrollOffset();

                    // Within the first 60 dp of scroll, the toolbar background, elevation and
                    // title fade in proportionally. At 30 dp the factor is 0.5, alpha is 127 and
                    // elevation is 2 dp.
                    if (offset < DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 60d))
                    {
                        var factor = (1d * offset) / DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 60d);
                        toolbarFrameLayout.SetBackgroundColor(Color.Argb((int)(factor * 255), (int)backgroundColor.R, (int)backgroundColor.G, (int)backgroundColor.B));
                        toolbarFrameLayout.Elevation = (int)DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, factor * 4);
                        toolbar.SetTitleTextColor(Color.Argb((int)(factor * 255), (int)primaryTextColor.R, (int)primaryTextColor.G, (int)primaryTextColor.B));
                        darkToolbar.SetTitleTextColor(Color.Argb((int)(factor * 255), (int)primaryTextColor.R, (int)primaryTextColor.G, (int)primaryTextColor.B));
                        // The dark toolbar shows until the fade passes half, then the light one
                        // takes over.
                        if (factor > 0.5)
                        {
                            toolbar.Alpha = 1;
                            darkToolbar.Alpha = 0;
                        }
                        else
                        {
                            toolbar.Alpha = 0;
                            darkToolbar.Alpha = 1;
                        }

                        return;
                    }
                }

                // Past 60 dp, or before loading, the toolbar is fully opaque at 4 dp elevation.
                toolbar.SetTitleTextColor(primaryTextColor);
                toolbar.Alpha = 1;
                darkToolbar.Alpha = 0;
                toolbarFrameLayout.SetBackgroundColor(backgroundColor);
                toolbarFrameLayout.Elevation = (int)DisplayMetricsExtensions.DpToPx(Resources.DisplayMetrics, 4);
            });
            recyclerView.AddOnScrollListener(recyclerScrollListener);

            var layoutManager = new RecyclerLinearLayoutManager(Activity, RecyclerView.Vertical)
            {
                ItemPrefetchEnabled = true,
                PrefetchPageFactor = 1,
                PrefetchHandler = (positions) =>
                {
                    PrefetchContentItems(positions);
                },
                ScrollStateHandler = () =>
                {
                    ExecuteLoadingActions();
                }
            };
            recyclerView.SetLayoutManager(layoutManager);

            adapter = new RecyclerViewAdapter(items.Count())
            {
                ViewResourceProvider = (position) =>
                {
                    return GetContentItemViewResource(position);
                },
                InitializationProvider = (viewHolder, viewResource) =>
                {
                    InitializeContentItem(viewHolder, viewResource);
                },
                BindingProvider = (viewHolder, position) =>
                {
                    BindContentItem(viewHolder, position);
                },
                UnbindingProvider = (viewHolder) =>
                {
                    UnbindContentItem(viewHolder);
                },
            };

            recyclerView.SetAdapter(adapter);

            // Only one spacing decoration is kept, by removing an existing one before adding.
            if (recyclerView.ItemDecorationCount > 0)
            {
                recyclerView.RemoveItemDecorationAt(0);
            }
            recyclerView.AddItemDecoration(new SpaceItemDecoration
            {
                VerticalSpaceProvider = (position) => (position != items.Count() - 1) ? verticalRowPadding : 0,
            });

            // With no animator, header refreshes redraw in place without change animations.
            recyclerView.SetItemAnimator(null);

            recyclerScrollListener.Handler();

            if (viewModel.IsInitialized)
            {
                serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
            }

            // Subscribe after the adapter exists, because the handler refreshes the header through
            // it.
            downloadsService.Downloads.RangeLoaded += DownloadsRangeLoaded;

            return root;
        }
    }
}
