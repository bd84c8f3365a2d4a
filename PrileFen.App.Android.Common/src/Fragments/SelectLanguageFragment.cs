/*
 * Shows a searchable list of languages and returns the chosen language's id to whoever opened the
 * screen. OnCreate resolves the services and a view model that holds the full list, the filtered
 * list and the search text, so that state outlives the view. OnCreateView builds the toolbar
 * search box and the recycler adapter. Typing changes the view model's Search, and after a 100 ms
 * pause LoadLanguages refilters and passes the adapter the new count. A click posts a fragment
 * result keyed by the view model's listener id and navigates up. OnDestroyView unhooks handlers
 * and disposes views before the navigation service frees view resources.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Google.Android.Material.AppBar;
using Bundle = Android.OS.Bundle;
using SearchView = AndroidX.AppCompat.Widget.SearchView;
using View = Android.Views.View;

namespace PrileFen.App.Android.Common.Fragments;

public class SelectLanguageFragment : Fragment
{
    private  VodService                      vodService;
    private  LocalizationService             localizationService;
    private  NavigationService               navigationService;
    private  MaterialToolbar                 toolbar;
    private  SearchView                      searchView;
    private  RecyclerView                    recyclerView;
    private  RecyclerLinearLayoutManager     layoutManager;
    private  RecyclerViewAdapter             adapter;
    private  SelectLanguageViewModel         viewModel;

    private void CloseClicked(object? sender, EventArgs e)
    {
        NavHostFragment.FindNavController(this).NavigateUp();
    }

    /// <summary>
    /// Debounces search input. Blank or whitespace text becomes null so it matches an unset Search,
    /// and an unchanged value returns early. The new value is stored at once, but the reload runs
    /// only if Search still equals it 100 ms later, so a burst of keystrokes reloads once, for the
    /// last one.
    /// </summary>
    private void QueryTextChanged(object? sender, EventArgs e)
    {
        var search = searchView.Query;

        if (string.IsNullOrWhiteSpace(search))
        {
            search = null;
        }

        if (viewModel.Search == search)
        {
            return;
        }

        viewModel.Search = search;

        Task.Run(async () =>
        {
            await Task.Delay(100);

            // Comparing against the captured value makes any older task that has since been
            // overtaken do nothing.
            if (viewModel.Search == search)
            {
                // view could be null, due to async
                View?.Post(
                    () =>
                    {
                        // The post can run after the fragment has paused or its view has been
                        // destroyed. Skipping when it is not resumed keeps LoadLanguages from
                        // using an adapter that OnDestroyView may have set to null.
                        if (!IsResumed)
                        {
                            return;
                        }

                        LoadLanguages();
                    }
                );
            }
        });
    }

    private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
    {
        viewHolder.RegisterView<TextView>(Resource.Id.text_view_title);
    }

    private void BindItem(RecyclerViewHolder viewHolder, int position)
    {
        // Position indexes into the filtered Languages, not AvailableLanguages, so the adapter's
        // count must match that list. LoadLanguages keeps the two in step.
        viewHolder.GetView<TextView>(Resource.Id.text_view_title).Text = viewModel.Languages.ElementAt(position).Name;
    }

    private void ItemClicked(RecyclerViewHolder viewHolder)
    {
        var result = new Bundle();
        // BindingAdapterPosition maps the clicked row into the current filtered list. For example,
        // if the search "sp" leaves only Spanish, position 0 yields Spanish's Id wherever it sits
        // in AvailableLanguages.
        result.SetValue("LanguageId", viewModel.Languages.ElementAt(viewHolder.BindingAdapterPosition).Id);

        // The key joins ListenerInstanceId with a fixed suffix, so only a listener registered
        // under that id receives the "LanguageId" value.
        Activity!.SupportFragmentManager.SetFragmentResult($"{viewModel.ListenerInstanceId}-LanguageSelected", result);

        NavHostFragment.FindNavController(this).NavigateUp();
    }

    /// <summary>
    /// Matches are case-insensitive substrings: both sides are upper-cased invariantly, so the
    /// search "eng" becomes "ENG" and keeps "English". A null Name counts as empty and never
    /// matches a non-blank search. With no search, the full AvailableLanguages is used as is.
    /// NotifyChanged gets the new count so the adapter's item count follows the list.
    /// </summary>
    private void LoadLanguages()
    {
        if (!string.IsNullOrWhiteSpace(viewModel.Search))
        {
            viewModel.Languages = viewModel.AvailableLanguages.Where(
                    l => (l.Name ?? string.Empty).ToUpperInvariant().Contains(viewModel.Search.ToUpperInvariant())
                )
                .ToList();
        }
        else
        {
            viewModel.Languages = viewModel.AvailableLanguages;
        }

        adapter.NotifyChanged(viewModel.Languages.Count());
    }

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        // Resolve services
        vodService          = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        navigationService   = this.GetService<NavigationService>();

        // Resolve view model
        viewModel = this.GetViewModel<SelectLanguageViewModel>(Arguments!);

        // Initialize view model
        if (viewModel.Languages == null)
        {
            // The list is filled only while it is null, so a view model that survives a view
            // rebuild keeps its current filtered list.
            viewModel.Languages = viewModel.AvailableLanguages.ToList();
        }
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // Inflate layout
        var view = inflater.Inflate(Resource.Layout.fragment_select_language, container, false);

        // Resolve views
        toolbar      = view!.FindViewById<MaterialToolbar>(Resource.Id.toolbar);
        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);

        // Initialize toolbar
        toolbar.Title            = localizationService.Get("Views:SelectLanguage:TabHeader");
        toolbar.NavigationClick += CloseClicked;

        toolbar.InflateMenu(Resource.Menu.menu_select_language);
        toolbar.Menu!.FindItem(Resource.Id.item_search).SetTitle(localizationService.Get("Views:SelectLanguage:SearchPlaceholder"));

        searchView = toolbar.Menu.FindItem(Resource.Id.item_search).ActionView as SearchView;

        searchView.QueryTextChange  += QueryTextChanged;
        searchView.LayoutParameters =  new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
        // MatchParent with an unbounded MaxWidth lets the search box stretch across the whole
        // toolbar.
        searchView.MaxWidth         =  int.MaxValue;
        searchView.QueryHint        =  localizationService.Get("Views:SelectLanguage:SearchPlaceholder");
        // Restores the stored search text without submitting it. If this raises QueryTextChange,
        // the handler finds Search unchanged and returns early.
        searchView.SetQuery(viewModel.Search, false);

        searchView.FindViewById(Resource.Id.search_plate)!.SetBackgroundColor(Color.Transparent);

        // Initialize recycler view
        recyclerView.HasFixedSize = true;

        layoutManager = new RecyclerLinearLayoutManager(Activity!, LinearLayoutManager.Vertical) {ItemPrefetchEnabled = false};
        recyclerView.SetLayoutManager(layoutManager);

        // The initial count comes from Languages, which may already be filtered by a search kept
        // from an earlier view.
        adapter = new RecyclerViewAdapter(viewModel.Languages.Count())
        {
            ViewResourceProvider = _ => Resource.Layout.view_list_item_one_line,
            InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
            BindingProvider        = (viewHolder, position) => BindItem(viewHolder, position),
            ClickedHandler         = viewHolder => ItemClicked(viewHolder)
        };

        recyclerView.SetAdapter(adapter);

        // Done
        return view;
    }

    /// <summary>
    /// The layout manager and adapter are detached from the recycler before anything is disposed.
    /// Handlers are removed so disposed widgets cannot call back. Fields are set to null so later
    /// code can see the view is gone.
    /// </summary>
    public override void OnDestroyView()
    {
        if (recyclerView != null)
        {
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

        if (searchView != null)
        {
            searchView.QueryTextChange -= QueryTextChanged;
            searchView.Dispose();
            searchView = null;
        }

        if (toolbar != null)
        {
            toolbar.NavigationClick -= CloseClicked;
            toolbar.Dispose();
            toolbar = null;
        }

        base.OnDestroyView();

        // Free resources
        navigationService.FreeViewResources();
    }

    public override void OnResume()
    {
        base.OnResume();

        // Sends an activity event off the UI thread on every resume, without awaiting it.
        Task.Run(async () => { await vodService.Events.SendActivityAsync(); });

        ((InputMethodManager)Activity!.GetSystemService(Context.InputMethodService)!).HideSoftInputFromWindow(
            View!.WindowToken,
            HideSoftInputFlags.None
        );

        // The first resume only marks the view model as initialized. Each later resume, such as
        // returning to this screen, asks the navigation service to free all view resources.
        if (viewModel.IsInitialized)
        {
            navigationService.FreeAllViewResources();
        }

        viewModel.IsInitialized = true;
    }

    /// <summary>
    /// Hides the soft keyboard when pausing, as OnResume does, using the current view's window
    /// token.
    /// </summary>
    public override void OnPause()
    {
        base.OnPause();

        ((InputMethodManager)Activity!.GetSystemService(Context.InputMethodService)!).HideSoftInputFromWindow(
            View!.WindowToken,
            HideSoftInputFlags.None
        );
    }
}
