/*
 * Shows an editable content filter as one scrolling list and hands the edited filter back to the
 * screen that opened it. OnResume starts loading the tenant on a worker thread. Once that
 * finishes, LoadItems turns the filter's available options into a flat list of Item row kinds. The
 * RecyclerViewAdapter then calls GetItemViewResource, InitializeItem, BindItem and UnbindItem with
 * positions into that list. Taps on option rows edit viewModel.Filter in place, while language,
 * country and date rows open picker screens and raise an IsSelecting flag that OnFragmentResult
 * reads when the picker's result arrives. The apply button posts the filter as a fragment result
 * keyed by the opener's ListenerInstanceId and navigates up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.CheckBox;
using Google.Android.Material.RadioButton;
using Google.Android.Material.TextField;
using AndroidX.Core.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Application;
using PrileFen.App.Android.Common.Services.Imaging;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services.Vod.Categories;
using PrileFen.App.Common.Services.Vod.Genres;
using PrileFen.App.Common.Services.Vod.Geography;
using PrileFen.App.Common.Services.Vod.Pages;
using PrileFen.App.Android.Common.ViewModels.Main;
using AndroidX.Navigation.Fragment;
using AndroidX.CoordinatorLayout.Widget;
using PrileFen.App.Android.Common.Views;
using AndroidX.Navigation;
using AndroidX.Lifecycle;
namespace PrileFen.App.Android.Common.Fragments.Main
{
    /// <summary>
    /// The fragment is its own fragment result listener. OnCreate registers this instance for three
    /// request keys built from viewModel.InstanceId, OnFragmentResult tells the results apart by
    /// comparing against those same keys, and OnDestroy clears them again.
    /// </summary>
    public class ContentFilterFragment : Fragment, IFragmentResultListener
    {
        /// <summary>
        /// Services are fetched once in OnCreate. vodService is used only to load the tenant, and
        /// navigationService both frees view resources and shows the retry alert when loading
        /// fails.
        /// </summary>
        private VodService vodService;
        private LocalizationService localizationService;
        private NavigationService navigationService;
        private ImagingService imagingService;
        
        /// <summary>
        /// View references are assigned in OnCreateView, then unsubscribed, disposed and set to
        /// null in OnDestroyView. The null checks there let teardown run even if a view was never
        /// created.
        /// </summary>
        private MaterialToolbar toolbar;
        private LoadingView loadingView;
        private RecyclerView recyclerView;
        private RecyclerLinearLayoutManager layoutManager;
        private RecyclerViewAdapter adapter;
        private MaterialButton applyButton;
        
        /// <summary>
        /// Obtained in OnCreate from the fragment Arguments. It carries the filter being edited,
        /// the tenant, the IsInitialized flag, the per-field IsSelecting flags, this screen's
        /// InstanceId and the opener's ListenerInstanceId.
        /// </summary>
        private ContentFilterViewModel viewModel;
        /// <summary>
        /// Row kinds in display order: entry i describes adapter position i. LoadItems replaces the
        /// whole list. It stays empty until the tenant has loaded, so the adapter shows no rows
        /// before then.
        /// </summary>
        private IEnumerable<ContentFilterFragment.Item> items;
        
        private void CloseClicked(object sender, EventArgs e)
        {
            // Leaves the screen without setting any fragment result, so the opener receives
            // nothing and edits made here are not handed back.
            var navController = AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root);
            navController.NavigateUp();
        }
        
        private void ApplyButtonClicked(object sender, EventArgs e)
        {
            var bundle = new Bundle();
            // The whole current filter goes into the bundle under the key "Filter". The opener
            // reads it back under that same key.
            bundle.SetValue("Filter", viewModel.Filter);

            // The request key is built from ListenerInstanceId, the opener's id, not from this
            // screen's own InstanceId. That lets the opener's listener for "<id>-FilterChanged"
            // pick the result up.
            Activity.SupportFragmentManager.SetFragmentResult($"{viewModel.ListenerInstanceId}-FilterChanged", bundle);

            var navController = AndroidX.Navigation.Navigation.FindNavController(Activity, Resource.Id.nav_host_fragment_root);
            navController.NavigateUp();
        }
        
        /// <summary>
        /// Handles a choice in the minimum age dropdown. Position 0 is the "all" entry that
        /// BindItem inserts ahead of the ages, so it clears the minimum. Any other position maps to
        /// an age in the available range. The method keeps the rule that the minimum never exceeds
        /// the maximum by raising the maximum when needed.
        /// </summary>
        private void MinimumAgeRatingAgeSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var filter = viewModel.Filter;

            if (e.Position == 0)
            {
                filter.MinimumAgeRating = null;
            }
            else
            {
                // The ages listed run from max(1, available minimum) up to max(1, available
                // maximum), and position p selects element p - 1. For example, with an available
                // range of 0 to 18 the list is 1..18, so position 5 gives age 5. With 6 to 18 the
                // list is 6..18, so position 1 gives 6.
                filter.MinimumAgeRating = Enumerable.Range(Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum), Math.Max(1, viewModel.Filter.AvailableAgeRating.Maximum) - Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum) + 1).ElementAt(e.Position - 1);
            }

            // A minimum above the current maximum is not allowed. For example, with maximum 12,
            // choosing minimum 16 also sets the maximum to 16. If either bound is null, nothing is
            // adjusted.
            if (filter.MinimumAgeRating != null && filter.MaximumAgeRating != null && filter.MaximumAgeRating < filter.MinimumAgeRating)
            {
                filter.MaximumAgeRating = filter.MinimumAgeRating;
                viewModel.Filter = filter;
                
                // The range handed to the adapter is just the single AgeRating row. Rebinding it
                // rewrites the maximum dropdown's text to the value it was just given. Without
                // that, the dropdown would still show the old maximum.
                adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(items.ToList().IndexOf(ContentFilterFragment.Item.AgeRating), items.ToList().IndexOf(ContentFilterFragment.Item.AgeRating)));
            }
            else
            {
                // No other field changed, so the row is not refreshed. The dropdown already shows
                // the text of the entry the user picked.
                viewModel.Filter = filter;
            }
        }

        /// <summary>
        /// Same logic as MinimumAgeRatingAgeSelected, wired to the dropdown's ItemClick event. A
        /// choice is applied whichever of the two events the dropdown raises. Keep both bodies in
        /// step when changing either one.
        /// </summary>
        private void MinimumAgeRatingAgeClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            var filter = viewModel.Filter;

            if (e.Position == 0)
            {
                filter.MinimumAgeRating = null;
            }
            else
            {
                filter.MinimumAgeRating = Enumerable.Range(Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum), Math.Max(1, viewModel.Filter.AvailableAgeRating.Maximum) - Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum) + 1).ElementAt(e.Position - 1);
            }

            if (filter.MinimumAgeRating != null && filter.MaximumAgeRating != null && filter.MaximumAgeRating < filter.MinimumAgeRating)
            {
                filter.MaximumAgeRating = filter.MinimumAgeRating;
                viewModel.Filter = filter;
                
                adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(items.ToList().IndexOf(ContentFilterFragment.Item.AgeRating), items.ToList().IndexOf(ContentFilterFragment.Item.AgeRating)));
            }
            else
            {
                viewModel.Filter = filter;
            }
        }
        
        /// <summary>
        /// Mirror of the minimum handler for the maximum dropdown. Position 0 clears the maximum,
        /// and other positions map through the same 1-based age range. When the new maximum falls
        /// below the minimum, the minimum is lowered to match.
        /// </summary>
        private void MaximumAgeRatingAgeSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            var filter = viewModel.Filter;

            if (e.Position == 0)
            {
                filter.MaximumAgeRating = null;
            }
            else
            {
                filter.MaximumAgeRating = Enumerable.Range(Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum), Math.Max(1, viewModel.Filter.AvailableAgeRating.Maximum) - Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum) + 1).ElementAt(e.Position - 1);
            }

            // For example, with minimum 16, choosing maximum 12 also lowers the minimum to 12. The
            // AgeRating row is then rebound so the minimum dropdown shows the new value.
            if (filter.MinimumAgeRating != null && filter.MaximumAgeRating != null && filter.MinimumAgeRating > filter.MaximumAgeRating)
            {
                filter.MinimumAgeRating = filter.MaximumAgeRating;
                viewModel.Filter = filter;
                
                adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(items.ToList().IndexOf(ContentFilterFragment.Item.AgeRating), items.ToList().IndexOf(ContentFilterFragment.Item.AgeRating)));
            }
            else
            {
                viewModel.Filter = filter;
            }
        }

        /// <summary>
        /// ItemClick counterpart of MaximumAgeRatingAgeSelected, with identical logic. Both
        /// handlers are attached and detached together in BindItem and UnbindItem.
        /// </summary>
        private void MaximumAgeRatingAgeClicked(object sender, AdapterView.ItemClickEventArgs e)
        {
            var filter = viewModel.Filter;

            if (e.Position == 0)
            {
                filter.MaximumAgeRating = null;
            }
            else
            {
                filter.MaximumAgeRating = Enumerable.Range(Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum), Math.Max(1, viewModel.Filter.AvailableAgeRating.Maximum) - Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum) + 1).ElementAt(e.Position - 1);
            }

            if (filter.MinimumAgeRating != null && filter.MaximumAgeRating != null && filter.MinimumAgeRating > filter.MaximumAgeRating)
            {
                filter.MinimumAgeRating = filter.MaximumAgeRating;
                viewModel.Filter = filter;
                
                adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(items.ToList().IndexOf(ContentFilterFragment.Item.AgeRating), items.ToList().IndexOf(ContentFilterFragment.Item.AgeRating)));
            }
            else
            {
                viewModel.Filter = filter;
            }
        }
        
        /// <summary>
        /// Clears the single-value field behind the row whose remove button was tapped. The button
        /// does not know its row, so the method walks up the view tree to find the row view. It
        /// then asks the RecyclerView for that row's holder and position.
        /// </summary>
        private void RemoveButtonClicked(object sender, EventArgs e)
        {
            var parent = (sender as Button).Parent;

            // The loop stops at the ancestor whose parent is the RecyclerView, which is the row's
            // item view. If no RecyclerView is found before the root, the loop ends and nothing
            // changes.
            while (parent.Parent != null)
            {
                if (parent.Parent is RecyclerView)
                {
                    // BindingAdapterPosition indexes items directly, because the adapter was built
                    // over the same list and nothing shifts positions between them.
                    var position = recyclerView.GetChildViewHolder(parent as View).BindingAdapterPosition;
                    var item = items.ElementAt(position);

                    var filter = viewModel.Filter;
                    
                    // Only the six picker-backed kinds have a remove button. Any other kind falls
                    // through the switch, leaving the filter as it was.
                    switch (item)
                    {
                        case Item.AudioLanguage:
                            filter.AudioLanguage = null;
                            break;
                        
                        case Item.AudioDescriptionLanguage:
                            filter.AudioDescriptionLanguage = null;
                            break;

                        case Item.SubtitleLanguage:
                            filter.SubtitleLanguage = null;
                            break;

                        case Item.ClosedCaptionLanguage:
                            filter.ClosedCaptionLanguage = null;
                            break;

                        case Item.ProductionCountry:
                            filter.ProductionCountry = null;
                            break;

                        case Item.Date:
                            filter.Date = null;
                            break;
                    }
                    
                    viewModel.Filter = filter;
                    
                    // Only the tapped row is rebound. It then shows the "not set" label in
                    // tertiary colour and hides its remove button.
                    adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(position, position));
                    
                    // Stops the upward walk once the row has been handled.
                    break;
                }

                parent = parent.Parent;
            }
        }
        
        /// <summary>
        /// Maps each row kind to its layout resource. UnbindItem compares a holder's ItemViewType
        /// with these same layout ids, so the layout id also serves as the view type. A new kind
        /// needs a case here or the default throws.
        /// </summary>
        private int GetItemViewResource(int position)
        {
            var item = items.ElementAt(position);

            switch (item)
            {
                case Item.Divider:
                    return Resource.Layout.view_list_item_divider;
                case Item.OrderHeader:
                case Item.TypesHeader:
                case Item.CategoriesHeader:
                case Item.GenresHeader:
                case Item.AudioLanguageHeader:
                case Item.AudioDescriptionLanguageHeader:
                case Item.SubtitleLanguageHeader:
                case Item.ClosedCaptionLanguageHeader:
                case Item.AgeRecommendationHeader:
                case Item.AgeRatingHeader:
                case Item.ProductionCountryHeader:
                case Item.DateHeader:
                    return Resource.Layout.view_list_item_header;
                case Item.Order:
                case Item.AgeRecommendationNone:
                case Item.AgeRecommendation:
                    return Resource.Layout.view_list_item_one_line_radio;
                case Item.Types:
                case Item.Categories:
                case Item.Genres:
                    return Resource.Layout.view_list_item_one_line_check;
                case Item.AudioLanguage:
                case Item.AudioDescriptionLanguage:
                case Item.SubtitleLanguage:
                case Item.ClosedCaptionLanguage:
                case Item.ProductionCountry:
                case Item.Date:
                    return Resource.Layout.view_list_item_one_line;
                case Item.AgeRating:
                    return Resource.Layout.view_list_item_age_range;
                default:
                    throw new NotSupportedException("This kind of item is not supported.");
            }
        }

        /// <summary>
        /// Runs once per newly created holder, keyed by layout. It registers the child views that
        /// BindItem and UnbindItem later fetch with GetView. A view used there but never registered
        /// here would not be found.
        /// </summary>
        private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
        {
            if (viewResource == Resource.Layout.view_list_item_header)
            {
                // Header, one-line and age-range layouts only need their children registered.
                // Their text, colours and handlers are set per row in BindItem.
                var textView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_header);
            }
            else if (viewResource == Resource.Layout.view_list_item_one_line_radio)
            {
                var radioButton = viewHolder.RegisterView<MaterialRadioButton>(Resource.Id.radio_button);
                // The radio tint comes from the tenant's highlight colour. viewModel.Tenant must
                // therefore be loaded before any holder is created, which holds because items stay
                // empty until IsInitialized.
                radioButton.ButtonTintList = viewModel.Tenant.HighlightColor.ToColorStateList();
            }
            else if (viewResource == Resource.Layout.view_list_item_one_line_check)
            {
                var checkBox = viewHolder.RegisterView<MaterialCheckBox>(Resource.Id.check_box);
                // Right-to-left layout direction swaps the check box and its label compared with
                // the default order. The tint again uses the tenant colour.
                checkBox.LayoutDirection = LayoutDirection.Rtl;
                checkBox.ButtonTintList = viewModel.Tenant.HighlightColor.ToColorStateList();

                var imageView = viewHolder.RegisterView<ImageView>(Resource.Id.image_view);
                // Images in check rows are tinted with the primary text colour. That includes
                // genre logos loaded in BindItem.
                ImageViewCompat.SetImageTintList(imageView, ColorStateList.ValueOf(this.GetColor(Resource.Color.text_primary)));
            }
            else if (viewResource == Resource.Layout.view_list_item_one_line)
            {
                var textView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
                var buttonRemove = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_remove);
            }
            else if (viewResource == Resource.Layout.view_list_item_age_range)
            {
                var dropdownMinimum = viewHolder.RegisterView<MaterialAutoCompleteTextView>(Resource.Id.auto_complete_text_view_minimum);
                var textView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_range_title);
                var dropdownMaximum = viewHolder.RegisterView<MaterialAutoCompleteTextView>(Resource.Id.auto_complete_text_view_maximum);
            }
        }

        /// <summary>
        /// Fills one holder for the row kind at the given position, reading straight from
        /// viewModel.Filter each time. Handlers are detached and re-attached on every bind, so a
        /// recycled holder ends up with exactly one subscription.
        /// </summary>
        private void BindItem(RecyclerViewHolder viewHolder, int position)
        {
            var item = items.ElementAt(position);

            switch (item)
            {
                case Item.OrderHeader:
                    var orderHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    orderHeaderTextView.Text = localizationService.Get("Views:ContentFilter:OrderLabel");
                    break;
                
                case Item.Order:
                    // Rows of a repeated kind are contiguous, so subtracting the index of the
                    // first such row gives the offset into the matching available list. For
                    // example, with rows [OrderHeader, Order, Order, Order, Divider], position 3
                    // gives offset 2, the third available order.
                    var orderIndex = position - items.ToList().IndexOf(ContentFilterFragment.Item.Order);
                    var order = viewModel.Filter.AvailableOrders.ElementAt(orderIndex);
                    var orderRadioButton = viewHolder.GetView<MaterialRadioButton>(Resource.Id.radio_button);
                    orderRadioButton.Text = localizationService.GetContentOrder(order);
                    // Each order radio button is checked or cleared on every bind. Recycled
                    // holders therefore never keep a stale checked state.
                    orderRadioButton.Checked = order == viewModel.Filter.Order;
                    
                    orderRadioButton.SetTextColor(this.GetColor(Resource.Color.text_primary));
                    break;
                
                case Item.TypesHeader:
                    var typesHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    typesHeaderTextView.Text = localizationService.Get("Views:ContentFilter:TypeLabel");
                    break;
                
                case Item.Types:
                    var typeIndex = position - items.ToList().IndexOf(ContentFilterFragment.Item.Types);
                    var type = viewModel.Filter.AvailableTypes.ElementAt(typeIndex);
                    var typeCheckBox = viewHolder.GetView<MaterialCheckBox>(Resource.Id.check_box);
                    typeCheckBox.Text = localizationService.GetContentType(type);
                    // Types are compared by equality through Contains. Categories and genres below
                    // are compared by Id instead.
                    typeCheckBox.Checked = viewModel.Filter.Types.Contains(type);
                    
                    var typeImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
                    typeImageView.Visibility = ViewStates.Gone;
                    break;
                
                case Item.CategoriesHeader:
                    var categoriesHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    categoriesHeaderTextView.Text = localizationService.Get("Views:ContentFilter:CategoryLabel");
                    break;
                
                case Item.Categories:
                    var categoryIndex = position - items.ToList().IndexOf(ContentFilterFragment.Item.Categories);
                    var category = viewModel.Filter.AvailableCategories.ElementAt(categoryIndex);
                    var categoryCheckBox = viewHolder.GetView<MaterialCheckBox>(Resource.Id.check_box);
                    categoryCheckBox.Text = category.Name;
                    // Matching on Id rather than on reference marks a category as selected even
                    // when the filter holds a different instance of the same category.
                    categoryCheckBox.Checked = viewModel.Filter.Categories.Any(c => c.Id == category.Id);
                    
                    var categoryImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
                    categoryImageView.Visibility = ViewStates.Gone;
                    break;
                
                case Item.GenresHeader:
                    var genresHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    genresHeaderTextView.Text = localizationService.Get("Views:ContentFilter:GenreLabel");
                    break;
                
                case Item.Genres:
                    var genreIndex = position - items.ToList().IndexOf(ContentFilterFragment.Item.Genres);
                    var genre = viewModel.Filter.AvailableGenres.ElementAt(genreIndex);
                    var genreCheckBox = viewHolder.GetView<MaterialCheckBox>(Resource.Id.check_box);
                    genreCheckBox.Text = genre.Name;
                    genreCheckBox.Checked = viewModel.Filter.Genres.Any(g => g.Id == genre.Id);
                    
                    var genreImageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
                    // Either every genre row shows an image view or none does. A genre without a
                    // logo still keeps the space when another genre has one, so all labels stay
                    // aligned.
                    genreImageView.Visibility = viewModel.Filter.AvailableGenres.Any(g => g.LogoImage != null) ? ViewStates.Visible : ViewStates.Gone;
                    // The logo is requested at 24 dp square, converted to pixels for the current
                    // display. UnbindItem releases it through the imaging service when the holder
                    // is unbound.
                    imagingService.LoadImage(genre.LogoImage, Resources.DisplayMetrics.DpToPx(24.0), Resources.DisplayMetrics.DpToPx(24.0), this, genreImageView, true);
                    break;
                
                case Item.AudioLanguageHeader:
                    var audioLanguageHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    audioLanguageHeaderTextView.Text = localizationService.Get("Views:ContentFilter:AudioLanguageLabel");
                    break;
                
                case Item.AudioLanguage:
                    var audioLanguageTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    var audioLanguageButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_remove);

                    // A set language shows its name in primary colour with a visible remove
                    // button. An unset one shows the "not set" label in tertiary colour with the
                    // button gone. The same pattern repeats for the other picker rows below.
                    if (viewModel.Filter.AudioLanguage != null)
                    {
                        audioLanguageTextView.Text = viewModel.Filter.AudioLanguage.Name;
                        audioLanguageButton.Visibility = ViewStates.Visible;
                        // Removing before adding keeps the click handler subscribed exactly once
                        // when the holder is rebound. Without the removal, each rebind would add
                        // another call to RemoveButtonClicked.
                        audioLanguageButton.Click -= RemoveButtonClicked;
                        audioLanguageButton.Click += RemoveButtonClicked;

                        audioLanguageTextView.SetTextColor(this.GetColor(Resource.Color.text_primary));
                    }
                    else
                    {
                        audioLanguageTextView.Text = localizationService.Get("Views:ContentFilter:NotSetLabel");
                        audioLanguageButton.Visibility = ViewStates.Gone;

                        audioLanguageTextView.SetTextColor(this.GetColor(Resource.Color.text_tertiary));
                    }
                    
                    break;
                
                case Item.AudioDescriptionLanguageHeader:
                    var audioDescriptionLanguageHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    audioDescriptionLanguageHeaderTextView.Text = localizationService.Get("Views:ContentFilter:AudioDescriptionLanguageLabel");
                    break;
                
                case Item.AudioDescriptionLanguage:
                    var audioDescriptionLanguageTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    var audioDescriptionLanguageButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_remove);
                    
                    if (viewModel.Filter.AudioDescriptionLanguage != null)
                    {
                        audioDescriptionLanguageTextView.Text = viewModel.Filter.AudioDescriptionLanguage.Name;
                        audioDescriptionLanguageButton.Visibility = ViewStates.Visible;
                        audioDescriptionLanguageButton.Click -= RemoveButtonClicked;
                        audioDescriptionLanguageButton.Click += RemoveButtonClicked;

                        audioDescriptionLanguageTextView.SetTextColor(this.GetColor(Resource.Color.text_primary));
                    }
                    else
                    {
                        audioDescriptionLanguageTextView.Text = localizationService.Get("Views:ContentFilter:NotSetLabel");
                        audioDescriptionLanguageButton.Visibility = ViewStates.Gone;
                        
                        audioDescriptionLanguageTextView.SetTextColor(this.GetColor(Resource.Color.text_tertiary));
                    }
                    
                    break;
                
                case Item.SubtitleLanguageHeader:
                    var subtitleLanguageHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    subtitleLanguageHeaderTextView.Text = localizationService.Get("Views:ContentFilter:SubtitleLanguageLabel");
                    break;
                
                case Item.SubtitleLanguage:
                    var subtitleLanguageTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    var subtitleLanguageButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_remove);

                    if (viewModel.Filter.SubtitleLanguage != null)
                    {
                        subtitleLanguageTextView.Text = viewModel.Filter.SubtitleLanguage.Name;
                        subtitleLanguageButton.Visibility = ViewStates.Visible;
                        subtitleLanguageButton.Click -= RemoveButtonClicked;
                        subtitleLanguageButton.Click += RemoveButtonClicked;

                        subtitleLanguageTextView.SetTextColor(this.GetColor(Resource.Color.text_primary));
                    }
                    else
                    {
                        subtitleLanguageTextView.Text = localizationService.Get("Views:ContentFilter:NotSetLabel");
                        subtitleLanguageButton.Visibility = ViewStates.Gone;

                        subtitleLanguageTextView.SetTextColor(this.GetColor(Resource.Color.text_tertiary));
                    }
                    
                    break;
                
                case Item.ClosedCaptionLanguageHeader:
                    var closedCaptionLanguageHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    closedCaptionLanguageHeaderTextView.Text = localizationService.Get("Views:ContentFilter:ClosedCaptionLanguageLabel");
                    break;
                
                case Item.ClosedCaptionLanguage:
                    var closedCaptionLanguageTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    var closedCaptionLanguageButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_remove);

                    if (viewModel.Filter.ClosedCaptionLanguage != null)
                    {
                        closedCaptionLanguageTextView.Text = viewModel.Filter.ClosedCaptionLanguage.Name;
                        closedCaptionLanguageButton.Visibility = ViewStates.Visible;
                        closedCaptionLanguageButton.Click -= RemoveButtonClicked;
                        closedCaptionLanguageButton.Click += RemoveButtonClicked;

                        closedCaptionLanguageTextView.SetTextColor(this.GetColor(Resource.Color.text_primary));
                    }
                    else
                    {
                        closedCaptionLanguageTextView.Text = localizationService.Get("Views:ContentFilter:NotSetLabel");
                        closedCaptionLanguageButton.Visibility = ViewStates.Gone;

                        closedCaptionLanguageTextView.SetTextColor(this.GetColor(Resource.Color.text_tertiary));
                    }
                    
                    break;
                
                case Item.AgeRecommendationHeader:
                    var ageRecommendationHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    // This header's text is the tenant's AgeRecommendationProvider value rather
                    // than a localized label.
                    ageRecommendationHeaderTextView.Text = viewModel.Tenant.AgeRecommendationProvider;
                    break;
                
                case Item.AgeRecommendationNone:
                    var ageRecommendationNoneRadioButton = viewHolder.GetView<MaterialRadioButton>(Resource.Id.radio_button);
                    ageRecommendationNoneRadioButton.Text = localizationService.Get("Views:ContentFilter:NotSetLabel");
                    // The "none" radio is checked exactly when the filter has no age
                    // recommendation. Its text stays tertiary, like the other "not set" labels.
                    ageRecommendationNoneRadioButton.Checked = viewModel.Filter.AgeRecommendation == null;
                    
                    ageRecommendationNoneRadioButton.SetTextColor(this.GetColor(Resource.Color.text_tertiary));
                    break;
                
                case Item.AgeRecommendation:
                    var recommendationIndex = position - items.ToList().IndexOf(ContentFilterFragment.Item.AgeRecommendation);
                    var recommendation = viewModel.Filter.AvailableAgeRecommendations.ElementAt(recommendationIndex);

                    var ageRecommendationRadioButton = viewHolder.GetView<MaterialRadioButton>(Resource.Id.radio_button);
                    ageRecommendationRadioButton.Text = localizationService.GetAgeRecommendationRange(recommendation);
                    // A recommendation counts as chosen when both its minimum and maximum equal
                    // the filter's values. Instance identity is not checked.
                    ageRecommendationRadioButton.Checked = viewModel.Filter.AgeRecommendation != null && viewModel.Filter.AgeRecommendation.Minimum == recommendation.Minimum && viewModel.Filter.AgeRecommendation.Maximum == recommendation.Maximum;
                    
                    ageRecommendationRadioButton.SetTextColor(this.GetColor(Resource.Color.text_primary));
                    break;
                
                case Item.AgeRatingHeader:
                    var ageRatingHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    ageRatingHeaderTextView.Text = localizationService.Get("Views:ContentFilter:AgeRatingLabel");
                    break;
                
                case Item.AgeRating:
                    var dropdownMinimum = viewHolder.GetView<MaterialAutoCompleteTextView>(Resource.Id.auto_complete_text_view_minimum);

                    // A null minimum is shown with the same "all" label that sits at position 0 of
                    // the dropdown list.
                    if (viewModel.Filter.MinimumAgeRating == null)
                    {
                        dropdownMinimum.Text = localizationService.Get("Views:ContentFilter:AgeRatingAllLabel");
                    }
                    else
                    {
                        dropdownMinimum.Text = localizationService.GetAge(viewModel.Filter.MinimumAgeRating.Value);
                    }

                    // Both the ItemSelected and ItemClick handlers are detached before being
                    // attached. This keeps exactly one of each on a rebound dropdown, including
                    // after the age handlers rebind this row themselves.
                    dropdownMinimum.ItemSelected -= MinimumAgeRatingAgeSelected;
                    dropdownMinimum.ItemClick -= MinimumAgeRatingAgeClicked;
                    dropdownMinimum.ItemSelected += MinimumAgeRatingAgeSelected;
                    dropdownMinimum.ItemClick += MinimumAgeRatingAgeClicked;
                    
                    // Builds the dropdown entries from the same 1-based range that the age
                    // handlers index into, then inserts the "all" label at position 0. For
                    // example, an available range of 0 to 3 gives entries ["all", 1, 2, 3].
                    var minimumAgeRatingArray = Enumerable.Range(Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum), Math.Max(1, viewModel.Filter.AvailableAgeRating.Maximum) - Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum) + 1).Select(x => new Java.Lang.String(localizationService.GetAge(x))).ToList();
                    minimumAgeRatingArray.Insert(0, new Java.Lang.String(localizationService.Get("Views:ContentFilter:AgeRatingAllLabel")));
                    // The adapter is replaced on every bind. The choices therefore always reflect
                    // the current AvailableAgeRating.
                    dropdownMinimum.Adapter = new ArrayAdapter(Context, Resource.Layout.view_autocomplete_list_item, minimumAgeRatingArray.ToArray());
                    
                    var ageRatingTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_range_title);
                    ageRatingTextView.Text = localizationService.Get("Views:ContentFilter:AgeRatingRangeLabel");
                    
                    var dropdownMaximum = viewHolder.GetView<MaterialAutoCompleteTextView>(Resource.Id.auto_complete_text_view_maximum);

                    if (viewModel.Filter.MaximumAgeRating == null)
                    {
                        dropdownMaximum.Text = localizationService.Get("Views:ContentFilter:AgeRatingAllLabel");
                    }
                    else
                    {
                        dropdownMaximum.Text = localizationService.GetAge(viewModel.Filter.MaximumAgeRating.Value);
                    }

                    dropdownMaximum.ItemSelected -= MaximumAgeRatingAgeSelected;
                    dropdownMaximum.ItemClick -= MaximumAgeRatingAgeClicked;
                    dropdownMaximum.ItemSelected += MaximumAgeRatingAgeSelected;
                    dropdownMaximum.ItemClick += MaximumAgeRatingAgeClicked;

                    // Identical list to the minimum dropdown, so the same positions map to the
                    // same ages in both handlers.
                    var maximumAgeRatingArray = Enumerable.Range(Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum), Math.Max(1, viewModel.Filter.AvailableAgeRating.Maximum) - Math.Max(1, viewModel.Filter.AvailableAgeRating.Minimum) + 1).Select(x => new Java.Lang.String(localizationService.GetAge(x))).ToList();
                    maximumAgeRatingArray.Insert(0, new Java.Lang.String(localizationService.Get("Views:ContentFilter:AgeRatingAllLabel")));
                    dropdownMaximum.Adapter = new ArrayAdapter(Context, Resource.Layout.view_autocomplete_list_item, maximumAgeRatingArray.ToArray());
                    break;
                
                case Item.ProductionCountryHeader:
                    var productionCountryHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    productionCountryHeaderTextView.Text = localizationService.Get("Views:ContentFilter:ProductionCountryLabel");
                    break;
                
                case Item.ProductionCountry:
                    var productionCountryTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    var productionCountryButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_remove);

                    if (viewModel.Filter.ProductionCountry != null)
                    {
                        productionCountryTextView.Text = viewModel.Filter.ProductionCountry.Name;
                        productionCountryButton.Visibility = ViewStates.Visible;
                        productionCountryButton.Click -= RemoveButtonClicked;
                        productionCountryButton.Click += RemoveButtonClicked;

                        productionCountryTextView.SetTextColor(this.GetColor(Resource.Color.text_primary));
                    }
                    else
                    {
                        productionCountryTextView.Text = localizationService.Get("Views:ContentFilter:NotSetLabel");
                        productionCountryButton.Visibility = ViewStates.Gone;

                        productionCountryTextView.SetTextColor(this.GetColor(Resource.Color.text_tertiary));
                    }
                    
                    break;
                
                case Item.DateHeader:
                    var dateHeaderTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_header);
                    dateHeaderTextView.Text = localizationService.Get("Views:ContentFilter:DateLabel");
                    break;
                
                case Item.Date:
                    var dateTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title);
                    var dateButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_remove);

                    if (viewModel.Filter.Date != null)
                    {
                        // Date ranges show their Title rather than a Name.
                        dateTextView.Text = viewModel.Filter.Date.Title;
                        dateButton.Visibility = ViewStates.Visible;
                        dateButton.Click -= RemoveButtonClicked;
                        dateButton.Click += RemoveButtonClicked;

                        dateTextView.SetTextColor(this.GetColor(Resource.Color.text_primary));
                    }
                    else
                    {
                        dateTextView.Text = localizationService.Get("Views:ContentFilter:NotSetLabel");
                        dateButton.Visibility = ViewStates.Gone;

                        dateTextView.SetTextColor(this.GetColor(Resource.Color.text_tertiary));
                    }
                    
                    break;
            }
        }
        
        /// <summary>
        /// Undoes the per-bind work for the holder's layout. It releases the image in check rows
        /// and detaches the remove button's click handler. It also detaches all four age-dropdown
        /// handlers. Header and radio layouts hold nothing to release.
        /// </summary>
        private void UnbindItem(RecyclerViewHolder viewHolder)
        {
            if (viewHolder.ItemViewType == Resource.Layout.view_list_item_one_line_check)
            {
                var imageView = viewHolder.GetView<ImageView>(Resource.Id.image_view);
                imagingService.UnloadImage(this, imageView);
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_list_item_one_line)
            {
                var buttonRemove = viewHolder.GetView<MaterialButton>(Resource.Id.button_remove);
                buttonRemove.Click -= RemoveButtonClicked;
            }
            else if (viewHolder.ItemViewType == Resource.Layout.view_list_item_age_range)
            {
                var dropdownMinimum = viewHolder.GetView<MaterialAutoCompleteTextView>(Resource.Id.auto_complete_text_view_minimum);
                dropdownMinimum.ItemSelected -= MinimumAgeRatingAgeSelected;
                dropdownMinimum.ItemClick -= MinimumAgeRatingAgeClicked;

                var dropdownMaximum = viewHolder.GetView<MaterialAutoCompleteTextView>(Resource.Id.auto_complete_text_view_maximum);
                dropdownMaximum.ItemSelected -= MaximumAgeRatingAgeSelected;
                dropdownMaximum.ItemClick -= MaximumAgeRatingAgeClicked;
            }
        }

        /// <summary>
        /// Handles taps on whole rows. Selection-style rows update the filter in place. Picker rows
        /// open another screen and wait for a fragment result.
        /// </summary>
        /// <summary>Lowers every IsSelecting flag, so no picker result is applied to its field.</summary>
        private void ClearSelectingFlags()
        {
            viewModel.IsSelectingAudioLanguage = false;
            viewModel.IsSelectingSubtitleLanguage = false;
            viewModel.IsSelectingAudioDescriptionLanguage = false;
            viewModel.IsSelectingClosedCaptionLanguage = false;
            viewModel.IsSelectingProductionCountry = false;
            viewModel.IsSelectingDate = false;
        }

        private void ItemClicked(RecyclerViewHolder viewHolder)
        {
            // The holder's current adapter position is read at tap time and indexes items
            // directly.
            var item = items.ElementAt(viewHolder.BindingAdapterPosition);
            var filter = viewModel.Filter;

            // A picker closed without a result leaves its flag raised, so all flags are cleared
            // before the tapped row raises its own.
            ClearSelectingFlags();

            switch (item)
            {
                case Item.Order:
                    // Offset from the first Order row selects the tapped entry in AvailableOrders,
                    // the same arithmetic BindItem uses.
                    var orderIndex = viewHolder.BindingAdapterPosition - items.ToList().IndexOf(ContentFilterFragment.Item.Order);
                    var order = viewModel.Filter.AvailableOrders.ElementAt(orderIndex);

                    filter.Order = order;

                    viewModel.Filter = filter;

                    // The range spans every Order row, from the first to the last. The newly
                    // chosen button is checked and the previously chosen one is cleared, since all
                    // of them are rebound against the new Order.
                    adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(items.ToList().IndexOf(ContentFilterFragment.Item.Order), items.ToList().LastIndexOf(ContentFilterFragment.Item.Order)));
                    break;
                
                case Item.Types:
                    var typeIndex = viewHolder.BindingAdapterPosition - items.ToList().IndexOf(ContentFilterFragment.Item.Types);
                    var type = viewModel.Filter.AvailableTypes.ElementAt(typeIndex);

                    // Toggles the type. If it is present it is filtered out, otherwise it is
                    // appended, and in both cases a new list is assigned. Only the tapped row is
                    // rebound because check boxes are independent.
                    if (filter.Types.Contains(type))
                    {
                        filter.Types = filter.Types.Where(t => t != type).ToList();
                    }
                    else
                    {
                        filter.Types = filter.Types.Concat(new List<ContentType>() { type }).ToList();
                    }
                    
                    viewModel.Filter = filter;

                    adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(viewHolder.BindingAdapterPosition, viewHolder.BindingAdapterPosition));
                    break;
                
                case Item.Categories:
                    var categoryIndex = viewHolder.BindingAdapterPosition - items.ToList().IndexOf(ContentFilterFragment.Item.Categories);
                    var category = viewModel.Filter.AvailableCategories.ElementAt(categoryIndex);

                    // Categories toggle by Id, so removing one also drops any other entry with
                    // that Id.
                    if (filter.Categories.Any(c => c.Id == category.Id))
                    {
                        filter.Categories = filter.Categories.Where(c => c.Id != category.Id).ToList();
                    }
                    else
                    {
                        filter.Categories = filter.Categories.Concat(new List<Category>() { category }).ToList();
                    }
                    
                    viewModel.Filter = filter;

                    adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(viewHolder.BindingAdapterPosition, viewHolder.BindingAdapterPosition));
                    break;
                
                case Item.Genres:
                    var genreIndex = viewHolder.BindingAdapterPosition - items.ToList().IndexOf(ContentFilterFragment.Item.Genres);
                    var genre = viewModel.Filter.AvailableGenres.ElementAt(genreIndex);

                    if (filter.Genres.Any(g => g.Id == genre.Id))
                    {
                        filter.Genres = filter.Genres.Where(g => g.Id != genre.Id).ToList();
                    }
                    else
                    {
                        filter.Genres = filter.Genres.Concat(new List<Genre>() { genre }).ToList();
                    }
                    
                    viewModel.Filter = filter;

                    adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(viewHolder.BindingAdapterPosition, viewHolder.BindingAdapterPosition));
                    break;
                
                case Item.AudioLanguage:
                    // The flag has to be raised before navigating. OnFragmentResult later uses it
                    // to decide which of the four language fields the picked language belongs to,
                    // because all four share the LanguageSelected key.
                    viewModel.IsSelectingAudioLanguage = true;
                    
                    var languageArgumentsAudioLanguage = new Bundle();
                    // The picker receives this screen's own InstanceId as its ListenerInstanceId.
                    // Its result key is then expected to match the "<InstanceId>-LanguageSelected"
                    // listener registered in OnCreate.
                    languageArgumentsAudioLanguage.SetValue("ListenerInstanceId", viewModel.InstanceId);
                    // Each language row hands the picker its own available list. A returned id is
                    // looked up in that same list afterwards.
                    languageArgumentsAudioLanguage.SetValue("AvailableLanguages", viewModel.Filter.AvailableAudioLanguages);

                    NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_content_filter_to_select_language, languageArgumentsAudioLanguage);
                    break;
                
                case Item.AudioDescriptionLanguage:
                    viewModel.IsSelectingAudioDescriptionLanguage = true;
                    
                    var languageArgumentsAudioDescriptionLanguage = new Bundle();
                    languageArgumentsAudioDescriptionLanguage.SetValue("ListenerInstanceId", viewModel.InstanceId);
                    languageArgumentsAudioDescriptionLanguage.SetValue("AvailableLanguages", viewModel.Filter.AvailableAudioDescriptionLanguages);

                    NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_content_filter_to_select_language, languageArgumentsAudioDescriptionLanguage);
                    break;
                
                case Item.SubtitleLanguage:
                    viewModel.IsSelectingSubtitleLanguage = true;
                    
                    var languageArgumentsSubtitleLanguage = new Bundle();
                    languageArgumentsSubtitleLanguage.SetValue("ListenerInstanceId", viewModel.InstanceId);
                    languageArgumentsSubtitleLanguage.SetValue("AvailableLanguages", viewModel.Filter.AvailableSubtitleLanguages);

                    NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_content_filter_to_select_language, languageArgumentsSubtitleLanguage);
                    break;
                
                case Item.ClosedCaptionLanguage:
                    viewModel.IsSelectingClosedCaptionLanguage = true;
                    
                    var languageArgumentsClosedCaptionLanguage = new Bundle();
                    languageArgumentsClosedCaptionLanguage.SetValue("ListenerInstanceId", viewModel.InstanceId);
                    languageArgumentsClosedCaptionLanguage.SetValue("AvailableLanguages", viewModel.Filter.AvailableClosedCaptionLanguages);

                    NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_content_filter_to_select_language, languageArgumentsClosedCaptionLanguage);
                    break;
                
                case Item.AgeRecommendationNone:
                    filter.AgeRecommendation = null;
                    
                    viewModel.Filter = filter;
                    
                    // The range starts one row before the first AgeRecommendation row, which is
                    // the AgeRecommendationNone row, and ends at the last one. The whole radio
                    // group is rebound so only one button stays checked.
                    adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(items.ToList().IndexOf(ContentFilterFragment.Item.AgeRecommendation) - 1, items.ToList().LastIndexOf(ContentFilterFragment.Item.AgeRecommendation)));
                    break;
                
                case Item.AgeRecommendation:
                    var recommendationIndex = viewHolder.BindingAdapterPosition - items.ToList().IndexOf(ContentFilterFragment.Item.AgeRecommendation);
                    var recommendation = viewModel.Filter.AvailableAgeRecommendations.ElementAt(recommendationIndex);
                    
                    filter.AgeRecommendation = recommendation;
                    
                    viewModel.Filter = filter;
                    
                    adapter.NotifyChanged(items.Count(), new App.Common.Services.Range(items.ToList().IndexOf(ContentFilterFragment.Item.AgeRecommendation) - 1, items.ToList().LastIndexOf(ContentFilterFragment.Item.AgeRecommendation)));
                    break;
                
                case Item.ProductionCountry:
                    viewModel.IsSelectingProductionCountry = true;
                    
                    var countryArgumentsProductionCountry = new Bundle();
                    countryArgumentsProductionCountry.SetValue("ListenerInstanceId", viewModel.InstanceId);
                    // Country and date pickers follow the same pattern as the language rows: raise
                    // the flag, pass the own InstanceId and the choices, then navigate.
                    countryArgumentsProductionCountry.SetValue("AvailableCountries", viewModel.Filter.AvailableProductionCountries);

                    NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_content_filter_to_select_country, countryArgumentsProductionCountry);
                    break;
                
                case Item.Date:
                    viewModel.IsSelectingDate = true;
                    
                    var dateArgumentsDate = new Bundle();
                    dateArgumentsDate.SetValue("ListenerInstanceId", viewModel.InstanceId);
                    dateArgumentsDate.SetValue("AvailableDateRanges", viewModel.Filter.AvailableDates);

                    NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_content_filter_to_select_date_range, dateArgumentsDate);
                    break;
            }
        }
        
        /// <summary>
        /// Resolves the services and the view model, then registers for the three picker results.
        /// This happens in OnCreate rather than OnCreateView so that results can still be delivered
        /// while the view is torn down during navigation to a picker.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            vodService = this.GetService<VodService>();
            localizationService = this.GetService<LocalizationService>();
            navigationService = this.GetService<NavigationService>();
            imagingService = this.GetService<ImagingService>();

            // The view model comes from the fragment Arguments. It holds InstanceId, which every
            // result key below is built from.
            viewModel = this.GetViewModel<ContentFilterViewModel>(Arguments);
            
            // Listeners go on the activity's fragment manager with this fragment as lifecycle
            // owner. The picker screens therefore need to publish their results on that same
            // manager.
            Activity.SupportFragmentManager.SetFragmentResultListener($"{viewModel.InstanceId}-LanguageSelected", this, this);
            Activity.SupportFragmentManager.SetFragmentResultListener($"{viewModel.InstanceId}-CountrySelected", this, this);
            Activity.SupportFragmentManager.SetFragmentResultListener($"{viewModel.InstanceId}-DateRangeSelected", this, this);
        }

        public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            // Items must exist before the adapter is created, because the adapter is sized from
            // items.Count(). Before the tenant has loaded this yields an empty list.
            LoadItems();
            
            var view = inflater.Inflate(Resource.Layout.fragment_content_filter, container, false);

            loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
            // The progress indicator only appears if loading lasts longer than 1.5 seconds.
            loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);
            
            toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
            toolbar.Title = localizationService.Get("Views:ContentFilter:TabHeader");
            toolbar.NavigationClick += CloseClicked;
            
            recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
            recyclerView.HasFixedSize = true;
            layoutManager = new RecyclerLinearLayoutManager(Activity, RecyclerView.Vertical);
            // Prefetch is turned off in the layout manager.
            layoutManager.ItemPrefetchEnabled = false;
            recyclerView.SetLayoutManager(layoutManager);

            // The adapter is built from callbacks into this fragment rather than a data list.
            // Every lookup therefore goes through items and viewModel at the moment the adapter
            // asks.
            adapter = new RecyclerViewAdapter(items.Count())
            {
                ViewResourceProvider = position => GetItemViewResource(position),
                InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
                BindingProvider = (viewHolder, position) => BindItem(viewHolder, position),
                UnbindingProvider = viewHolder => UnbindItem(viewHolder),
                ClickedHandler = viewHolder => ItemClicked(viewHolder)
            };
            
            recyclerView.SetAdapter(adapter);
            
            applyButton = view.FindViewById<MaterialButton>(Resource.Id.button_apply);
            applyButton.Text = localizationService.Get("Views:ContentFilter:ApplyButton");
            applyButton.Click += ApplyButtonClicked;
            
            // On a first creation the tenant is not loaded yet, so the tint is applied later in
            // OnResume or LoadTenantAsync.
            if (viewModel.IsInitialized)
            {
                applyButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToColorStateList();
            }

            return view;
        }
        
        /// <summary>
        /// Detaches handlers and disposes views in turn, setting each field to null. Late callbacks
        /// and repeated teardown then find nothing to touch.
        /// </summary>
        public override void OnDestroyView()
        {
            if (applyButton != null)
            {
                applyButton.Click -= ApplyButtonClicked;
                applyButton.Dispose();
                applyButton = null;
            }
            
            if (recyclerView != null)
            {
                // The layout manager and adapter are detached from the RecyclerView before they
                // are disposed.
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

            if (layoutManager != null)
            {
                layoutManager.Dispose();
                layoutManager = null;
            }

            if (loadingView != null)
            {
                loadingView.Dispose();
                loadingView = null;
            }

            if (toolbar != null)
            {
                toolbar.NavigationClick -= CloseClicked;
                toolbar.Dispose();
                toolbar = null;
            }

            base.OnDestroyView();

            // The navigation service is told to free view resources only after the base teardown
            // has run.
            navigationService.FreeViewResources();
        }
        
        /// <summary>
        /// The first resume starts loading the tenant. Later resumes, for example returning from a
        /// picker, only rebuild and rebind rows so that changes made meanwhile are shown.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();
            
            if (viewModel.IsInitialized)
            {
                // Rows are rebuilt from the current filter and the whole list is refreshed. Edits
                // made while another screen was shown, such as picker results, then appear.
                navigationService.FreeAllViewResources();
                LoadItems();
                applyButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToColorStateList();
                adapter.NotifyChanged(items.Count());
                // Hides the loading view with no animation, since the rows are already in place.
                loadingView.SetIsLoading(false, false);
            }
            else
            {
                // The loading view is shown without animation while the tenant loads.
                loadingView.SetIsLoading(true, false);
                
                // The load runs on a thread-pool thread. LoadTenantAsync posts its UI work back
                // through View.Post.
                Task.Run(async () =>
                {
                    await LoadTenantAsync();
                });
            }
        }

        public override void OnDestroy()
        {
            // Clears the same three keys OnCreate registered. A later instance with another
            // InstanceId is unaffected.
            Activity.SupportFragmentManager.ClearFragmentResultListener($"{viewModel.InstanceId}-LanguageSelected");
            Activity.SupportFragmentManager.ClearFragmentResultListener($"{viewModel.InstanceId}-CountrySelected");
            Activity.SupportFragmentManager.ClearFragmentResultListener($"{viewModel.InstanceId}-DateRangeSelected");

            base.OnDestroy();
        }

        /// <summary>
        /// Applies a picker result to the filter. The key selects the kind of result and the
        /// IsSelecting flags select the field. An id that is not found in the field's available
        /// list makes FirstOrDefault return null, which clears that field.
        /// </summary>
        public void OnFragmentResult(string requestKey, Bundle bundle)
        {
            if (requestKey == $"{viewModel.InstanceId}-LanguageSelected")
            {
                var languageId = bundle.GetValue<string>("LanguageId");
                var filter = viewModel.Filter;

                // The checks are independent. If several flags were raised, the same language id
                // would be looked up for each flagged field. ItemClicked clears all flags before
                // raising one, so normally only one is set.
                if (viewModel.IsSelectingAudioLanguage)
                {
                    filter.AudioLanguage = filter.AvailableAudioLanguages.FirstOrDefault(l => l.Id == languageId);
                }

                if (viewModel.IsSelectingSubtitleLanguage)
                {
                    filter.SubtitleLanguage = filter.AvailableSubtitleLanguages.FirstOrDefault(l => l.Id == languageId);
                }

                if (viewModel.IsSelectingAudioDescriptionLanguage)
                {
                    filter.AudioDescriptionLanguage = filter.AvailableAudioDescriptionLanguages.FirstOrDefault(l => l.Id == languageId);
                }

                if (viewModel.IsSelectingClosedCaptionLanguage)
                {
                    filter.ClosedCaptionLanguage = filter.AvailableClosedCaptionLanguages.FirstOrDefault(l => l.Id == languageId);
                }
                
                viewModel.Filter = filter;

                // Flags are lowered after applying, so a repeated or late result on the same key
                // changes no field.
                ClearSelectingFlags();

                // Before the tenant has loaded there are no rows to refresh. The filter is still
                // updated and shows once the rows are built.
                if (viewModel.IsInitialized)
                {
                    adapter.NotifyChanged(items.Count());
                }
            }
            else if (requestKey == $"{viewModel.InstanceId}-CountrySelected")
            {
                var countryId = bundle.GetValue<string>("CountryId");
                var filter = viewModel.Filter;

                if (viewModel.IsSelectingProductionCountry)
                {
                    filter.ProductionCountry = filter.AvailableProductionCountries.FirstOrDefault(c => c.Id == countryId);
                }
                
                viewModel.Filter = filter;

                ClearSelectingFlags();
                
                if (viewModel.IsInitialized)
                {
                    adapter.NotifyChanged(items.Count());
                }
            }
            else if (requestKey == $"{viewModel.InstanceId}-DateRangeSelected")
            {
                // Date ranges are returned as a start and end year pair and matched against
                // AvailableDates on both values. A pair with no match clears the date.
                var startYear = bundle.GetValue<int>("StartYear");
                var endYear = bundle.GetValue<int>("EndYear");
                var filter = viewModel.Filter;

                if (viewModel.IsSelectingDate)
                {
                    filter.Date = filter.AvailableDates.FirstOrDefault(d => d.StartYear == startYear && d.EndYear == endYear);
                }
                
                viewModel.Filter = filter;

                ClearSelectingFlags();
                
                if (viewModel.IsInitialized)
                {
                    adapter.NotifyChanged(items.Count());
                }
            }
        }

        /// <summary>
        /// Loads the tenant and, on the first success, marks the view model initialized and posts
        /// row building to the UI thread. A ServiceException posts an alert whose retry action
        /// calls this method again, so retries repeat until a load succeeds or the user leaves.
        /// </summary>
        private async Task LoadTenantAsync()
        {
            try
            {
                // Runs off the UI thread. Only the view model is touched here, and all view work
                // is posted below.
                viewModel.Tenant = await vodService.GetTenantAsync();
                
                // IsInitialized is set only once. A later successful retry replaces Tenant without
                // posting the row build again.
                if (!viewModel.IsInitialized)
                {
                    viewModel.IsInitialized = true;
                    View?.Post(new Action(delegate()
                    {
                        // If the fragment is not resumed, the post does nothing. The next OnResume
                        // sees IsInitialized and builds the rows itself, so no update is lost.
                        if (!IsResumed)
                        {
                            return;
                        }
                        
                        LoadItems();

                        applyButton.SupportBackgroundTintList = viewModel.Tenant.HighlightColor.ToColorStateList();
                        
                        adapter.NotifyChanged(items.Count());
                        // The second argument differs from the calls in OnResume. Here it is true
                        // after a real load, while OnResume passes false.
                        loadingView.SetIsLoading(false, true);
                    }));
                }
            }
            catch (ServiceException e)
            {
                View?.Post(new Action(delegate ()
                {
                    if (!IsResumed)
                    {
                        return;
                    }
                    
                    // Tenant may still be null on a failed first load, so the highlight colour is
                    // passed through a null-conditional access.
                    navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, async () =>
                    {
                        await LoadTenantAsync();
                    });
                }));
            }
        }
        
        /// <summary>
        /// Builds the row list from the filter's available options, section by section in a fixed
        /// order. Each section is a header, its rows and a trailing divider. The divider after the
        /// last section is dropped. Before initialization the list is empty.
        /// </summary>
        private void LoadItems()
        {
            var newItems = new List<ContentFilterFragment.Item>();

            if (!viewModel.IsInitialized)
            {
                items = newItems;
                return;
            }
            
            // The order section appears only when there is a real choice, meaning more than one
            // order, and a current order is set.
            if (viewModel.Filter.AvailableOrders.Count() > 1)
            {
                if (viewModel.Filter.Order != null)
                {
                    newItems.Add(ContentFilterFragment.Item.OrderHeader);
                    newItems.AddRange(viewModel.Filter.AvailableOrders.Select(x => ContentFilterFragment.Item.Order).ToList());
                    newItems.Add(ContentFilterFragment.Item.Divider);
                }
            }
            
            // Types likewise need at least two options. Categories, genres, languages,
            // recommendations, countries and dates need at least one.
            if (viewModel.Filter.AvailableTypes.Count() > 1)
            {
                newItems.Add(ContentFilterFragment.Item.TypesHeader);
                newItems.AddRange(viewModel.Filter.AvailableTypes.Select(x => ContentFilterFragment.Item.Types).ToList());
                newItems.Add(ContentFilterFragment.Item.Divider);
            }

            if (viewModel.Filter.AvailableCategories.Count() > 0)
            {
                newItems.Add(ContentFilterFragment.Item.CategoriesHeader);
                newItems.AddRange(viewModel.Filter.AvailableCategories.Select(x => ContentFilterFragment.Item.Categories).ToList());
                newItems.Add(ContentFilterFragment.Item.Divider);
            }
            
            if (viewModel.Filter.AvailableGenres.Count() > 0)
            {
                newItems.Add(ContentFilterFragment.Item.GenresHeader);
                newItems.AddRange(viewModel.Filter.AvailableGenres.Select(x => ContentFilterFragment.Item.Genres).ToList());
                newItems.Add(ContentFilterFragment.Item.Divider);
            }

            if (viewModel.Filter.AvailableAudioLanguages.Count() > 0)
            {
                // Language, country and date sections hold a single row showing the current
                // choice. The options themselves are picked on a separate screen.
                newItems.Add(ContentFilterFragment.Item.AudioLanguageHeader);
                newItems.Add(ContentFilterFragment.Item.AudioLanguage);
                newItems.Add(ContentFilterFragment.Item.Divider);
            }
            
            if (viewModel.Filter.AvailableAudioDescriptionLanguages.Count() > 0)
            {
                newItems.Add(ContentFilterFragment.Item.AudioDescriptionLanguageHeader);
                newItems.Add(ContentFilterFragment.Item.AudioDescriptionLanguage);
                newItems.Add(ContentFilterFragment.Item.Divider);
            }

            if (viewModel.Filter.AvailableSubtitleLanguages.Count() > 0)
            {
                newItems.Add(ContentFilterFragment.Item.SubtitleLanguageHeader);
                newItems.Add(ContentFilterFragment.Item.SubtitleLanguage);
                newItems.Add(ContentFilterFragment.Item.Divider);
            }
            
            if (viewModel.Filter.AvailableClosedCaptionLanguages.Count() > 0)
            {
                newItems.Add(ContentFilterFragment.Item.ClosedCaptionLanguageHeader);
                newItems.Add(ContentFilterFragment.Item.ClosedCaptionLanguage);
                newItems.Add(ContentFilterFragment.Item.Divider);
            }

            if (viewModel.Filter.AvailableAgeRecommendations.Count() > 0)
            {
                newItems.Add(ContentFilterFragment.Item.AgeRecommendationHeader);
                // The "none" row comes right before the recommendation rows. ItemClicked relies on
                // that when it refreshes from one row before the first AgeRecommendation.
                newItems.Add(ContentFilterFragment.Item.AgeRecommendationNone);
                newItems.AddRange(viewModel.Filter.AvailableAgeRecommendations.Select(x => ContentFilterFragment.Item.AgeRecommendation).ToList());
                newItems.Add(ContentFilterFragment.Item.Divider);
            }

            // The age rating section is present whenever a range is available. It is one row with
            // two dropdowns.
            if (viewModel.Filter.AvailableAgeRating != null)
            {
                newItems.Add(ContentFilterFragment.Item.AgeRatingHeader);
                newItems.Add(ContentFilterFragment.Item.AgeRating);
                newItems.Add(ContentFilterFragment.Item.Divider);
            }

            if (viewModel.Filter.AvailableProductionCountries.Count() > 0)
            {
                newItems.Add(ContentFilterFragment.Item.ProductionCountryHeader);
                newItems.Add(ContentFilterFragment.Item.ProductionCountry);
                newItems.Add(ContentFilterFragment.Item.Divider);
            }

            if (viewModel.Filter.AvailableDates.Count() > 0)
            {
                newItems.Add(ContentFilterFragment.Item.DateHeader);
                newItems.Add(ContentFilterFragment.Item.Date);
                newItems.Add(ContentFilterFragment.Item.Divider);
            }

            // Drops the final divider. For example, 3 orders and 2 types give 9 entries ending in
            // a divider, and 8 rows remain. With no sections at all, Take(-1) returns an empty
            // sequence, so the list is simply empty.
            items = newItems.Take(newItems.Count - 1).ToList();
        }

        /// <summary>
        /// Row kinds used for layout selection, binding and click handling. Order, Types,
        /// Categories, Genres and AgeRecommendation repeat once per available entry and are
        /// resolved by their offset from the first occurrence. The other kinds occur at most once
        /// per section, except Divider.
        /// </summary>
        private enum Item
        {
            Divider,
            
            OrderHeader,
            Order,
            
            TypesHeader,
            Types,
            
            CategoriesHeader,
            Categories,
            
            GenresHeader,
            Genres,
            
            AudioLanguageHeader,
            AudioLanguage,
            
            AudioDescriptionLanguageHeader,
            AudioDescriptionLanguage,
            
            SubtitleLanguageHeader,
            SubtitleLanguage,
            
            ClosedCaptionLanguageHeader,
            ClosedCaptionLanguage,
            
            AgeRecommendationHeader,
            AgeRecommendationNone,
            AgeRecommendation,

            AgeRatingHeader,
            AgeRating,

            ProductionCountryHeader,
            ProductionCountry,
            
            DateHeader,
            Date
        }
    }
}
