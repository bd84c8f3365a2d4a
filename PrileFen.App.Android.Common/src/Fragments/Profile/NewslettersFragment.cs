/*
 * Shows a list of newsletters where the user types an email address per newsletter and subscribes
 * or unsubscribes with it. OnResume either redraws from the view model or, on first use, shows the
 * loader and runs LoadNewslettersAsync on the thread pool. That method fills the tenant, the
 * newsletters and a per-id address dictionary, then posts the list refresh back to the UI thread.
 * The list alternates newsletter rows and dividers, so a newsletter row's position divided by 2
 * gives the newsletter index. A click records its row in subscribePosition or unsubscribePosition,
 * which locks every row until SubscribeAsync or UnsubscribeAsync posts a reset.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using Google.Android.Material.Button;
using Google.Android.Material.Dialog;
using Google.Android.Material.TextField;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.Fragments.Profile;

/// <summary>
/// Newsletters, typed addresses, the tenant and the initialized flag live in the view model, so
/// OnResume can redraw without reloading once IsInitialized is set.
/// </summary>
public class NewslettersFragment : Fragment
{
    // Services

    private VodService vodService = null!;

    /// <summary>
    /// Set in OnCreate and read by OnCreateView and InitializeItem, so OnCreate must have run
    /// before either.
    /// </summary>
    private LocalizationService localizationService = null!;

    private NavigationService navigationService = null!;

    // Views

    private MaterialToolbar toolbar = null!;

    /// <summary>
    /// Covers the whole list while the first load runs; OnResume shows or hides it depending on
    /// IsInitialized.
    /// </summary>
    private LoadingView loadingView = null!;

    private RecyclerView recyclerView = null!;

    /// <summary>
    /// Gets the current row count through NotifyChanged on every redraw; it is disposed and cleared
    /// in OnDestroyView.
    /// </summary>
    private RecyclerViewAdapter adapter = null!;

    // Data

    private NewslettersViewModel viewModel = null!;

    // Events

    private void CloseClicked(object? sender, EventArgs e)
    {
        // The toolbar's navigation button leaves this screen.
        NavHostFragment.FindNavController(this).NavigateUp();
    }

    /// <summary>
    /// Adapter row of the pending subscribe request, or -1 when none. While this or
    /// unsubscribePosition is not -1, BindItem disables the address field and both buttons in every
    /// row, so only one request runs at a time.
    /// </summary>
    private int subscribePosition = -1;

    /// <summary>
    /// Adapter row of the pending unsubscribe request, or -1 when none; follows the same locking
    /// rule as subscribePosition.
    /// </summary>
    private int unsubscribePosition = -1;

    /// <summary>
    /// The button sits inside the row layout, so the handler climbs the parent chain to the row's
    /// root view, whose parent is the RecyclerView, and asks for that view's holder.
    /// </summary>
    private void SubscribeClicked(object? sender, EventArgs e)
    {
        IViewParent parent = (sender as Button)!.Parent!;
        // If no RecyclerView ancestor is found, the loop ends at the top of the hierarchy and
        // nothing happens.
        while (parent.Parent != null)
        {
            if (parent.Parent is RecyclerView)
            {
                // Schedule request

                int position = recyclerView.GetChildViewHolder((parent as View)!).BindingAdapterPosition;

                // Only even positions hold newsletter rows, so position / 2 gives the index:
                // position 4 maps to the third newsletter.
                Newsletter newsletter = viewModel.Newsletters.ElementAt(position / 2);

                // Set before the redraw so BindItem shows this row's spinner and disables every
                // row.
                subscribePosition = position;
                // The list holds Count() * 2 - 1 rows (newsletters and the dividers between);
                // with three newsletters that is 5.
                adapter.NotifyChanged(viewModel.Newsletters.Count() * 2 - 1);

                // The request runs on the thread pool; the captured id stays fixed even if the
                // list is reloaded meanwhile.
                _ = Task.Run(async () =>
                {
                    // Perform subscription to newsletter

                    await SubscribeAsync(newsletter.Id);
                });

                // Exit loop

                break;
            }

            // Move one level up and test again.
            parent = parent.Parent;
        }
    }

    /// <summary>
    /// Mirrors SubscribeClicked, but records unsubscribePosition and starts UnsubscribeAsync.
    /// </summary>
    private void UnsubscribeClicked(object? sender, EventArgs e)
    {
        IViewParent parent = (sender as Button)!.Parent!;
        while (parent.Parent != null)
        {
            if (parent.Parent is RecyclerView)
            {
                // Schedule request

                int position = recyclerView.GetChildViewHolder((parent as View)!).BindingAdapterPosition;

                Newsletter newsletter = viewModel.Newsletters.ElementAt(position / 2);

                unsubscribePosition = position;
                adapter.NotifyChanged(viewModel.Newsletters.Count() * 2 - 1);

                _ = Task.Run(async () =>
                {
                    // Perform unsubscription from newsletter

                    await UnsubscribeAsync(newsletter.Id);
                });

                // Exit loop

                break;
            }

            parent = parent.Parent;
        }
    }

    /// <summary>
    /// Runs on each text change. It stores the text under the newsletter's id and updates only this
    /// row's error and buttons directly, without notifying the adapter.
    /// </summary>
    private void EmailAddressChanged(object? sender, EventArgs e)
    {
        TextInputEditText emailAddressTextInputEditText = (sender as TextInputEditText)!;

        IViewParent parent = emailAddressTextInputEditText.Parent!;
        while (parent.Parent != null)
        {
            if (parent.Parent is RecyclerView)
            {
                RecyclerView.ViewHolder viewHolder = recyclerView.GetChildViewHolder((parent as View)!);

                int position = viewHolder.BindingAdapterPosition;

                Newsletter newsletter = viewModel.Newsletters.ElementAt(position / 2);

                // Update email address

                viewModel.EmailAddresses[newsletter.Id] = emailAddressTextInputEditText.Text!;

                // Show/hide email address validation error

                TextInputLayout emailAddressTextInputLayout = viewHolder.ItemView.FindViewById<TextInputLayout>(Resource.Id.text_input_layout_email_address)!;

                // The error appears only for a non-empty, invalid address; an empty field shows no
                // error but still keeps both buttons disabled.
                if (!string.IsNullOrEmpty(viewModel.EmailAddresses[newsletter.Id]) && !NewsletterAction.IsEmailAddressValid(viewModel.EmailAddresses[newsletter.Id]))
                {
                    emailAddressTextInputLayout.Error = localizationService.Get("Views:Dialog:EmailAddressInvalid:Message");
                }
                else
                {
                    emailAddressTextInputLayout.Error = null;
                }

                // Update action buttons

                MaterialButton subscribeButton = viewHolder.ItemView.FindViewById<MaterialButton>(Resource.Id.button_subscribe)!;
                // Same condition as in BindItem, so typing and rebinding give the same button
                // state.
                subscribeButton.Enabled = subscribePosition == -1 && unsubscribePosition == -1 && !string.IsNullOrEmpty(viewModel.EmailAddresses[newsletter.Id]) && NewsletterAction.IsEmailAddressValid(viewModel.EmailAddresses[newsletter.Id]);

                MaterialButton unsubscribeButton = viewHolder.ItemView.FindViewById<MaterialButton>(Resource.Id.button_unsubscribe)!;
                unsubscribeButton.Enabled = subscribePosition == -1 && unsubscribePosition == -1 && !string.IsNullOrEmpty(viewModel.EmailAddresses[newsletter.Id]) && NewsletterAction.IsEmailAddressValid(viewModel.EmailAddresses[newsletter.Id]);

                break;
            }

            parent = parent.Parent;
        }
    }

    // Configuration

    private int GetItemViewResource(int position)
    {
        // Newsletters go at even positions and dividers between them: three newsletters give
        // newsletters at 0, 2 and 4 and dividers at 1 and 3.
        if (position % 2 == 0)
        {
            return Resource.Layout.view_newsletter;
        }
        else
        {
            return Resource.Layout.view_list_item_divider;
        }
    }

    /// <summary>
    /// Prepares the parts of a newsletter row that don't depend on which newsletter is bound:
    /// registered views, hint, labels, loader settings and colors. BindItem and UnbindItem read
    /// these views back through GetView with the same ids.
    /// </summary>
    private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
    {
        // viewResource is the value GetItemViewResource returned, so dividers need no setup.
        if (viewResource == Resource.Layout.view_newsletter)
        {
            // Title and description

            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_description);

            // Email address

            viewHolder.RegisterView<TextInputLayout>(Resource.Id.text_input_layout_email_address);
            viewHolder.RegisterView<TextInputEditText>(Resource.Id.text_input_edit_text_email_address)!.Hint = localizationService.Get("Views:Newsletters:EmailAddressPlaceholder");

            // Disclaimer

            TextView disclaimerTextView = viewHolder.RegisterView<TextView>(Resource.Id.text_view_disclaimer)!;
            // Tenant is loaded before the newsletters, and the row count stays 0 until newsletters
            // exist, so it is set by the time a row is created.
            disclaimerTextView.SetLinkTextColor(viewModel.Tenant!.HighlightColor.ToColor());
            // Lets links inside the disclaimer text respond to taps.
            disclaimerTextView.MovementMethod = global::Android.Text.Method.LinkMovementMethod.Instance;

            // Subscribe button

            LoadingView subscribeLoadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_subscribe)!;
            // No delay and a small indicator so the spinner fits the button area at once; it
            // starts hidden.
            subscribeLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            subscribeLoadingView.IsSmallProgressIndicator = true;
            subscribeLoadingView.SetIsLoading(false, false);

            MaterialButton subscribeButton = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_subscribe)!;
            subscribeButton.Text = localizationService.Get("Views:Newsletters:SubscribeButton");

            // Unsubscribe button

            LoadingView unsubscribeLoadingView = viewHolder.RegisterView<LoadingView>(Resource.Id.loading_view_unsubscribe)!;
            unsubscribeLoadingView.ProgressIndicatorDelay = TimeSpan.Zero;
            unsubscribeLoadingView.IsSmallProgressIndicator = true;
            unsubscribeLoadingView.SetIsLoading(false, false);

            MaterialButton unsubscribeButton = viewHolder.RegisterView<MaterialButton>(Resource.Id.button_unsubscribe)!;
            unsubscribeButton.Text = localizationService.Get("Views:Newsletters:UnsubscribeButton");

            // Configure color state lists

            subscribeButton.SupportBackgroundTintList = viewModel.Tenant!.HighlightColor.ToDisabledColorStateList(this.GetColor(Resource.Color.button_background_disabled));
        }
    }

    /// <summary>
    /// Refreshes one row from the view model and from the pending positions; odd positions are
    /// dividers and are left as they are.
    /// </summary>
    private void BindItem(RecyclerViewHolder viewHolder, int position)
    {
        if (position % 2 == 0)
        {
            TextView titleTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_title)!;
            TextView descriptionTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_description)!;

            TextInputLayout emailAddressTextInputLayout = viewHolder.GetView<TextInputLayout>(Resource.Id.text_input_layout_email_address)!;
            TextInputEditText emailAddressTextInputEditText = viewHolder.GetView<TextInputEditText>(Resource.Id.text_input_edit_text_email_address)!;
            TextView disclaimerTextView = viewHolder.GetView<TextView>(Resource.Id.text_view_disclaimer)!;

            LoadingView subscribeLoadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_subscribe)!;
            MaterialButton subscribeButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_subscribe)!;

            LoadingView unsubscribeLoadingView = viewHolder.GetView<LoadingView>(Resource.Id.loading_view_unsubscribe)!;
            MaterialButton unsubscribeButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_unsubscribe)!;

            // Same position / 2 mapping as in the click handlers.
            Newsletter newsletter = viewModel.Newsletters.ElementAt(position / 2);

            titleTextView.Text = newsletter.Title;
            if (!string.IsNullOrWhiteSpace(newsletter.Description))
            {
                descriptionTextView.Text = newsletter.Description;

                descriptionTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                descriptionTextView.Visibility = ViewStates.Gone;
            }
            if (!string.IsNullOrWhiteSpace(newsletter.Disclaimer))
            {
                // The disclaimer is turned into formatted text with the tenant's domain; an empty
                // or blank disclaimer hides the view.
                disclaimerTextView.TextFormatted = newsletter.Disclaimer.ToTextFormatted(viewModel.Tenant!.Domain);

                disclaimerTextView.Visibility = ViewStates.Visible;
            }
            else
            {
                disclaimerTextView.Visibility = ViewStates.Gone;
            }

            // Show/hide email address validation error

            if (!string.IsNullOrEmpty(viewModel.EmailAddresses[newsletter.Id]) && !NewsletterAction.IsEmailAddressValid(viewModel.EmailAddresses[newsletter.Id]))
            {
                emailAddressTextInputLayout.Error = localizationService.Get("Views:Dialog:EmailAddressInvalid:Message");
            }
            else
            {
                emailAddressTextInputLayout.Error = null;
            }

            // Update email address and action buttons

            emailAddressTextInputEditText.Enabled = subscribePosition == -1 && unsubscribePosition == -1;
            emailAddressTextInputEditText.Text = viewModel.EmailAddresses[newsletter.Id];

            // Only the row whose request is pending shows its spinner; all other rows hide theirs.
            subscribeLoadingView.SetIsLoading(subscribePosition == position, true);
            subscribeButton.Enabled = subscribePosition == -1 && unsubscribePosition == -1 && !string.IsNullOrEmpty(viewModel.EmailAddresses[newsletter.Id]) && NewsletterAction.IsEmailAddressValid(viewModel.EmailAddresses[newsletter.Id]);

            unsubscribeLoadingView.SetIsLoading(unsubscribePosition == position, true);
            unsubscribeButton.Enabled = subscribePosition == -1 && unsubscribePosition == -1 && !string.IsNullOrEmpty(viewModel.EmailAddresses[newsletter.Id]) && NewsletterAction.IsEmailAddressValid(viewModel.EmailAddresses[newsletter.Id]);

            // Connect events

            emailAddressTextInputEditText.TextChanged -= EmailAddressChanged;
            subscribeButton.Click -= SubscribeClicked!;
            unsubscribeButton.Click -= UnsubscribeClicked!;

            // Adding only after the removals above leaves each handler attached once even if a
            // holder is bound again without UnbindItem; removing a handler that isn't attached has
            // no effect.
            emailAddressTextInputEditText.TextChanged += EmailAddressChanged;
            subscribeButton.Click += SubscribeClicked;
            unsubscribeButton.Click += UnsubscribeClicked;
        }
    }

    /// <summary>
    /// ItemViewType is compared with the layout id, the value GetItemViewResource gives newsletter
    /// rows. Detaching the handlers keeps a recycled view from acting on a row it no longer shows.
    /// </summary>
    private void UnbindItem(RecyclerViewHolder viewHolder)
    {
        if (viewHolder.ItemViewType == Resource.Layout.view_newsletter)
        {
            TextInputEditText emailAddressTextInputEditText = viewHolder.GetView<TextInputEditText>(Resource.Id.text_input_edit_text_email_address)!;
            MaterialButton subscribeButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_subscribe)!;
            MaterialButton unsubscribeButton = viewHolder.GetView<MaterialButton>(Resource.Id.button_unsubscribe)!;

            // Disconnect events

            emailAddressTextInputEditText.TextChanged -= EmailAddressChanged;
            subscribeButton.Click -= SubscribeClicked!;
            unsubscribeButton.Click -= UnsubscribeClicked!;
        }
    }

    // Tasks

    private async Task LoadNewslettersAsync()
    {
        // Runs on the thread pool from OnResume. Tenant is fetched before the newsletters, and the
        // dictionary gets one null entry per newsletter id, so later lookups by id find a key;
        // ToDictionary throws if two newsletters share an id.
        try
        {
            viewModel.Tenant = await vodService.GetTenantAsync();

            viewModel.Newsletters = await vodService.GetNewslettersAsync();
            viewModel.EmailAddresses = viewModel.Newsletters.ToDictionary(n => n.Id, n => (string?)null);

            // Set initialized to true

            if (!viewModel.IsInitialized)
            {
                // The flag is set on the background thread before the post, so a later OnResume
                // redraws from the view model instead of loading again, even if the posted update
                // below is skipped.
                viewModel.IsInitialized = true;
                View?.Post(() =>
                {
                    // If the fragment is no longer resumed the update is dropped; the next
                    // OnResume redraws because IsInitialized is already true.
                    if (!IsResumed)
                    {
                        return;
                    }

                    // Update list and view

                    adapter.NotifyChanged(viewModel.Newsletters.Count() > 0 ? viewModel.Newsletters.Count() * 2 - 1 : 0);
                    // The row count above is 0 for an empty list instead of 0 * 2 - 1 = -1; then
                    // the full-screen loader is hidden.
                    loadingView.SetIsLoading(false, true);
                });
            }
        }
        catch (ServiceException e)
        {
            // On a service error an alert is shown once the fragment is resumed; the callback
            // passed with it leaves the screen, since there is nothing to list.
            View?.Post(() =>
            {
                if (!IsResumed)
                {
                    return;
                }

                // Show alert

                navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, () =>
                {
                    View?.Post(() =>
                    {
                        if (!IsResumed)
                        {
                            return;
                        }

                        // Checked for resume again because the callback can run later than the
                        // alert itself.
                        NavHostFragment.FindNavController(this).NavigateUp();
                    });
                });
            });
        }
    }

    /// <summary>
    /// The address is non-null here because the buttons are enabled only for a non-empty valid
    /// address and the field is locked while the request runs.
    /// </summary>
    private async Task SubscribeAsync(string id)
    {
        try
        {
            // Perform subscription to newsletter

            NewsletterActionResult result = await vodService.SubscribeToNewsletterAsync(id, new NewsletterAction { EmailAddress = viewModel.EmailAddresses[id]! });

            // The result is handled on the UI thread. The check is on View rather than IsResumed,
            // so the pending positions are cleared whenever the view still exists.
            View?.Post(() =>
            {
                if (View is null)
                {
                    return;
                }

                // Update list and view

                subscribePosition = -1;
                // Both positions are cleared so every row unlocks on the redraw below.
                unsubscribePosition = -1;

                // Redrawing re-enables fields and buttons and hides the spinner. The dialog then
                // gets a null button handler, so its button just dismisses it; the button color is
                // set after Show because GetButton returns null before the dialog exists.
                adapter.NotifyChanged(viewModel.Newsletters.Count() * 2 - 1);

                // Show success or error alert

                if (result == NewsletterActionResult.Success)
                {
                    ((MaterialAlertDialogBuilder)new MaterialAlertDialogBuilder(Activity!)
                        .SetTitle(localizationService.Get("Views:Dialog:NewsletterSubscriptionSucceeded:Title"))!
                        .SetMessage(localizationService.Get("Views:Dialog:NewsletterSubscriptionSucceeded:Message"))!
                        .SetPositiveButton(localizationService.Get("Views:Dialog:NewsletterSubscriptionSucceeded:OkButton"), (EventHandler<DialogClickEventArgs?>)null!)!)
                        .Show()!.GetButton((int)DialogButtonType.Positive)!.SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
                }
                else
                {
                    ((MaterialAlertDialogBuilder)new MaterialAlertDialogBuilder(Activity!)
                        .SetTitle(localizationService.Get("Views:Dialog:NewsletterSubscriptionFailed:Title"))!
                        .SetMessage(localizationService.Get("Views:Dialog:NewsletterSubscriptionFailed:Message"))!
                        .SetPositiveButton(localizationService.Get("Views:Dialog:NewsletterSubscriptionFailed:OkButton"), (EventHandler<DialogClickEventArgs?>)null!)!)
                        .Show()!.GetButton((int)DialogButtonType.Positive)!.SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
                }
            });
        }
        catch (ServiceException e)
        {
            // A service error shows an alert and unlocks the list but, unlike a load error, stays
            // on this screen.
            View?.Post(() =>
            {
                if (View is null)
                {
                    return;
                }

                // Show alert

                navigationService.ShowAlert(this, viewModel.Tenant!.HighlightColor, e);

                // Update list and view

                subscribePosition = -1;
                unsubscribePosition = -1;

                adapter.NotifyChanged(viewModel.Newsletters.Count() * 2 - 1);
            });
        }
    }

    /// <summary>
    /// Mirrors SubscribeAsync with the unsubscribe call and the unsubscription texts.
    /// </summary>
    private async Task UnsubscribeAsync(string id)
    {
        try
        {
            // Perform unsubscription from newsletter

            NewsletterActionResult result = await vodService.UnsubscribeFromNewsletterAsync(id, new NewsletterAction { EmailAddress = viewModel.EmailAddresses[id]! });

            // Same handling as in SubscribeAsync: skip if the view is gone, otherwise unlock and
            // report.
            View?.Post(() =>
            {
                if (View is null)
                {
                    return;
                }

                // Update list and view

                subscribePosition = -1;
                unsubscribePosition = -1;

                // Rows are unlocked before the result dialog is shown.
                adapter.NotifyChanged(viewModel.Newsletters.Count() * 2 - 1);

                // Show success or error alert

                if (result == NewsletterActionResult.Success)
                {
                    ((MaterialAlertDialogBuilder)new MaterialAlertDialogBuilder(Activity!)
                        .SetTitle(localizationService.Get("Views:Dialog:NewsletterUnsubscriptionSucceeded:Title"))!
                        .SetMessage(localizationService.Get("Views:Dialog:NewsletterUnsubscriptionSucceeded:Message"))!
                        .SetPositiveButton(localizationService.Get("Views:Dialog:NewsletterUnsubscriptionSucceeded:OkButton"), (EventHandler<DialogClickEventArgs?>)null!)!)
                        .Show()!.GetButton((int)DialogButtonType.Positive)!.SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
                }
                else
                {
                    ((MaterialAlertDialogBuilder)new MaterialAlertDialogBuilder(Activity!)
                        .SetTitle(localizationService.Get("Views:Dialog:NewsletterUnsubscriptionFailed:Title"))!
                        .SetMessage(localizationService.Get("Views:Dialog:NewsletterUnsubscriptionFailed:Message"))!
                        .SetPositiveButton(localizationService.Get("Views:Dialog:NewsletterUnsubscriptionFailed:OkButton"), (EventHandler<DialogClickEventArgs?>)null!)!)
                        .Show()!.GetButton((int)DialogButtonType.Positive)!.SetTextColor(viewModel.Tenant!.HighlightColor.ToColor());
                }
            });
        }
        catch (ServiceException e)
        {
            // Alert first, then unlock the list, as in SubscribeAsync.
            View?.Post(() =>
            {
                if (View is null)
                {
                    return;
                }

                // Show alert

                navigationService.ShowAlert(this, viewModel.Tenant!.HighlightColor, e);

                // Update list and view

                subscribePosition = -1;
                unsubscribePosition = -1;

                adapter.NotifyChanged(viewModel.Newsletters.Count() * 2 - 1);
            });
        }
    }

    // Lifecycle management

    public override void OnCreate(Bundle? savedInstanceState)
    {
        // Services and the view model are fetched here, before OnCreateView and OnResume use them.
        base.OnCreate(savedInstanceState);

        // Get services

        vodService = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        navigationService = this.GetService<NavigationService>();

        // Get view model

        viewModel = this.GetViewModel<NewslettersViewModel>();
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // Inflated without attaching, as a fragment's view is attached by the fragment manager.
        View? view = inflater.Inflate(Resource.Layout.fragment_newsletters, container, false);

        // Header

        toolbar = view!.FindViewById<MaterialToolbar>(Resource.Id.toolbar)!;

        toolbar.Title = localizationService.Get("Views:Newsletters:TabHeader");
        // Removed again in OnDestroyView.
        toolbar.NavigationClick += CloseClicked!;

        // List and view

        loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view)!;
        // The indicator waits 1.5 seconds, so a fast first load may end before it appears.
        loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view)!;
        // Tells the RecyclerView its own size doesn't depend on the adapter's contents.
        recyclerView.HasFixedSize = true;
        // A one-column grid with item prefetch turned off.
        recyclerView.SetLayoutManager(new RecyclerGridLayoutManager(Activity!, 1)
        {
            ItemPrefetchEnabled = false
        });

        // The count comes from the view model, so a view recreated after loading shows its rows at
        // once; an empty list gives 0, not -1.
        adapter = new RecyclerViewAdapter(viewModel.Newsletters.Count() > 0 ? viewModel.Newsletters.Count() * 2 - 1 : 0)
        {
            ViewResourceProvider = GetItemViewResource,
            InitializationProvider = InitializeItem,
            BindingProvider = BindItem,
            UnbindingProvider = UnbindItem
        };
        recyclerView.SetAdapter(adapter);

        // No item animator, so each NotifyChanged redraw happens without change animations.
        recyclerView.SetItemAnimator(null!);

        return view;
    }

    /// <summary>
    /// Each field is null-checked, so the method also copes with views that were never created;
    /// order is list, adapter, loader, then toolbar.
    /// </summary>
    public override void OnDestroyView()
    {
        if (recyclerView != null)
        {
            // The layout manager and adapter are detached before the RecyclerView itself is
            // disposed.
            recyclerView.GetLayoutManager()?.Dispose();
            recyclerView.SetLayoutManager(null!);
            recyclerView.SetAdapter(null!);

            recyclerView.Dispose();
            recyclerView = null!;
        }

        if (adapter != null)
        {
            adapter.Dispose();
            adapter = null!;
        }

        if (loadingView != null)
        {
            loadingView.Dispose();
            loadingView = null!;
        }

        if (toolbar != null)
        {
            toolbar.NavigationClick -= CloseClicked!;

            toolbar.Dispose();
            toolbar = null!;
        }

        base.OnDestroyView();

        // Called after base.OnDestroyView has run.
        navigationService.FreeViewResources();
    }

    public override void OnResume()
    {
        base.OnResume();

        // Track view event

        _ = Task.Run(async () =>
        {
            // The activity event is sent in the background without waiting for it.
            await vodService.Events.SendActivityAsync();
        });

        // After a completed load the list is redrawn from the view model and the loader hidden,
        // with no new request.
        if (viewModel.IsInitialized)
        {
            navigationService.FreeAllViewResources();
            adapter.NotifyChanged(viewModel.Newsletters.Count() > 0 ? viewModel.Newsletters.Count() * 2 - 1 : 0);
            loadingView.SetIsLoading(false, false);
        }
        else
        {
            // First visit: show the loader and start loading; LoadNewslettersAsync posts the list
            // refresh when done.
            loadingView.SetIsLoading(true, false);

            _ = Task.Run(async () =>
            {
                // Load newsletters

                await LoadNewslettersAsync();
            });
        }
    }
}
