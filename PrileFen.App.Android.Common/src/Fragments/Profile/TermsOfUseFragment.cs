/*
 * Shows the terms of use as numbered paragraphs separated by dividers. The data is loaded through
 * the VOD service and kept in a view model that outlives the view. OnResume either redraws data
 * the view model already holds or starts LoadTermsOfUseAsync on a background task, which fills the
 * view model and posts the UI update back to the view. The adapter's three providers pick a layout
 * per row, set up its views and bind paragraph text, all using the same even/odd row scheme.
 * OnDestroyView detaches and disposes the views and the adapter.
 */
using Android.OS;
using Android.Views;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using PrileFen.App.Common.Services;
using Android.Text.Method;
using AndroidX.AppCompat.Widget;
using Android.Widget;
using AndroidX.Navigation;
using PrileFen.App.Android.Common.Services.Navigation;
using Google.Android.Material.AppBar;
using View = Android.Views.View;
using Resource = _Microsoft.Android.Resource.Designer.Resource;
using Exception = System.Exception;
using Timeout = System.Threading.Timeout;
using TimeSpan = System.TimeSpan;
using Uri = Android.Net.Uri;

namespace PrileFen.App.Android.Common.Fragments.Profile
{
  public class TermsOfUseFragment : Fragment
  {
    private VodService? vodService;

    private LocalizationService? localizationService;

    private NavigationService? navigationService;

    private MaterialToolbar? toolbar;

    private LoadingView? loadingView;

    private RecyclerView? recyclerView;

    private RecyclerViewAdapter? adapter;

    /// <summary>
    /// Obtained in OnCreate. The row callbacks read its Tenant and TermsOfUse, and IsInitialized
    /// marks that a load has completed.
    /// </summary>
    private TermsOfUseViewModel viewModel = null!;

    /// <summary>
    /// A toolbar navigation click goes back one step in this fragment's navigation controller.
    /// </summary>
    private void CloseClicked(object sender, EventArgs e)
    {
      NavHostFragment.FindNavController(this).NavigateUp();
    }

    /// <summary>
    /// Rows alternate paragraph and divider. With three paragraphs there are 2 * 3 - 1 = 5 rows:
    /// paragraphs at 0, 2 and 4, dividers at 1 and 3, so no divider follows the last paragraph.
    /// </summary>
    private Int32 GetItemViewResource(Int32 position)
    {
      if (position % 2 == 0)
      {
        return Resource.Layout.view_paragraph;
      }
      else
      {
        return Resource.Layout.view_list_item_divider;
      }
    }

    /// <summary>
    /// Divider rows register nothing. Tenant is set when rows exist, because rows appear only once
    /// TermsOfUse is filled and the load assigns Tenant first.
    /// </summary>
    private void InitializeItem(RecyclerViewHolder viewHolder, Int32 viewResource)
    {
      if (viewResource == Resource.Layout.view_paragraph)
      {
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_heading);
        var textViewContent = viewHolder.RegisterView<TextView>(Resource.Id.text_view_content);
        textViewContent.SetLinkTextColor(viewModel.Tenant!.HighlightColor!.ToColor());
        // LinkMovementMethod makes links in the formatted content respond to taps.
        textViewContent.MovementMethod = LinkMovementMethod.Instance;
      }
    }

    private void BindItem(RecyclerViewHolder viewHolder, Int32 position)
    {
      if (position % 2 == 0)
      {
        var textViewHeading = viewHolder.GetView<TextView>(Resource.Id.text_view_heading);
        var textViewContent = viewHolder.GetView<TextView>(Resource.Id.text_view_content);
        // Position 4 maps to paragraph 4 / 2 = 2, whose heading gets the prefix 3.
        var paragraph = viewModel.TermsOfUse.ElementAt<Paragraph>(position / 2);
        textViewHeading.Text = $"{(position / 2) + 1}. {paragraph.Heading}";
        textViewContent.TextFormatted = paragraph.Content.ToTextFormatted(viewModel.Tenant!.Domain);
      }
    }

    /// <summary>
    /// Runs off the UI thread and fetches Tenant before the terms. Each view change is posted to
    /// the view and skipped if the fragment is no longer resumed when it runs.
    /// </summary>
    private async Task LoadTermsOfUseAsync()
    {
      try
      {
        viewModel.Tenant = await vodService!.GetTenantAsync();

        viewModel.TermsOfUse = await vodService!.GetTermsOfUseAsync();

        // If another load has already set the flag, the data is still stored but no second UI
        // update is posted.
        if (!viewModel.IsInitialized)
        {
          viewModel.IsInitialized = true;

          this.View?.Post(() =>
          {
            if (!IsResumed)
            {
              return;
            }

            adapter!.NotifyChanged(viewModel.TermsOfUse.Count() > 0 ? viewModel.TermsOfUse.Count() * 2 - 1 : 0);
            loadingView!.SetIsLoading(false, true);
          });
        }
      }
      catch (ServiceException e)
      {
        // On a ServiceException an alert is shown, and the alert's callback navigates up once the
        // fragment is resumed.
        this.View?.Post(() =>
        {
          if (!IsResumed)
          {
            return;
          }

          navigationService!.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, () =>
          {
            this.View?.Post(() =>
            {
              if (!IsResumed)
              {
                return;
              }

              NavHostFragment.FindNavController(this).NavigateUp();
            });
          });
        });
      }
    }

    public override void OnCreate(global::Android.OS.Bundle? savedInstanceState)
    {
      base.OnCreate(savedInstanceState);

      vodService = this.GetService<VodService>();
      localizationService = this.GetService<LocalizationService>();
      navigationService = this.GetService<NavigationService>();

      viewModel = this.GetViewModel<TermsOfUseViewModel>();
    }

    public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
      var view = inflater.Inflate(Resource.Layout.fragment_terms_of_use, container, false)!;

      toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
      toolbar!.Title = localizationService!.Get("Views:TermsOfUse:TabHeader");
      toolbar!.NavigationClick += CloseClicked;

      loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
      loadingView!.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

      recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
      recyclerView!.HasFixedSize = true;
      // Rows are laid out in a one-column grid with prefetch turned off.
      var recyclerViewLayoutManager = new RecyclerGridLayoutManager(Activity!, 1);
      recyclerViewLayoutManager.ItemPrefetchEnabled = false;
      recyclerView!.SetLayoutManager(recyclerViewLayoutManager);

      // The initial count uses whatever the view model already holds, so a recreated view shows
      // loaded terms at once. Zero paragraphs give 0 rows, not -1.
      adapter = new RecyclerViewAdapter(viewModel.TermsOfUse.Count() > 0 ? viewModel.TermsOfUse.Count() * 2 - 1 : 0)
      {
        ViewResourceProvider = (Int32 position) =>
        {
          return GetItemViewResource(position);
        },
        InitializationProvider = (RecyclerViewHolder viewHolder, Int32 viewResource) =>
        {
          InitializeItem(viewHolder, viewResource);
        },
        BindingProvider = (RecyclerViewHolder viewHolder, Int32 position) =>
        {
          BindItem(viewHolder, position);
        }
      };
      recyclerView!.SetAdapter(adapter);

      recyclerView!.SetItemAnimator(null);     // Disable default animations

      return view;
    }

    /// <summary>
    /// The layout manager and adapter are detached before they and the list are disposed, and the
    /// click handler is removed before the toolbar is disposed.
    /// </summary>
    public override void OnDestroyView()
    {
      if (recyclerView != null)
      {
        recyclerView!.GetLayoutManager()?.Dispose();
        recyclerView!.SetLayoutManager(null);
        recyclerView!.SetAdapter(null);
        recyclerView!.Dispose();
        recyclerView = null;
      }

      if (adapter != null)
      {
        adapter.Dispose();
        adapter = null;
      }

      if (loadingView != null)
      {
        loadingView!.Dispose();
        loadingView = null;
      }

      if (toolbar != null)
      {
        toolbar!.NavigationClick -= CloseClicked;
        toolbar!.Dispose();
        toolbar = null;
      }

      base.OnDestroyView();

      navigationService!.FreeViewResources();
    }

    public override void OnResume()
    {
      base.OnResume();

      // An activity event is sent on each resume, in the background and without being awaited.
      Task.Run(async () =>
      {
        await vodService.Events.SendActivityAsync();
      });

      // A view model that is already loaded refreshes the row count and hides the loader without
      // animation; otherwise the loader shows and loading starts in the background.
      if (viewModel.IsInitialized)
      {
        // The navigation service frees all view resources before the rows are refreshed from the
        // stored data.
        navigationService.FreeAllViewResources();
        adapter!.NotifyChanged(viewModel.TermsOfUse.Count() > 0 ? viewModel.TermsOfUse.Count() * 2 - 1 : 0);
        loadingView!.SetIsLoading(false, animated: false);
      }
      else
      {
        loadingView!.SetIsLoading(true, animated: false);

        Task.Run(async () =>
        {
          await LoadTermsOfUseAsync();
        });
      }
    }
  }
}
