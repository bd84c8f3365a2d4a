/*
 * Lists frequently asked questions grouped by category, and opens the detail screen when a
 * question is tapped. The rows are a flat list of Item markers that holds no data, only a kind per
 * row: a header per category, one row per question, and a divider between categories. The
 * RecyclerViewAdapter calls back into the fragment for each row's layout, view setup, binding and
 * clicks. To find a row's data, the fragment counts earlier markers of the same kind and uses that
 * count as an index into the view model's categories or into their flattened questions. OnResume
 * loads the tenant and categories in the background when needed, and a successful load posts
 * InitializeItems to rebuild the rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Navigation.Fragment;
using AndroidX.RecyclerView.Widget;
using PrileFen.App.Android.Common.Recycling;
using PrileFen.App.Android.Common.Services;
using PrileFen.App.Android.Common.Services.Navigation;
using PrileFen.App.Android.Common.ViewModels.Profile;
using PrileFen.App.Android.Common.Views;
using PrileFen.App.Common.Services;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace PrileFen.App.Android.Common.Fragments.Profile;

public class FrequentlyAskedQuestionsFragment : Fragment
{
    private VodService? vodService;

    private LocalizationService? localizationService;

    private NavigationService? navigationService;

    private Google.Android.Material.AppBar.MaterialToolbar? toolbar;

    private LoadingView? loadingView;

    private RecyclerView? recyclerView;

    private RecyclerViewAdapter? adapter;

    private FrequentlyAskedQuestionsViewModel? viewModel;

    /// <summary>
    /// The markers follow the same order as viewModel.Categories. The list is empty until the view
    /// model is initialized.
    /// </summary>
    private IEnumerable<Item> items;

    private void InitializeItems()
    {
        // If the fragment is not resumed, nothing is done here. IsInitialized is already true, so
        // the next OnResume rebuilds the rows itself.
        if (!IsResumed)
            return;

        LoadItems();

        adapter?.NotifyChanged(items.Count());
        
        loadingView!.SetIsLoading(false, true);
    }

    private void CloseClicked(object? sender, EventArgs e)
    {
        NavHostFragment.FindNavController(this).NavigateUp();
    }

    private int GetItemViewResource(int position)
    {
        // Dividers, headers and questions each use a different layout. Any other value throws.
        return items.ElementAt(position) switch
        {
            Item.Divider => Resource.Layout.view_list_item_divider,
            Item.Category => Resource.Layout.view_list_item_header,
            Item.FrequentlyAskedQuestion => Resource.Layout.view_list_item_one_line,
            _ => throw new NotSupportedException("This kind of item is not supported.")
        };
    }

    private void InitializeItem(RecyclerViewHolder viewHolder, int viewResource)
    {
        // Divider rows register no views. Question titles get unlimited lines so that long
        // questions wrap instead of being cut.
        if (viewResource == Resource.Layout.view_list_item_header)
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_header);
        else if (viewResource == Resource.Layout.view_list_item_one_line)
            viewHolder.RegisterView<TextView>(Resource.Id.text_view_title)!.SetMaxLines(int.MaxValue);
    }

    private void BindItem(RecyclerViewHolder viewHolder, int position)
    {
        var dataItem = items.ElementAt(position);

        switch (dataItem)
        {
            case Item.Category:
                // For example, with rows [Category, Q, Q, Divider, Category, Q], position 4 has
                // one Category before it, so it binds the second category.
                var categoryIndex = items.Take(position).Where(i => i == Item.Category).Count();
                var category = viewModel!.Categories!.ElementAt(categoryIndex);
            
                viewHolder.GetView<TextView>(Resource.Id.text_view_header)!.Text = category.Title;
                break;
            
            case Item.FrequentlyAskedQuestion:
                // With the rows above, position 5 has two question rows before it, so index 2
                // selects the third question across all categories, the first of the second
                // category.
                var questionIndex = items.Take(viewHolder.BindingAdapterPosition).Where(i => i == Item.FrequentlyAskedQuestion).Count();
                var question = viewModel!.Categories!.SelectMany(c => c.Questions).ElementAt(questionIndex);
            
                viewHolder.GetView<TextView>(Resource.Id.text_view_title)!.Text = question.Question;
                break;
        }
    }

    private void ItemClicked(RecyclerViewHolder viewHolder)
    {
        // Taps on headers and dividers are ignored.
        if (items.ElementAt(viewHolder.BindingAdapterPosition) != Item.FrequentlyAskedQuestion)
            return;

        var questionIndex = items.Take(viewHolder.BindingAdapterPosition).Where(i => i == Item.FrequentlyAskedQuestion).Count();
        var question = viewModel!.Categories!.SelectMany(c => c.Questions).ElementAt(questionIndex);

        var arguments = new Bundle();
        // The detail fragment builds its view model from this "Question" value in its Arguments.
        arguments.SetValue("Question", question);

        NavHostFragment.FindNavController(this).TryNavigate(Resource.Id.action_frequently_asked_questions_to_frequently_asked_question, arguments);
    }

    private void LoadItems()
    {
        var items = new List<Item>();

        // Returning an empty list leaves the adapter with zero rows while loading.
        if (!viewModel!.IsInitialized)
        {
            this.items = items;
            
            return;
        }

        foreach (var category in viewModel.Categories!)
        {
            items.Add(Item.Category);
            items.AddRange(category.Questions.Select(q => Item.FrequentlyAskedQuestion));

            items.Add(Item.Divider);
        }

        // The last divider is dropped. For example, categories with 2 and 1 questions give [C, Q,
        // Q, D, C, Q, D], which becomes 6 rows. With no categories the count is -1, and Take
        // returns an empty sequence.
        this.items = items.Take(items.Count - 1).ToList();
    }

    private async Task LoadFrequentlyAskedQuestionsAsync()
    {
        try
        {
            // If either call throws, IsInitialized stays false and the load is retried on the next
            // resume.
            viewModel!.Tenant = await vodService!.GetTenantAsync();

            viewModel.Categories = await vodService!.GetFrequentlyAskedQuestionsAsync();

            if (!viewModel.IsInitialized)
            {
                viewModel.IsInitialized = true;

                View?.Post(InitializeItems);
            }
        }
        catch (ServiceException ex)
        {
            View?.Post(() =>
            {
                if (!IsResumed)
                    return;

                // Here the alert's callback navigates back instead of retrying. It is posted and
                // checks IsResumed again before navigating.
                navigationService!.ShowAlert(this, viewModel!.Tenant?.HighlightColor, ex, () =>
                {
                    View?.Post(() =>
                    {
                        if (!IsResumed)
                            return;

                        NavHostFragment.FindNavController(this).NavigateUp();
                    });
                });
            });
        }
    }

    public override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        vodService = this.GetService<VodService>();
        localizationService = this.GetService<LocalizationService>();
        navigationService = this.GetService<NavigationService>();
        viewModel = this.GetViewModel<FrequentlyAskedQuestionsViewModel>();
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
    {
        // The rows must exist before the adapter is created, because the adapter takes its initial
        // count from them.
        LoadItems();

        View? view = inflater.Inflate(Resource.Layout.fragment_frequently_asked_questions, container, false);

        toolbar = view!.FindViewById<Google.Android.Material.AppBar.MaterialToolbar>(Resource.Id.toolbar);
        toolbar!.Title = localizationService!.Get("Views:FrequentlyAskedQuestions:TabHeader");
        toolbar.NavigationClick += CloseClicked;

        loadingView = view.FindViewById<LoadingView>(Resource.Id.loading_view);
        loadingView!.ProgressIndicatorDelay = TimeSpan.FromSeconds(1.5);

        recyclerView = view.FindViewById<RecyclerView>(Resource.Id.recycler_view);
        recyclerView!.HasFixedSize = true;

        // A span count of 1 gives a single column.
        var layoutManager = new RecyclerGridLayoutManager(Activity!, 1)
        {
            ItemPrefetchEnabled = false
        };

        recyclerView.SetLayoutManager(layoutManager);

        adapter = new RecyclerViewAdapter(items.Count())
        {
            ViewResourceProvider = position => GetItemViewResource(position),
            InitializationProvider = (viewHolder, viewResource) => InitializeItem(viewHolder, viewResource),
            BindingProvider = (viewHolder, position) => BindItem(viewHolder, position),
            ClickedHandler = viewHolder => ItemClicked(viewHolder)
        };

        recyclerView.SetAdapter(adapter);

        recyclerView.SetItemAnimator(null);

        return view;
    }

    public override void OnDestroyView()
    {
        if (recyclerView != null)
        {
            // The layout manager is disposed before it is detached, while the view still holds it.
            recyclerView.GetLayoutManager()?.Dispose();

            recyclerView.SetLayoutManager(null);
            recyclerView.SetAdapter(null);
            recyclerView.Dispose();
            recyclerView = null;
        }

        adapter?.Dispose();
        adapter = null;

        loadingView?.Dispose();
        loadingView = null;

        if (toolbar != null)
        {
            toolbar.NavigationClick -= CloseClicked;
            toolbar.Dispose();
            toolbar = null;
        }

        base.OnDestroyView();

        navigationService!.FreeViewResources();
    }

    public override void OnResume()
    {
        base.OnResume();

        // An activity event is sent on every resume, without waiting for it to finish.
        Task.Run(async () => await vodService!.Events.SendActivityAsync());

        if (viewModel!.IsInitialized)
        {
            navigationService!.FreeAllViewResources();

            // Rows are rebuilt here because a recreated view starts with rows built when the view
            // was made, and the adapter count must match them.
            LoadItems();
            adapter!.NotifyChanged(items.Count());

            loadingView!.SetIsLoading(false, false);
        }
        else
        {
            loadingView!.SetIsLoading(true, false);
            
            Task.Run(async () => await LoadFrequentlyAskedQuestionsAsync());
        }
    }

    private enum Item
    {
        Divider,
        Category,
        FrequentlyAskedQuestion
    }
}
