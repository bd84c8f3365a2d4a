/*
 * Shows one person's details as a vertical list: a header row with name, dates, further links and
 * a shortened biography, followed by one horizontal thumbnail row per participation part.
 * LoadPersonDetailsAsync fetches the tenant and person off the UI thread, and parts and their
 * content items then fill in lazily through Load calls, whose RangeLoaded events post adapter
 * updates back to the UI thread. Outer adapter position 0 is the header and position p shows part
 * p - 1; each bound row's inner adapter is kept under that part index so load events and watchlist
 * changes can refresh single items. Load requests go through a stack that is held back while a
 * fling settles. Views are built in OnCreateView, refreshed or first loaded in OnResume, and
 * released and unsubscribed in OnDestroyView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Gms.Cast.Framework;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation;
using Navigation = AndroidX.Navigation.Navigation;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Button;
using Google.Android.Material.ProgressIndicator;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Details;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Persons;
using PrileFen.App.Common.Services.Vod.Series;
using PrileFen.App.Common.Services.Vod.Videos;
using Range = PrileFen.App.Common.Services.Range;
using Resource = _Microsoft.Android.Resource.Designer.Resource;

namespace PrileFen.App.Android.Common.Fragments.Details
{
    /// <summary>
    /// Callbacks from background tasks and load events reach this fragment through posted
    /// runnables, and those runnables touch views only after an IsResumed check, because the view
    /// fields may already have been disposed and nulled by OnDestroyView.
    /// </summary>
    public class PersonFragment : Fragment
    {
        /// <summary>
        /// Thumbnails are 16:9; GetItemHeight divides the item width by this ratio and adds
        /// GetTextHeight(14) for the title line under the image.
        /// </summary>
        private readonly double aspectRatio = 16.0 / 9.0;
        /// <summary>
        /// Inner adapters of the rows that are currently bound, keyed by participation part index,
        /// which is the outer position minus one; the header's further-links adapter therefore sits
        /// under key -1. Entries are added on bind and removed on unbind, so a missing key means
        /// the row is not bound and needs no notify.
        /// </summary>
        private readonly IDictionary<int, RecyclerViewAdapter> innerAdapters = new Dictionary<int, RecyclerViewAdapter>();
        /// <summary>
        /// Pending load requests. Because it is a stack, the most recently queued request runs
        /// first when held requests are released.
        /// </summary>
        private readonly Stack<Action> loadingActions = new Stack<Action>();

        private VodService vodService = default!;
        private LocalizationService localizationService = default!;
        private ImagingService imagingService = default!;
        private NavigationService navigationService = default!;

        private LoadingView? loadingView;
        private LinearLayout? serviceUnavailableLinearLayout;
        private TextView? serviceUnavailableTextView;
        private MaterialButton? serviceUnavailableButton;
        private FrameLayout? toolbarFrameLayout;
        private Google.Android.Material.AppBar.MaterialToolbar? toolbar;
        private RecyclerView? recyclerView;
        private RecyclerScrollListener? recyclerScrollListener;
        private RecyclerView.RecycledViewPool? recycledViewPool;
        private RecyclerViewAdapter? adapter;

        /// <summary>
        /// Pixel values set in OnCreate: 20 dp on each side of a row and 30 dp between rows.
        /// </summary>
        private int horizontalFragmentPadding = default!;
        private int verticalRowPadding = default!;

        /// <summary>
        /// Holds Person, Tenant, IsInitialized and the saved scroll states of inner rows; the code
        /// here treats IsInitialized as the sign that Person and Tenant can be read.
        /// </summary>
        private PersonViewModel viewModel = default!;

        /// <summary>
        /// Runs off the UI thread via Task.Run. Only the service call happens here; item flags and
        /// adapter updates are posted to the main looper so they change on the UI thread.
        /// </summary>
        private async Task AddToWatchlistAsync(ParticipationPart participationPart, IContentItem contentItem)
        {
            try
            {
                // Movie and Series use separate service calls; an item of any other type makes no
                // call but still reaches the success post below.
                if (contentItem is Movie)
                {
                    await vodService.Watchlist.AddMovieToWatchlistAsync(contentItem.Id);
                }

                if (contentItem is Series series)
                {
                    await vodService.Watchlist.AddSeriesToWatchlistAsync(series.Id);
                }

                // Posted to the main looper, so the flags are also set after the view is
                // destroyed. The flags are set before the IsResumed check, so a paused or
                // recreated screen shows the new state when it is rebound.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    contentItem.IsOnWatchlist = true;
                    contentItem.IsChangingState = false;

                    if (!IsResumed)
                    {
                        return;
                    }

                    // The part's index in ParticipationParts is its innerAdapters key; only a
                    // bound row is refreshed, and the range covers just this one item, since its
                    // start and end are the same index.
                    if (innerAdapters.ContainsKey(viewModel!.Person.ParticipationParts.IndexOf(participationPart)))
                    {
                        innerAdapters[viewModel!.Person.ParticipationParts.IndexOf(participationPart)].NotifyChanged(
                            participationPart.ContentItems.Count,
                            new Range(
                                participationPart.ContentItems.IndexOf(contentItem),
                                participationPart.ContentItems.IndexOf(contentItem)));
                    }
                });
            }
            catch
            {
                // On failure IsOnWatchlist stays as it was; only the busy flag is cleared, so the
                // item's loading overlay goes away and ContentItemLongClicked will open the sheet
                // for it again.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    contentItem.IsChangingState = false;

                    if (!IsResumed)
                    {
                        return;
                    }

                    if (innerAdapters.ContainsKey(viewModel!.Person.ParticipationParts.IndexOf(participationPart)))
                    {
                        innerAdapters[viewModel!.Person.ParticipationParts.IndexOf(participationPart)].NotifyChanged(
                            participationPart.ContentItems.Count,
                            new Range(
                                participationPart.ContentItems.IndexOf(contentItem),
                                participationPart.ContentItems.IndexOf(contentItem)));
                    }
                });
            }
        }

        /// <summary>
        /// Counterpart of AddToWatchlistAsync, also started through Task.Run: it calls the matching
        /// remove API, then on the main looper clears IsOnWatchlist and the busy flag and refreshes
        /// the item if the fragment is resumed and the row is bound.
        /// </summary>
        private async Task RemoveFromWatchlistAsync(ParticipationPart participationPart, IContentItem contentItem)
        {
            try
            {
                if (contentItem is Movie)
                {
                    await vodService.Watchlist.RemoveMovieFromWatchlistAsync(contentItem.Id);
                }

                if (contentItem is Series series)
                {
                    await vodService.Watchlist.RemoveSeriesFromWatchlistAsync(series.Id);
                }

                new Handler(Looper.MainLooper!).Post(() =>
                {
                    contentItem.IsOnWatchlist = false;
                    contentItem.IsChangingState = false;

                    if (!IsResumed)
                    {
                        return;
                    }

                    if (innerAdapters.ContainsKey(viewModel!.Person.ParticipationParts.IndexOf(participationPart)))
                    {
                        innerAdapters[viewModel!.Person.ParticipationParts.IndexOf(participationPart)].NotifyChanged(
                            participationPart.ContentItems.Count,
                            new Range(
                                participationPart.ContentItems.IndexOf(contentItem),
                                participationPart.ContentItems.IndexOf(contentItem)));
                    }
                });
            }
            catch
            {
                // A failed removal leaves the item on the watchlist and only ends its busy state
                // before the same single-item refresh.
                new Handler(Looper.MainLooper!).Post(() =>
                {
                    contentItem.IsChangingState = false;

                    if (!IsResumed)
                    {
                        return;
                    }

                    if (innerAdapters.ContainsKey(viewModel!.Person.ParticipationParts.IndexOf(participationPart)))
                    {
                        innerAdapters[viewModel!.Person.ParticipationParts.IndexOf(participationPart)].NotifyChanged(
                            participationPart.ContentItems.Count,
                            new Range(
                                participationPart.ContentItems.IndexOf(contentItem),
                                participationPart.ContentItems.IndexOf(contentItem)));
                    }
                });
            }
        }

        /// <summary>
        /// Every load request goes through here; when no fling is settling it runs at once,
        /// together with anything still left on the stack.
        /// </summary>
        private void QueueLoadingAction(Action action)
        {
            loadingActions.Push(action);
            ExecuteLoadingActions();
        }

        /// <summary>
        /// Drains the stack unless the outer list is settling after a fling. The outer layout
        /// manager's ScrollStateHandler, set in OnCreateView, calls this again when invoked, which
        /// releases held requests. Example: requests A then B pushed during a fling run as B, then
        /// A.
        /// </summary>
        private void ExecuteLoadingActions()
        {
            // Only the outer list's scroll state is checked, so content item loads queued by inner
            // rows are held by an outer fling too.
            if (recyclerView!.ScrollState == RecyclerView.ScrollStateSettling)
            {
                return;
            }

            while (loadingActions.TryPop(out Action? action))
            {
                action();
            }
        }

        private void CloseClicked(object? sender, EventArgs e)
        {
            // Back navigation goes up one step in the root navigation host.
            Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).NavigateUp();
        }

        /// <summary>
        /// Opens the biography on a separate text screen, passing the name as Title and the
        /// unmodified Biography as Text, whereas the header shows a flattened version.
        /// </summary>
        private void BiographyClicked(object? sender, EventArgs e)
        {
            Bundle bundle = new Bundle();
            bundle.SetValue("Title", viewModel.Person.Name);
            bundle.SetValue("Text", viewModel.Person.Biography);
            Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).TryNavigate(Resource.Id.action_any_to_text, bundle);
        }

        /// <summary>
        /// Usable row width inside the side paddings on both edges.
        /// </summary>
        private int GetRowWidth() => recyclerView!.Width - (2 * horizontalFragmentPadding);
        /// <summary>
        /// Gap between thumbnails: 10 dp when the list is narrower than 480 dp, 15 dp otherwise.
        /// </summary>
        private int GetInterItemSpacing() => (recyclerView!.Width < Resources!.DisplayMetrics!.DpToPx(480)) ? (int)Resources.DisplayMetrics.DpToPx(10) : (int)Resources.DisplayMetrics.DpToPx(15);

        /// <summary>
        /// Columns per row. Below 480 dp it fits as many 140 dp items with their gaps as possible,
        /// at least one; adding one spacing to the row width accounts for n items needing only n -
        /// 1 gaps. From 480 dp it steps: 2 below 720, 3 below 960, 4 below 1200, then 5. Example
        /// taking DpToPx(x) as x: width 400 gives row width 360, spacing 10, floor(370 / 150) = 2.
        /// </summary>
        private int GetItemsPerRow()
        {
            if (recyclerView!.Width < Resources!.DisplayMetrics!.DpToPx(480))
            {
                return (int)Math.Max(1, Math.Floor((GetRowWidth() + GetInterItemSpacing()) / (Resources.DisplayMetrics.DpToPx(140) + GetInterItemSpacing())));
            }

            if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(720))
            {
                return 2;
            }

            if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(960))
            {
                return 3;
            }

            if (recyclerView.Width < Resources.DisplayMetrics.DpToPx(1200))
            {
                return 4;
            }

            return 5;
        }

        /// <summary>
        /// Total gap width in a row, one gap fewer than the item count; 2 items with 10 px spacing
        /// give 10.
        /// </summary>
        private int GetRowInterItemSpacings() => GetInterItemSpacing() * (GetItemsPerRow() - 1);

        private int GetRowItemsWidth() => GetRowWidth() - GetRowInterItemSpacings();
        /// <summary>
        /// Integer division, so leftover pixels are dropped; continuing the example, (360 - 10) / 2
        /// = 175.
        /// </summary>
        private int GetItemWidth() => GetRowItemsWidth() / GetItemsPerRow();
        /// <summary>
        /// Continuing the example, 175 / (16 / 9) is about 98.4 px of image, plus the text height,
        /// truncated to an int.
        /// </summary>
        private int GetItemHeight() => (int)((GetItemWidth() / aspectRatio) + Resources!.DisplayMetrics!.GetTextHeight(14));

        /// <summary>
        /// Picks the outer row layout: the header at 0, a blank placeholder for a part that is
        /// still null because it has not loaded, and a full part row otherwise. After the part
        /// loads, ParticipationPartsRangeLoaded notifies its range so the row is rebound with the
        /// full layout.
        /// </summary>
        private int GetParticipationPartViewResource(int position)
        {
            if (position == 0)
            {
                return Resource.Layout.view_person_header;
            }

            position -= 1;

            if (viewModel.Person.ParticipationParts[position] == null)
            {
                return Resource.Layout.view_participation_part_blank;
            }

            return Resource.Layout.view_participation_part;
        }

        /// <summary>
        /// Runs when a holder for a layout is set up; it registers the child views that binding
        /// later reads with GetView and applies settings that do not change from one bind to the
        /// next. The blank placeholder needs none.
        /// </summary>
        private void InitializeParticipationPart(RecyclerViewHolder viewHolder, int viewResource)
        {

            if (viewResource == Resource.Layout.view_person_header)
            {
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_name);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_birth_and_death_dates);

                RecyclerView recyclerViewFurtherLinks = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view_further_links);
                // Item animations are turned off, so NotifyChanged calls redraw items in place.
                recyclerViewFurtherLinks.SetItemAnimator(null);
                // Prefetch is off for the links row; thumbnail rows below turn it on because their
                // PrefetchHandler drives content item loading.
                RecyclerLinearLayoutManager furtherLinksLayoutManager = new RecyclerLinearLayoutManager(Activity!, (int)Orientation.Horizontal) { ItemPrefetchEnabled = false };
                recyclerViewFurtherLinks.SetLayoutManager(furtherLinksLayoutManager);

                MoreTextView moreTextViewBiography = viewHolder.RegisterView<MoreTextView>(Resource.Id.more_text_view_biography);
                moreTextViewBiography.MoreButtonText = localizationService.Get("Views:Main:EllipsisLabel");
                moreTextViewBiography.MoreButtonTint = viewModel.Tenant.HighlightColor.ToColor();

                return;
            }

            if (viewResource == Resource.Layout.view_participation_part_blank)
            {
                return;
            }

            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            RecyclerView recyclerView = viewHolder.RegisterView<RecyclerView>(Resource.Id.recycler_view);
            // All thumbnail rows share one pool, so a thumbnail view recycled from one row can be
            // reused by another.
            recyclerView.SetRecycledViewPool(recycledViewPool!);
            recyclerView.HasFixedSize = true;
            recyclerView.SetItemAnimator(null);
            RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity!, (int)Orientation.Horizontal) { ItemPrefetchEnabled = true };
            recyclerView.SetLayoutManager(layoutManager);
        }

        /// <summary>
        /// Binds an outer row. Position 0 fills the header; any other position maps to part
        /// position - 1. A part that is still null only queues its own load and returns, leaving
        /// the blank row. For a loaded part a new inner adapter is created on each bind, registered
        /// in innerAdapters, and the next two parts are requested.
        /// </summary>
        private void BindParticipationPart(RecyclerViewHolder viewHolder, int position)
        {
            if (position == 0)
            {
                viewHolder.GetView<TextView>(Resource.Id.text_view_name).Text = viewModel.Person.Name;

                TextView textViewBirthAndDeathDates = viewHolder.GetView<TextView>(Resource.Id.text_view_birth_and_death_dates);
                // The dates line is hidden when blank, so the header closes up around it.
                textViewBirthAndDeathDates.Visibility = !string.IsNullOrWhiteSpace(viewModel.Person.BirthAndDeathDates) ? ViewStates.Visible : ViewStates.Gone;
                textViewBirthAndDeathDates.Text = viewModel.Person.BirthAndDeathDates;

                RecyclerView recylcerViewFurtherLinks = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view_further_links);
                // FurtherLinks may be null or empty; then the links row is hidden and no links
                // adapter is registered.
                if (viewModel.Person.FurtherLinks is not null && viewModel.Person.FurtherLinks.Any())
                {
                    recylcerViewFurtherLinks.Visibility = ViewStates.Visible;
                    RecyclerLinearLayoutManager layoutManager = (RecyclerLinearLayoutManager)recylcerViewFurtherLinks.GetLayoutManager()!;
                    // Links alternate with separators: n links give 2n - 1 items, links at even
                    // positions. Example: 3 links give link, separator, link, separator, link,
                    // which is five items.
                    RecyclerViewAdapter linkAdapter = new RecyclerViewAdapter(viewModel.Person.FurtherLinks.Count() * 2 - 1)
                    {
                        ViewResourceProvider = (int subPosition) => (subPosition % 2 == 0) ? Resource.Layout.view_horizontal_further_link : Resource.Layout.view_horizontal_separator,
                        InitializationProvider = (RecyclerViewHolder linkViewHolder, int viewResource) => InitializeFurtherLink(linkViewHolder, viewResource),
                        BindingProvider = (RecyclerViewHolder linkViewHolder, int subPosition) => BindFurtherLink(linkViewHolder, subPosition),
                        ClickedHandler = (linkViewHolder) => FurtherLinkClicked(linkViewHolder)
                    };
                    recylcerViewFurtherLinks.SetAdapter(linkAdapter);
                    // position is 0 here, so the links adapter is stored under key -1, the same
                    // key UnbindParticipationPart removes for the header.
                    innerAdapters[position - 1] = linkAdapter;
                    SpaceItemDecoration itemDecoration;
                    // A recycled holder already carries the decoration from an earlier bind;
                    // reusing it instead of adding a second one keeps gaps from adding up, and
                    // only the provider is replaced.
                    if (recylcerViewFurtherLinks.ItemDecorationCount > 0)
                    {
                        itemDecoration = (SpaceItemDecoration)recylcerViewFurtherLinks.GetItemDecorationAt(0)!;
                    }
                    else
                    {
                        itemDecoration = new SpaceItemDecoration();
                        recylcerViewFurtherLinks.AddItemDecoration(itemDecoration);
                    }
                    // No gap after the last item, at index 2n - 2; every other item, separators
                    // included, gets 12 dp.
                    itemDecoration.HorizontalSpaceProvider = (int subPosition) => subPosition == (viewModel.Person.FurtherLinks.Count() * 2 - 2) ? 0 : (int)Resources!.DisplayMetrics!.DpToPx(12);
                }
                else
                {
                    recylcerViewFurtherLinks.Visibility = ViewStates.Gone;
                }

                MoreTextView moreTextView = viewHolder.GetView<MoreTextView>(Resource.Id.more_text_view_biography);
                moreTextView.Visibility = !string.IsNullOrWhiteSpace(viewModel.Person.Biography) ? ViewStates.Visible : ViewStates.Gone;
                // Newlines become spaces and then any run of two or more spaces collapses to one.
                // Example: "a", two newlines, a space and "b" becomes "a" with three spaces before
                // "b", then "a b".
                moreTextView.Text = System.Text.RegularExpressions.Regex.Replace((viewModel.Person.Biography ?? string.Empty).Replace('\n', ' '), @"[ ]([ ])+", " ");
                // Removing before adding keeps a rebind of the same view from attaching the
                // handler twice.
                moreTextView.MoreClicked -= BiographyClicked;
                moreTextView.MoreClicked += BiographyClicked;
            }
            else
            {
                position -= 1;
                ParticipationPart? participationPart = viewModel.Person.ParticipationParts[position];
                // An unloaded part is bound with the blank layout; asking for its load here leads
                // to ParticipationPartsRangeLoaded rebinding it once it arrives.
                if (participationPart is null)
                {
                    QueueLoadingAction(() => viewModel.Person.ParticipationParts.Load(position));
                    return;
                }

                RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                // Row height is set on each bind from GetItemHeight, so a change in list width is
                // picked up the next time the row binds.
                recyclerView.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, GetItemHeight());
                viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = localizationService.GetParticipantKind(participationPart.Kind, viewModel.Person.Gender);

                RecyclerLinearLayoutManager layoutManager = (RecyclerLinearLayoutManager)recyclerView.GetLayoutManager()!;
                // The prefetch lambda captures this part and is replaced on every bind, so a
                // recycled row prefetches items of the part it now shows.
                layoutManager.PrefetchHandler = (IEnumerable<int> positions) => PrefetchContentItems(participationPart, positions);

                // Sized to the part's current item count; its callbacks capture participationPart,
                // tying binds, clicks and long clicks to this part rather than to a position.
                RecyclerViewAdapter innerAdapter = new RecyclerViewAdapter(participationPart.ContentItems.Count)
                {
                    ViewResourceProvider = (int subPosition) => Resource.Layout.view_thumbnail,
                    InitializationProvider = (RecyclerViewHolder itemViewHolder, int viewResource) => InitializeContentItem(itemViewHolder, viewResource),
                    BindingProvider = (RecyclerViewHolder itemViewHolder, int subPosition) => BindContentItem(participationPart, itemViewHolder, subPosition),
                    UnbindingProvider = (itemViewHolder) => UnbindContentItem(itemViewHolder),
                    ClickedHandler = (itemViewHolder) => ContentItemClicked(participationPart, itemViewHolder),
                    LongClickedHandler = (itemViewHolder) => ContentItemLongClicked(participationPart, itemViewHolder)
                };
                recyclerView.SetAdapter(innerAdapter);
                innerAdapters[position] = innerAdapter;

                SpaceItemDecoration itemDecoration;
                if (recyclerView.ItemDecorationCount > 0)
                {
                    itemDecoration = (SpaceItemDecoration)recyclerView.GetItemDecorationAt(0)!;
                }
                else
                {
                    itemDecoration = new SpaceItemDecoration();
                    recyclerView.AddItemDecoration(itemDecoration);
                }
                // The last item gets no trailing gap; every other item gets the current inter-item
                // spacing.
                itemDecoration.HorizontalSpaceProvider = (int subPosition) => subPosition == participationPart.ContentItems.Count - 1 ? 0 : GetInterItemSpacing();

                // Restores this part's row scroll if it was saved on unbind; otherwise scrolls to
                // the start so a recycled row does not keep the offset of another part.
                if (viewModel.SavedInnerLayoutManagerStates.ContainsKey(position))
                {
                    layoutManager.OnRestoreInstanceState(viewModel.SavedInnerLayoutManagerStates[position]);
                }
                else
                {
                    layoutManager.ScrollToPosition(0);
                }

                // Loaded content items reach this row through ContentItemsRangeLoaded; removing
                // first keeps a rebind from subscribing twice.
                participationPart.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
                participationPart.ContentItems.RangeLoaded += ContentItemsRangeLoaded;

                // Requests the next two parts ahead of scrolling; if a fling is settling they wait
                // on the stack and position + 2 is then loaded before position + 1.
                QueueLoadingAction(() => viewModel.Person.ParticipationParts.Load(position + 1));
                QueueLoadingAction(() => viewModel.Person.ParticipationParts.Load(position + 2));
            }
        }

        /// <summary>
        /// Undoes a bind: drops the row's innerAdapters entry and swaps in an empty adapter with
        /// the existing inner views removed and recycled. A part row also saves its inner scroll
        /// state and stops listening for its content item loads. The blank placeholder needs no
        /// cleanup.
        /// </summary>
        private void UnbindParticipationPart(RecyclerViewHolder viewHolder)
        {
            if (viewHolder.ItemViewType == Resource.Layout.view_person_header)
            {
                // The header sits at position 0, so this removes the links adapter stored under
                // key -1.
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition - 1))
                {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition - 1);
                }
                viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view_further_links).SwapAdapter(new RecyclerViewAdapter(0), true);
                viewHolder.GetView<MoreTextView>(Resource.Id.more_text_view_biography).MoreClicked -= BiographyClicked;
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_participation_part)
            {
                if (innerAdapters.ContainsKey(viewHolder.BindingAdapterPosition - 1))
                {
                    innerAdapters.Remove(viewHolder.BindingAdapterPosition - 1);
                }

                RecyclerView recyclerView = viewHolder.GetView<RecyclerView>(Resource.Id.recycler_view);
                // Saved under the part index so the same row restores its scroll on
                // the next bind; LoadPersonDetailsAsync clears these states when a new person
                // arrives.
                viewModel.SavedInnerLayoutManagerStates[viewHolder.BindingAdapterPosition - 1] = recyclerView.GetLayoutManager()!.OnSaveInstanceState()!;
                recyclerView.SwapAdapter(new RecyclerViewAdapter(0), true);

                // Checks that the part index is still inside the current list before reading it,
                // since Person may have been replaced by a reload since this row was bound.
                if (viewModel.Person?.ParticipationParts is not null && viewModel.Person.ParticipationParts.Count - 1 >= viewHolder.BindingAdapterPosition - 1)
                {
                    ParticipationPart? participationPart = viewModel.Person.ParticipationParts[viewHolder.BindingAdapterPosition - 1];
                    if (participationPart is not null)
                    {
                        participationPart.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
                    }
                }
            }
        }

        /// <summary>
        /// Outer list prefetch: header position 0 is dropped and the other positions shifted to
        /// part indexes. A missing part is loaded; a loaded part gets its first content items
        /// through Load(0).
        /// </summary>
        private void PrefetchParticipationParts(IEnumerable<int> positions)
        {
            positions = positions.Where(p => p != 0).Select(p => p - 1).ToList();

            foreach (int position in positions)
            {
                if (viewModel.Person.ParticipationParts[position] == null)
                {
                    QueueLoadingAction(() => viewModel.Person.ParticipationParts.Load(position));
                }
                else
                {
                    QueueLoadingAction(() => viewModel.Person.ParticipationParts[position].ContentItems.Load(0));
                }
            }
        }

        /// <summary>
        /// Only the thumbnail layout exists in inner rows. Its busy overlay shows without delay,
        /// darkened and with the small indicator, and the title under the image is made visible.
        /// </summary>
        private void InitializeContentItem(RecyclerViewHolder viewHolder, int viewResource)
        {
            if (viewResource == Resource.Layout.view_thumbnail)
            {
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_title);
                viewHolder.RegisterView<TextView>(Resource.Id.text_view_indicator_subtitle);
                viewHolder.RegisterView<FrameLayout>(Resource.Id.frame_layout_indicator);
                viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
                LoadingView loadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_action);
                loadingView.ProgressIndicatorDelay = TimeSpan.Zero;
                loadingView.DarkenBackground = true;
                loadingView.IsSmallProgressIndicator = true;

                viewHolder.RegisterView<TextView>(Resource.Id.text_view_outer_title).Visibility = ViewStates.Visible;
                return;
            }
        }

        /// <summary>
        /// Binds one thumbnail. The indexer gives null for an item that has not loaded yet, and the
        /// view is then cleared to a placeholder, which is replaced when ContentItemsRangeLoaded
        /// notifies this item.
        /// </summary>
        private void BindContentItem(ParticipationPart participationPart, RecyclerViewHolder viewHolder, int position)
        {
            IContentItem? contentItem = participationPart.ContentItems.ElementAt(position);
            int width = GetItemWidth();
            int height = GetItemHeight();

            // Size is set on every bind from the current width, so thumbnails match GetItemWidth
            // and GetItemHeight.
            viewHolder.ItemView.LayoutParameters = new RecyclerView.LayoutParams(width, height);

            TextView textViewOuterTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_outer_title);
            TextView textViewIndicatorTitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_title);
            TextView textViewIndicatorSubtitle = viewHolder.GetView<TextView>(Resource.Id.text_view_indicator_subtitle);
            FrameLayout frameLayoutIndicator = viewHolder.GetView<FrameLayout>(Resource.Id.frame_layout_indicator);
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            LoadingView loadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_action);

            if (contentItem == null)
            {
                frameLayoutIndicator.Visibility = ViewStates.Gone;
                textViewIndicatorTitle.Text = null;
                textViewIndicatorSubtitle.Text = null;
                textViewOuterTitle.Text = " ";
                loadingView.SetIsLoading(false, false);
                // Clears any image left on a recycled view by the item it showed before.
                imagingService.UnloadImage(this, imageView);
            }
            else
            {
                // A SymbolIndicator shows the indicator frame; a TextIndicator fills title and
                // subtitle, each hidden when blank; any other indicator hides both text lines.
                frameLayoutIndicator.Visibility = contentItem.Indicator is SymbolIndicator ? ViewStates.Visible : ViewStates.Gone;
                if (contentItem.Indicator is TextIndicator textIndicator)
                {
                    textViewIndicatorTitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Title) ? ViewStates.Visible : ViewStates.Gone;
                    textViewIndicatorTitle.Text = textIndicator.Title;
                    textViewIndicatorSubtitle.Visibility = !string.IsNullOrWhiteSpace(textIndicator.Subtitle) ? ViewStates.Visible : ViewStates.Gone;
                    textViewIndicatorSubtitle.Text = textIndicator.Subtitle;
                }
                else
                {
                    textViewIndicatorTitle.Visibility = ViewStates.Gone;
                    textViewIndicatorTitle.Text = null;
                    textViewIndicatorSubtitle.Visibility = ViewStates.Gone;
                    textViewIndicatorSubtitle.Text = null;
                }
                textViewOuterTitle.Text = contentItem.ShortTitle;
                // The overlay follows IsChangingState, so the single-item notify sent when a
                // watchlist change starts or ends turns it on or off.
                loadingView.SetIsLoading(contentItem.IsChangingState.GetValueOrDefault(), true);
                // The image is requested at the item's pixel size.
                imagingService.LoadImage(contentItem.ThumbnailImage, width, height, this, imageView, true);
            }
        }

        /// <summary>
        /// Releases the thumbnail image when an item view is unbound.
        /// </summary>
        private void UnbindContentItem(RecyclerViewHolder viewHolder)
        {
            ImageView imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
            imagingService.UnloadImage(this, imageView);
        }

        /// <summary>
        /// Only empty slots trigger a load; items already present are skipped.
        /// </summary>
        private void PrefetchContentItems(ParticipationPart participationPart, IEnumerable<int> positions)
        {
            foreach (int position in positions)
            {
                if (participationPart.ContentItems[position] == null)
                {
                    QueueLoadingAction(() => participationPart.ContentItems.Load(position));
                }
            }
        }

        /// <summary>
        /// BindingAdapterPosition is the item index within this part; a tap on a placeholder does
        /// nothing.
        /// </summary>
        private void ContentItemClicked(ParticipationPart participationPart, RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;
            IContentItem? contentItem = participationPart.ContentItems[position];

            if (contentItem == null)
            {
                return;
            }

            Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
        }

        /// <summary>
        /// Opens the item's context sheet. Returns false and shows nothing for a placeholder or for
        /// an item whose watchlist change is still running; returns true once the sheet is shown.
        /// </summary>
        private bool ContentItemLongClicked(ParticipationPart participationPart, RecyclerViewHolder viewHolder)
        {
            int position = viewHolder.BindingAdapterPosition;
            IContentItem? contentItem = participationPart.ContentItems[position];

            if (contentItem == null)
            {
                return false;
            }

            if (contentItem.IsChangingState.GetValueOrDefault())
            {
                return false;
            }

            BottomSheetDialog dialog = new BottomSheetDialog(Context!);
            dialog.Behavior.State = BottomSheetBehavior.StateExpanded;

            View bottomSheetLayout = LayoutInflater!.Inflate(Resource.Layout.view_context_bottom_sheet, null)!;

            View linearLayoutPlay = bottomSheetLayout.FindViewById<LinearLayout>(Resource.Id.linear_layout_play)!;
            linearLayoutPlay.Visibility = ViewStates.Visible;
            linearLayoutPlay.Click += (s, e) =>
            {
                dialog.Dismiss();
                // Play uses the same action as details but asks for a bundle with the extra true
                // argument.
                Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem, true));
            };
            bottomSheetLayout.FindViewById<TextView>(Resource.Id.text_view_play)!.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:PlayButton");

            View linearLayoutShowDetails = bottomSheetLayout.FindViewById<LinearLayout>(Resource.Id.linear_layout_show_details)!;
            linearLayoutShowDetails.Visibility = ViewStates.Visible;
            linearLayoutShowDetails.Click += (s, e) =>
            {
                dialog.Dismiss();
                Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(contentItem), navigationService.GetBundle(contentItem));
            };
            bottomSheetLayout.FindViewById<TextView>(Resource.Id.text_view_show_details)!.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:ShowDetailsButton");

            // CanChangeWatchlistState and IsOnWatchlist are read with .Value, so a loaded item
            // must have both set. Add and remove are exclusive: exactly one of them is shown,
            // chosen by IsOnWatchlist.
            if (contentItem.CanChangeWatchlistState!.Value)
            {
                LinearLayout linearLayoutAddToWatchlist = bottomSheetLayout.FindViewById<LinearLayout>(Resource.Id.linear_layout_add_to_watchlist)!;
                if (!contentItem.IsOnWatchlist!.Value)
                {
                    linearLayoutAddToWatchlist.Visibility = ViewStates.Visible;
                    linearLayoutAddToWatchlist.Click += (s, e) =>
                    {
                        dialog.Dismiss();
                        // Marks the item busy and redraws just that item so its overlay appears at
                        // once, before the service call starts.
                        contentItem.IsChangingState = true;
                        innerAdapters[viewModel.Person.ParticipationParts.IndexOf(participationPart)].NotifyChanged(participationPart.ContentItems.Count,
                            new Range(participationPart.ContentItems.IndexOf(contentItem), participationPart.ContentItems.IndexOf(contentItem)));
                        // The service call runs off the UI thread; its result comes back through
                        // the main looper.
                        Task.Run(async () => await AddToWatchlistAsync(participationPart, contentItem));
                    };
                    bottomSheetLayout.FindViewById<TextView>(Resource.Id.text_view_add_to_watchlist)!.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:AddToWatchlistButton");
                }

                LinearLayout linearLayoutRemoveFromWatchlist = bottomSheetLayout.FindViewById<LinearLayout>(Resource.Id.linear_layout_remove_from_watchlist)!;
                if (contentItem.IsOnWatchlist.Value)
                {
                    linearLayoutRemoveFromWatchlist.Visibility = ViewStates.Visible;
                    linearLayoutRemoveFromWatchlist.Click += (s, e) =>
                    {
                        dialog.Dismiss();
                        // Same busy marking and single-item redraw as for adding, before the
                        // removal runs off the UI thread.
                        contentItem.IsChangingState = true;
                        innerAdapters[viewModel.Person.ParticipationParts.IndexOf(participationPart)].NotifyChanged(participationPart.ContentItems.Count,
                            new Range(participationPart.ContentItems.IndexOf(contentItem), participationPart.ContentItems.IndexOf(contentItem)));
                        Task.Run(async () => await RemoveFromWatchlistAsync(participationPart, contentItem));
                    };
                    bottomSheetLayout.FindViewById<TextView>(Resource.Id.text_view_remove_from_watchlist)!.Text = localizationService.Get("Views:Dialog:ContentItemContextMenu:RemoveFromWatchlistButton");
                }
            }

            dialog.SetContentView(bottomSheetLayout);
            dialog.Show();
            return true;
        }

        /// <summary>
        /// Separators need no setup; link titles are tinted with the tenant highlight color.
        /// </summary>
        private void InitializeFurtherLink(RecyclerViewHolder viewHolder, int viewResource)
        {
            if (viewResource == Resource.Layout.view_horizontal_separator)
            {
                return;
            }

            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
        }

        /// <summary>
        /// Odd positions are separators. Even position p shows link p / 2; for example position 4
        /// is the third link.
        /// </summary>
        private void BindFurtherLink(RecyclerViewHolder viewHolder, int position)
        {
            if (position % 2 == 1)
            {
                return;
            }

            Link furtherLink = viewModel.Person.FurtherLinks.ElementAt(position / 2);

            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title).Text = furtherLink.Title;
        }

        /// <summary>
        /// Taps on separators, at odd positions, are ignored.
        /// </summary>
        private void FurtherLinkClicked(RecyclerViewHolder viewHolder)
        {

            if (viewHolder.BindingAdapterPosition % 2 == 1)
            {
                return;
            }

            Link furtherLink = viewModel.Person.FurtherLinks.ElementAt(viewHolder.BindingAdapterPosition / 2);

            // Web targets open in a custom tab whose toolbar uses the tenant highlight color; any
            // other target navigates inside the app.
            if (furtherLink.Target is UrlTarget urlTarget)
            {
                AndroidX.Browser.CustomTabs.CustomTabColorSchemeParams colorSchemeParams = new AndroidX.Browser.CustomTabs.CustomTabColorSchemeParams.Builder().SetToolbarColor(viewModel.Tenant.HighlightColor.ToColor()).Build();
                AndroidX.Browser.CustomTabs.CustomTabsIntent intent = new AndroidX.Browser.CustomTabs.CustomTabsIntent.Builder().SetDefaultColorSchemeParams(colorSchemeParams).Build();
                intent!.LaunchUrl(Activity!, global::Android.Net.Uri.Parse(urlTarget.Url)!);
                return;
            }

            Navigation.FindNavController(Activity!, Resource.Id.nav_host_fragment_root).TryNavigate(navigationService.GetActionId(furtherLink.Target), navigationService.GetBundle(furtherLink.Target, null));
        }

        /// <summary>
        /// Raised when a part's content items load. The sender is matched by reference to find its
        /// part, with null parts skipped, and the part's index is the innerAdapters key. The
        /// refresh is posted to the view; if the view is gone, View is null and nothing is posted.
        /// </summary>
        private void ContentItemsRangeLoaded(object? sender, Range e)
        {
            ParticipationPart? participationPart = viewModel!.Person.ParticipationParts.FirstOrDefault(p => p?.ContentItems == sender);
            if (participationPart is null)
            {
                return;
            }

            int position = viewModel.Person.ParticipationParts.IndexOf(participationPart);

            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                if (innerAdapters.ContainsKey(position))
                {
                    innerAdapters[position].NotifyChanged(participationPart.ContentItems.Count, e);
                }
            });
        }

        /// <summary>
        /// The outer adapter is one item longer than ParticipationParts because of the header, so
        /// both count and range are shifted by one. Example: parts 2 to 4 loading refresh outer
        /// rows 3 to 5.
        /// </summary>
        private void ParticipationPartsRangeLoaded(object? sender, Range e)
        {
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                adapter!.NotifyChanged(viewModel!.Person.ParticipationParts!.Count + 1, new Range(e.Start + 1, e.End + 1));
            });
        }

        /// <summary>
        /// Shows the loader and retries the load off the UI thread.
        /// </summary>
        private void RefreshClicked(object? sender, EventArgs e)
        {
            loadingView!.SetIsLoading(true);
            Task.Run(async () => await LoadPersonDetailsAsync());
        }

        /// <summary>
        /// Loads tenant and person; run through Task.Run from OnResume and the retry button. Before
        /// Person is replaced it unsubscribes from the old person's loaded parts and part list so
        /// their events stop reaching this fragment. Success redraws the whole list; NotFound shows
        /// the unavailable panel over an empty list; any other ServiceException shows an alert
        /// whose retry calls this method again.
        /// </summary>
        async Task LoadPersonDetailsAsync()
        {
            try
            {
                if (viewModel.IsInitialized)
                {
                    foreach (ParticipationPart participationPart in viewModel.Person.ParticipationParts.OfType<ParticipationPart>())
                    {
                        participationPart.ContentItems.RangeLoaded -= ContentItemsRangeLoaded;
                    }
                    viewModel.Person.ParticipationParts.RangeLoaded -= ParticipationPartsRangeLoaded;
                }

                // The tenant is fetched only once and kept for later reloads.
                if (viewModel.Tenant is null)
                {
                    viewModel.Tenant = await vodService.GetTenantAsync();
                }

                viewModel.Person = await vodService.Persons.GetPersonAsync(viewModel.IdOrUriId!);
                viewModel.SavedInnerLayoutManagerStates.Clear();
                viewModel.Person.ParticipationParts.RangeLoaded += ParticipationPartsRangeLoaded;
                // Set only after Person and its subscription are in place; OnCreateView, OnResume
                // and OnDestroyView read this flag before using Person.
                viewModel.IsInitialized = true;

                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    serviceUnavailableButton!.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    toolbar!.Title = viewModel.Person.Name;
                    adapter!.NotifyChanged(viewModel.Person.ParticipationParts!.Count + 1);
                    serviceUnavailableLinearLayout!.Visibility = ViewStates.Gone;
                    loadingView!.SetIsLoading(false, true);
                    // Reapplies the scroll handler so the toolbar title and elevation match the
                    // new content.
                    recyclerScrollListener!.Handler.Invoke();
                });
            }
            catch (ServiceException ex) when (ex.Kind == ServiceExceptionKind.NotFound)
            {
                viewModel.SavedInnerLayoutManagerStates.Clear();
                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    // Tenant is still null if the failure happened before it was first fetched.
                    if (viewModel.Tenant is not null)
                    {
                        serviceUnavailableButton!.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
                    }
                    // A count of 0 empties the list behind the unavailable panel.
                    adapter!.NotifyChanged(0);
                    serviceUnavailableLinearLayout!.Visibility = ViewStates.Visible;
                    loadingView!.SetIsLoading(false, true);
                });
            }
            catch (ServiceException ex)
            {
                View?.Post(() =>
                {
                    if (!IsResumed)
                    {
                        return;
                    }

                    // The alert carries the error and a retry callback that runs the whole load
                    // again.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, ex, () => LoadPersonDetailsAsync());
                });
            }
        }

        /// <summary>
        /// Resolves the services and the view model from the fragment arguments, then converts the
        /// fixed paddings to pixels.
        /// </summary>
        public override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            imagingService = this.GetService<ImagingService>();
            navigationService = this.GetService<NavigationService>();

            viewModel = this.GetViewModel<PersonViewModel>(Arguments!);

            horizontalFragmentPadding = (int)Resources!.DisplayMetrics!.DpToPx(20);
            verticalRowPadding = (int)Resources!.DisplayMetrics!.DpToPx(30);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View rootView = inflater.Inflate(Resource.Layout.fragment_person, container, false)!;

            toolbarFrameLayout = rootView.FindViewById<FrameLayout>(Resource.Id.frame_layout_toolbar)!;
            toolbar = rootView.FindViewById<Google.Android.Material.AppBar.MaterialToolbar>(Resource.Id.toolbar)!;
            // Person is null before the first load, leaving the title empty until
            // LoadPersonDetailsAsync sets it.
            toolbar.Title = viewModel.Person?.Name;
            toolbar.SetNavigationIcon(Resource.Drawable.abc_ic_ab_back_material);
            toolbar.NavigationClick += CloseClicked;
            toolbar.InflateMenu(Resource.Menu.menu_person);
            toolbar.SetBackgroundColor(global::Android.Graphics.Color.Transparent);
            // Hooks the cast button into the toolbar menu item.
            CastButtonFactory.SetUpMediaRouteButton(Context!, toolbar.Menu, Resource.Id.item_cast);

            loadingView = rootView.FindViewById<LoadingView>(Resource.Id.loading_view);
            // The main loader waits 1.5 seconds before showing progress, while thumbnail overlays
            // use no delay.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

            serviceUnavailableLinearLayout = rootView.FindViewById<LinearLayout>(Resource.Id.linear_layout_service_unavailable)!;
            serviceUnavailableLinearLayout.Visibility = ViewStates.Gone;
            serviceUnavailableTextView = rootView.FindViewById<TextView>(Resource.Id.text_view_service_unavailable);
            serviceUnavailableTextView!.Text = localizationService.Get("Views:Main:ServiceUnavailable:Title");
            serviceUnavailableButton = rootView.FindViewById<MaterialButton>(Resource.Id.button_service_unavailable);
            serviceUnavailableButton.Text = localizationService.Get("Views:Main:ServiceUnavailable:Button");
            serviceUnavailableButton.Click += RefreshClicked;

            recycledViewPool = new RecyclerView.RecycledViewPool();

            recyclerView = rootView.FindViewById<RecyclerView>(Resource.Id.recycler_view)!;
            recyclerView.HasFixedSize = true;
            // Over the first 40 dp of scrolling the title fades in and the toolbar elevation grows
            // from 0 to 4 dp; beyond that, or before the person has loaded, both are at full
            // value.
            recyclerScrollListener = new RecyclerScrollListener(() =>
            {
                global::Android.Graphics.Color color = this.GetColor(Resource.Color.text_primary);
                if (viewModel.IsInitialized)
                {
                    int scrollOffset = recyclerView.ComputeVerticalScrollOffset();
                    if (scrollOffset < Resources!.DisplayMetrics!.DpToPx(40))
                    {
                        // Example taking DpToPx(x) as x: offset 20 gives factor 0.5, so alpha 127
                        // and elevation 2.
                        double factor = (1.0 * scrollOffset / Resources!.DisplayMetrics!.DpToPx(40));
                        toolbarFrameLayout!.Elevation = (int)Resources.DisplayMetrics.DpToPx(factor * 4);
                        toolbar!.SetTitleTextColor(global::Android.Graphics.Color.Argb((int)(factor * 255), color.R, color.G, color.B));
                        return;
                    }
                }
                toolbar!.SetTitleTextColor(color);
                toolbarFrameLayout!.Elevation = (int)Resources!.DisplayMetrics!.DpToPx(4);
            });
            recyclerView.AddOnScrollListener(recyclerScrollListener);
            // Prefetch looks a quarter page ahead and loads parts or their first items;
            // ScrollStateHandler drains the loading stack.
            RecyclerLinearLayoutManager layoutManager = new RecyclerLinearLayoutManager(Activity!, (int)Orientation.Vertical)
            {
                ItemPrefetchEnabled = true,
                PrefetchPageFactor = 0.25,
                PrefetchHandler = (IEnumerable<int> positions) => PrefetchParticipationParts(positions),
                ScrollStateHandler = () => ExecuteLoadingActions()
            };
            recyclerView.SetLayoutManager(layoutManager);

            // The list stays empty until the person is loaded; after that it has one row per part
            // plus the header.
            int adapterItemCount = 0;
            if (viewModel.IsInitialized)
            {
                adapterItemCount = viewModel.Person.ParticipationParts!.Count + 1;
            }

            adapter = new RecyclerViewAdapter(adapterItemCount)
            {
                ViewResourceProvider = (int position) => GetParticipationPartViewResource(position),
                InitializationProvider = (RecyclerViewHolder viewHolder, int viewResource) => InitializeParticipationPart(viewHolder, viewResource),
                BindingProvider = (RecyclerViewHolder viewHolder, int position) => BindParticipationPart(viewHolder, position),
                UnbindingProvider = (RecyclerViewHolder viewHolder) => UnbindParticipationPart(viewHolder)
            };
            recyclerView.SetAdapter(adapter);
            // Removes an earlier decoration so it does not stack with the one added next.
            if (recyclerView.ItemDecorationCount > 0)
            {
                recyclerView.RemoveItemDecorationAt(0);
            }
            // Every row gets 30 dp below it except the last, at index Count. Example: 3 parts give
            // outer rows 0 to 3, and row 3 gets no spacing.
            recyclerView.AddItemDecoration(new SpaceItemDecoration() { VerticalSpaceProvider = (int position) => position != viewModel!.Person.ParticipationParts!.Count + 1 - 1 ? verticalRowPadding : 0 });
            recyclerView.SetItemAnimator(null);

            // Applies the initial title color and elevation before any scrolling.
            recyclerScrollListener.Handler.Invoke();

            if (viewModel.IsInitialized)
            {
                serviceUnavailableButton.SetTextColor(viewModel.Tenant.HighlightColor.ToColor());
            }

            return rootView;
        }

        /// <summary>
        /// Stops listening for part loads and disposes and nulls the view fields; posted callbacks
        /// rely on their IsResumed check since these fields are null afterwards.
        /// </summary>
        public override void OnDestroyView()
        {
            if (viewModel.IsInitialized)
            {
                viewModel.Person.ParticipationParts.RangeLoaded -= ParticipationPartsRangeLoaded;
            }

            if (serviceUnavailableButton is not null)
            {
                serviceUnavailableButton.Click -= RefreshClicked;
                serviceUnavailableButton.Dispose();
                serviceUnavailableButton = null;
            }

            if (serviceUnavailableTextView is not null)
            {
                serviceUnavailableTextView.Dispose();
                serviceUnavailableTextView = null;
            }

            if (serviceUnavailableLinearLayout is not null)
            {
                serviceUnavailableLinearLayout.Dispose();
                serviceUnavailableLinearLayout = null;
            }

            if (recycledViewPool is not null)
            {
                recycledViewPool.Dispose();
                recycledViewPool = null;
            }

            if (recyclerView is not null)
            {
                if (recyclerScrollListener is not null)
                {
                    recyclerView.RemoveOnScrollListener(recyclerScrollListener);
                    recyclerScrollListener.Dispose();
                    recyclerScrollListener = null;
                }

                // The layout manager is disposed and then detached before the adapter is cleared
                // and the list itself is disposed.
                recyclerView.GetLayoutManager()?.Dispose();
                recyclerView.SetLayoutManager(null);
                recyclerView.SetAdapter(null);
                recyclerView.Dispose();
                recyclerView = null;
            }

            if (adapter is not null)
            {
                adapter.Dispose();
                adapter = null;
            }

            if (loadingView is not null)
            {
                loadingView.Dispose();
                loadingView = null;
            }

            if (toolbar is not null)
            {
                toolbar.NavigationClick -= CloseClicked;
                toolbar.Dispose();
                toolbar = null;
            }

            if (toolbarFrameLayout is not null)
            {
                toolbarFrameLayout.Dispose();
                toolbarFrameLayout = null;
            }

            base.OnDestroyView();
            // Frees further view resources through the navigation service once the base view
            // teardown is done.
            navigationService.FreeViewResources();
        }

        public override void OnResume()
        {
            base.OnResume();
            navigationService.SetDayNightBar(this);

            // The activity event is sent without being awaited.
            _ = Task.Run(async () => await vodService.Events.SendActivityAsync());

            if (viewModel.IsInitialized)
            {
                // Already loaded: the list is rebuilt from the view model without fetching again;
                // removing before adding keeps a repeated resume from subscribing twice.
                navigationService.FreeAllViewResources();
                viewModel.Person.ParticipationParts.RangeLoaded -= ParticipationPartsRangeLoaded;
                viewModel.Person.ParticipationParts.RangeLoaded += ParticipationPartsRangeLoaded;
                adapter!.NotifyChanged(viewModel.Person.ParticipationParts.Count + 1);
                serviceUnavailableLinearLayout!.Visibility = ViewStates.Gone;
                loadingView!.SetIsLoading(false);
                recyclerScrollListener!.Handler.Invoke();
            }
            else
            {
                // First visit: shows the loader and starts the load off the UI thread.
                loadingView!.SetIsLoading(true);
                Task.Run(async () => await LoadPersonDetailsAsync());
            }
        }
    }
}
