/*
 * Shows a list of headed paragraphs fetched from the VOD service, with dividers between them, in a
 * single-column list. On the first resume it shows the loading view and fetches the tenant and
 * paragraphs on a background task, then posts back to the view to refresh the adapter. Later
 * resumes reuse the data held in the view model. A service error shows an alert whose dismissal
 * navigates up. Views created in OnCreateView are disposed and nulled in OnDestroyView.
 */
using Android.OS;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using Google.Android.Material.AppBar;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.Services.Vod;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;

namespace PrileFen.App.Android.Common.Fragments.Profile;

public class AboutUsFragment : Fragment
{
	private VodService vodService;
	private LocalizationService localizationService;
	private NavigationService navigationService;
	private MaterialToolbar toolbar;
	private LoadingView loadingView;
	private RecyclerView recyclerView;
	private RecyclerViewAdapter adapter;
	private AboutUsViewModel viewModel;

	private void CloseClicked(object sender, EventArgs e)
	{
		NavHostFragment.FindNavController(this).NavigateUp();
	}

	/// <summary>
	/// Even positions are paragraphs and odd positions are dividers. For example, position 2 is the
	/// second paragraph and position 3 is the divider after it.
	/// </summary>
	private int GetItemViewResource(int position)
	{
		if (position % 2 == 0)
		{
			return Resource.Layout.view_paragraph;
		}

		return Resource.Layout.view_list_item_divider;
	}

	/// <summary>
	/// Runs once per created holder. It registers the heading and content views so BindItem can
	/// fetch them, and makes links in the content tappable, tinted with the tenant's highlight
	/// color.
	/// </summary>
	private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
	{
		if (viewResource == Resource.Layout.view_paragraph)
		{
			viewHolder.RegisterView<TextView>(Resource.Id.text_view_heading);
			var textViewContent = viewHolder.RegisterView<TextView>(Resource.Id.text_view_content);
			textViewContent.SetLinkTextColor(viewModel.Tenant.HighlightColor.ToColor());
			textViewContent.MovementMethod = LinkMovementMethod.Instance;
		}
	}

	private void BindItem(RecyclerViewHolder viewHolder, int position)
	{
		if (position % 2 == 0)
		{
			var textViewHeading = viewHolder.GetView<TextView>(Resource.Id.text_view_heading);
			var textViewContent = viewHolder.GetView<TextView>(Resource.Id.text_view_content);
			// Halving maps a list position to a paragraph index. For example, position 4 maps to
			// paragraph 2.
			var paragraph = viewModel.AboutUs.ElementAt(position / 2);
			textViewHeading.Text = paragraph.Heading;
			textViewContent.TextFormatted = paragraph.Content.ToTextFormatted(viewModel.Tenant.Domain);
		}
	}

	private async Task LoadAboutUsAsync()
	{
		try
		{
			viewModel.Tenant = await vodService.GetTenantAsync();
			viewModel.AboutUs = await vodService.GetAboutUsAsync();
			// Only a load that finds the model uninitialized marks it and publishes the data to
			// the list.
			if (viewModel.IsInitialized == false)
			{
				viewModel.IsInitialized = true;
				// Posting moves the update onto the view's thread. The IsResumed check drops it if
				// the fragment paused in the meantime.
				View?.Post(() =>
				{
					if (IsResumed == false)
					{
						return;
					}

					// The count is n paragraphs plus the n-1 dividers between them, so 3
					// paragraphs give 5 items. An empty list gives 0 rather than -1.
					adapter.NotifyChanged(viewModel.AboutUs.Count() > 0 ? viewModel.AboutUs.Count() * 2 - 1 : 0);
					loadingView.SetIsLoading(false, true);
				});
			}
		}
		catch (ServiceException e)
		{
			View?.Post(() =>
			{
				if (IsResumed == false)
				{
					return;
				}

				// Tenant may still be null here if the tenant fetch itself failed, so the color is
				// passed conditionally. Dismissing the alert navigates up, again only while
				// resumed.
				navigationService.ShowAlert(this, viewModel.Tenant?.HighlightColor, e, () =>
				{
					View?.Post(() =>
					{
						if (IsResumed == false)
						{
							return;
						}

						NavHostFragment.FindNavController(this).NavigateUp();
					});
				});
			});
		}
	}

	public override void OnCreate(Bundle savedInstanceState)
	{
		base.OnCreate(savedInstanceState);

		vodService = this.GetService<VodService>();
		localizationService = this.GetService<LocalizationService>();
		navigationService = this.GetService<NavigationService>();
		viewModel = this.GetViewModel<AboutUsViewModel>();
	}

	public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
	{
		var view = inflater.Inflate(Resource.Layout.fragment_about_us, container, false);

		toolbar = view.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
		toolbar.Title = localizationService.Get("Views:AboutUs:TabHeader");
		toolbar.NavigationClick += CloseClicked;

		loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
		loadingView.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

		recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
		recyclerView.HasFixedSize = true;
		var layoutManger = new RecyclerGridLayoutManager(Activity, 1)
		{
			ItemPrefetchEnabled = false
		};
		recyclerView.SetLayoutManager(layoutManger);
		// The starting count comes from whatever the view model already holds, so a recreated view
		// can show paragraphs loaded earlier.
		adapter = new RecyclerViewAdapter(viewModel.AboutUs.Count() > 0 ? viewModel.AboutUs.Count() * 2 - 1 : 0)
		{
			ViewResourceProvider = (position) => GetItemViewResource(position),
			InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
			BindingProvider = (viewHolder, position) => BindItem(viewHolder, position)
		};
		recyclerView.SetAdapter(adapter);
		recyclerView.SetItemAnimator(null);

		return view;
	}

	public override void OnDestroyView()
	{
		// Each reference is released and then nulled, so a view that was never created is skipped.
		if (recyclerView is not null)
		{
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

		base.OnDestroyView();
		navigationService.FreeViewResources();
	}

	public override void OnResume()
	{
		base.OnResume();

		// The activity report is fire-and-forget, so its result and any exception are not observed
		// here.
		_ = Task.Run(async () =>
		{
			await vodService.Events.SendActivityAsync();
		});

		// The first resume loads in the background behind the loading view. Later resumes refresh
		// the adapter from the cached paragraphs without fetching again.
		if (viewModel.IsInitialized == false)
		{
			loadingView.SetIsLoading(true, false);
			_ = Task.Run(async () =>
			{
				await LoadAboutUsAsync();
			});
		}
		else
		{
			navigationService.FreeAllViewResources();
			adapter.NotifyChanged(viewModel.AboutUs.Count() > 0 ? viewModel.AboutUs.Count() * 2 - 1 : 0);
			loadingView.SetIsLoading(false, false);
		}
	}
}
