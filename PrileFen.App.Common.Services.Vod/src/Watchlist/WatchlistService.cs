/*
 * Turns the tenant's watchlist REST endpoints into app-level operations, each built from the
 * tenant from GetTenantAsync, a fresh access token, and an Authorization header whose scheme is
 * the stored "TokenType" value. GetWatchlistAsync returns a LazyList that holds the first page and
 * fetches the other pages on demand through a Dataflow block. The add and remove calls raise
 * Changed after the server reports OK or NotFound. The list subscribes to
 * vodService.Watchlist.Changed and reloads from the first page, at once if it is observed, or else
 * when an observer next attaches.
 */
using PrileFen.App.Common.Services.Vod.Models.Tenant.Watchlist;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace PrileFen.App.Common.Services.Vod.Watchlist
{
	/// <summary>
	/// Owned by a VodService, which passes itself in through the internal constructor; all HTTP,
	/// configuration, storage and authentication access goes through that instance.
	/// </summary>
	public class WatchlistService
	{
		/// <summary>
		/// Parent service that supplies the tenant, tokens, HttpClient, configuration and the
		/// Videos, Series and Collections lookups used below.
		/// </summary>
		private readonly VodService vodService;

		internal WatchlistService(VodService vodService)
		{
			this.vodService = vodService;
		}

		/// <summary>
		/// Maps a server watchlist entry to its content item by matching its runtime subtype
		/// against the three known kinds; any other subtype throws a Validation ServiceException.
		/// With canChangeWatchlistState true the item gets initialState as IsOnWatchlist and
		/// IsChangingState cleared; with false only CanChangeWatchlistState is set to false, and
		/// the other two flags stay as the lookup returned them.
		/// </summary>
		internal IContentItem GetWatchlistItem(WatchlistItem watchlistItem, bool canChangeWatchlistState, bool? initialState)
		{
			IContentItem result;
			switch (watchlistItem)
			{
				case MovieWatchlistItem item:
					result = vodService.Videos.GetMovie(item.Movie);
					break;
				case SeriesWatchlistItem item:
					result = vodService.Series.GetSeries(item.Series);
					break;
				case CollectionWatchlistItem item:
					result = vodService.Collections.GetCollection(item.Collection);
					break;
				default:
					throw new ServiceException(ServiceExceptionKind.Validation, "Type not known.");
			}

			if (canChangeWatchlistState)
			{
				result.CanChangeWatchlistState = true;
				result.IsOnWatchlist = initialState;
				result.IsChangingState = false;
			}
			else
			{
				result.CanChangeWatchlistState = false;
			}

			return result;
		}

		public async Task<LazyList<IContentItem>> GetWatchlistAsync(WatchlistSortOrder sortOrder)
		{
			// Tenant and token are fetched outside the try, so their exceptions reach the caller
			// without the ServiceException wrapping below. The same holds in every public method
			// of this class.
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			// Page size shared by the first request, the page loader and the reload, so page
			// boundaries line up in all three.
			var take = 24;

			try
			{
				var requestMessage = new HttpRequestMessage(HttpMethod.Get, string.Format("{0}/{1}/watchlist?totalCount=true&take={2}&sortOrder={3}", vodService.Configuration.TenantApiUri, tenant.Id, take, sortOrder));
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				// This ServiceException is raised inside the try, so the catch at the end wraps it
				// in a second ServiceException.
				if (!responseMessage.IsSuccessStatusCode) throw new ServiceException(responseMessage.StatusCode);

				var response = JsonConvert.DeserializeObject<WatchlistResults>(await responseMessage.Content.ReadAsStringAsync());

				// Declared as null before the list so the loader lambda can capture the variable;
				// the block is assigned just after the list exists, because the block's own body
				// reads the list.
				ActionBlock<int> loadItems = null;

				// The list is sized to the server's TotalCount and seeded with the first page,
				// whose items are marked as on the watchlist (initialState true). Items are
				// editable only when the tenant has the Watchlist feature.
				var watchlist = new LazyList<IContentItem>(response.TotalCount.Value, index => loadItems.Post(index), response.Results.Select(w => GetWatchlistItem(w, tenant.Features.Contains(Feature.Watchlist), true)));

				// An ActionBlock with default options runs one message at a time, so page fetches
				// are serialized and two requests for the same page do not run together.
				loadItems = new ActionBlock<int>(async index =>
				{
					// Skips indexes outside the current count and slots already filled, so
					// repeated requests for a loaded item cost nothing.
					if (index < 0 || index >= watchlist.Count || watchlist[index] != null) return;

					try
					{
						var pageAccessToken = await vodService.Authentication.GetAccessTokenAsync();
						// Rounds the index down to the start of its page: index 50 with take 24
						// gives floor(50/24) = 2, so skip = 48 and the page covering 48 to 71 is
						// fetched.
						var skip = take * (int)(Math.Floor(1d * index / take));
						var pageRequestMessage = new HttpRequestMessage(HttpMethod.Get, string.Format("{0}/{1}/watchlist?skip={2}&take={3}&sortOrder={4}", vodService.Configuration.TenantApiUri, tenant.Id, skip, take, sortOrder));
						pageRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), pageAccessToken);
						pageRequestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
						var pageResponseMessage = await vodService.HttpClient.SendAsync(pageRequestMessage);
						// Any failure here, HTTP or parsing, is swallowed by the empty catch, so
						// the slots stay null and a later request for the same index tries again.
						pageResponseMessage.EnsureSuccessStatusCode();

						var pageResponse = JsonConvert.DeserializeObject<WatchlistResults>(await pageResponseMessage.Content.ReadAsStringAsync());

						watchlist.SetRange(skip, pageResponse.Results.Select(w => GetWatchlistItem(w, tenant.Features.Contains(Feature.Watchlist), true)));
					}
					catch
					{
					}
				});

				// Reloads from the start after watchlist changes; the bool message only triggers
				// the block and is never read.
				var reloadWatchlistItems = new ActionBlock<bool>(async index =>
				{
					try
					{
						var reloadAccessToken = await vodService.Authentication.GetAccessTokenAsync();
						var reloadRequestMessage = new HttpRequestMessage(HttpMethod.Get, string.Format("{0}/{1}/watchlist?totalCount=true&take={2}&sortOrder={3}", vodService.Configuration.TenantApiUri, tenant.Id, take, sortOrder));
						reloadRequestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), reloadAccessToken);
						reloadRequestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));
						var reloadResponseMessage = await vodService.HttpClient.SendAsync(reloadRequestMessage);
						reloadResponseMessage.EnsureSuccessStatusCode();

						var reloadResponse = JsonConvert.DeserializeObject<WatchlistResults>(await reloadResponseMessage.Content.ReadAsStringAsync());

						// The count is set first so the range written next fits the new total,
						// which can be smaller or larger than before.
						watchlist.SetCount(reloadResponse.TotalCount.Value);
						// The fresh first page is written from index 0 and every later slot is set
						// to null, so stale entries are dropped and filled again lazily. For
						// example, a total of 30 with 24 results gives 24 items followed by 6
						// nulls. These items get a null initialState, unlike the true used for the
						// first load.
						watchlist.SetRange(0, reloadResponse.Results.Select(w => GetWatchlistItem(w, tenant.Features.Contains(Feature.Watchlist), null)).Concat(Enumerable.Range(0, reloadResponse.TotalCount.Value - reloadResponse.Results.Count()).Select(_ => (IContentItem)null)).ToList());
					}
					catch
					{
					}
				});

				// Records a change that arrived while nobody observed the list, so the reload can
				// wait until an observer attaches.
				var hasPendingChanges = false;
				void setPendingChanges(object s, EventArgs e)
				{
					if (watchlist.IsObserved)
					{
						reloadWatchlistItems.Post(true);
					}
					else
					{
						hasPendingChanges = true;
					}
				}

				vodService.Watchlist.Changed += setPendingChanges;

				// Called when the observer state changes; e true means the list is observed again.
				// The flag is cleared before posting, so a backlog of changes causes one reload.
				void reloadIfNeeded(object s, bool e)
				{
					if (e && hasPendingChanges)
					{
						hasPendingChanges = false;
						reloadWatchlistItems.Post(true);
					}
				}

				watchlist.ObserverChanged += reloadIfNeeded;

				return watchlist;
			}
			catch (Exception ex)
			{
				// Wraps every failure inside the try, including ServiceExceptions raised above, as
				// a ServiceException.
				throw new ServiceException(ex);
			}
		}

		/// <summary>
		/// PUT adds the movie. OK and NotFound raise Changed and return true and false. BadRequest
		/// returns true without raising Changed, and any other status throws.
		/// </summary>
		public async Task<bool> AddMovieToWatchlistAsync(string movieId)
		{
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			try
			{
				var requestMessage = new HttpRequestMessage(HttpMethod.Put, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist/movies/" + movieId);
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				if (responseMessage.StatusCode == HttpStatusCode.OK)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return true;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.NotFound)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
				{
					return true;
				}
				else
				{
					throw new ServiceException(responseMessage.StatusCode);
				}
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex);
			}
		}

		/// <summary>
		/// DELETE removes the movie. OK and NotFound both raise Changed and return false, and any
		/// other status throws.
		/// </summary>
		public async Task<bool> RemoveMovieFromWatchlistAsync(string movieId)
		{
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			try
			{
				var requestMessage = new HttpRequestMessage(HttpMethod.Delete, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist/movies/" + movieId);
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				if (responseMessage.StatusCode == HttpStatusCode.OK)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.NotFound)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else
				{
					throw new ServiceException(responseMessage.StatusCode);
				}
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex);
			}
		}

		/// <summary>
		/// Same status handling as AddMovieToWatchlistAsync, against the series path.
		/// </summary>
		public async Task<bool> AddSeriesToWatchlistAsync(string seriesId)
		{
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			try
			{
				var requestMessage = new HttpRequestMessage(HttpMethod.Put, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist/series/" + seriesId);
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				if (responseMessage.StatusCode == HttpStatusCode.OK)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return true;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.NotFound)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
				{
					return true;
				}
				else
				{
					throw new ServiceException(responseMessage.StatusCode);
				}
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex);
			}
		}

		/// <summary>
		/// Same status handling as RemoveMovieFromWatchlistAsync, against the series path.
		/// </summary>
		public async Task<bool> RemoveSeriesFromWatchlistAsync(string seriesId)
		{
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			try
			{
				var requestMessage = new HttpRequestMessage(HttpMethod.Delete, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist/series/" + seriesId);
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				if (responseMessage.StatusCode == HttpStatusCode.OK)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.NotFound)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else
				{
					throw new ServiceException(responseMessage.StatusCode);
				}
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex);
			}
		}

		/// <summary>
		/// Same status handling as AddMovieToWatchlistAsync, against the collections path.
		/// </summary>
		public async Task<bool> AddCollectionToWatchlistAsync(string collectionId)
		{
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			try
			{
				var requestMessage = new HttpRequestMessage(HttpMethod.Put, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist/collections/" + collectionId);
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				if (responseMessage.StatusCode == HttpStatusCode.OK)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return true;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.NotFound)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.BadRequest)
				{
					return true;
				}
				else
				{
					throw new ServiceException(responseMessage.StatusCode);
				}
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex);
			}
		}

		/// <summary>
		/// Same status handling as RemoveMovieFromWatchlistAsync, against the collections path.
		/// </summary>
		public async Task<bool> RemoveCollectionFromWatchlistAsync(string collectionId)
		{
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			try
			{
				var requestMessage = new HttpRequestMessage(HttpMethod.Delete, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist/collections/" + collectionId);
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				if (responseMessage.StatusCode == HttpStatusCode.OK)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else if (responseMessage.StatusCode == HttpStatusCode.NotFound)
				{
					Changed?.Invoke(this, EventArgs.Empty);
					return false;
				}
				else
				{
					throw new ServiceException(responseMessage.StatusCode);
				}
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex);
			}
		}

		public async Task<string> GetPublicUriAsync()
		{
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			try
			{
				// take=0 asks for no items, so only the response metadata, including PublicId, is
				// read.
				var requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist?&take=0");
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				if (!responseMessage.IsSuccessStatusCode) throw new ServiceException(responseMessage.StatusCode);

				var response = JsonConvert.DeserializeObject<WatchlistResults>(await responseMessage.Content.ReadAsStringAsync());
				// A null PublicId yields null rather than a link.
				if (response.PublicId == null) return null;
				// Builds an https link from ParentDomain, falling back to Domain when it is null,
				// followed by "/watchlist/" and the public id.
				return "https://" + (tenant.ParentDomain ?? tenant.Domain) + "/watchlist/" + response.PublicId;
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex);
			}
		}

		public async Task<string> UpdatePublishingStateAsync(bool isPublic)
		{
			var tenant = await vodService.GetTenantAsync();
			var accessToken = await vodService.Authentication.GetAccessTokenAsync();

			try
			{
				var requestMessage = new HttpRequestMessage(HttpMethod.Post, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/watchlist/publishing-state");
				// The body is the serialized PublishingStateUpdate, sent as UTF-8 JSON.
				requestMessage.Content = new StringContent(JsonConvert.SerializeObject(new PublishingStateUpdate { IsPublic = isPublic }), Encoding.UTF8, "application/json");
				requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
				var responseMessage = await vodService.HttpClient.SendAsync(requestMessage);
				if (!responseMessage.IsSuccessStatusCode) throw new ServiceException(responseMessage.StatusCode);

				var response = JsonConvert.DeserializeObject<PublishingState>(await responseMessage.Content.ReadAsStringAsync());
				// Same link rule as GetPublicUriAsync, applied to the returned PublishingState, so
				// switching to private gives null when the server returns no PublicId.
				if (response.PublicId == null) return null;
				return "https://" + (tenant.ParentDomain ?? tenant.Domain) + "/watchlist/" + response.PublicId;
			}
			catch (Exception ex)
			{
				throw new ServiceException(ex);
			}
		}

		/// <summary>
		/// Raised by the add and remove methods; lists built by GetWatchlistAsync subscribe through
		/// vodService.Watchlist.
		/// </summary>
		internal event EventHandler Changed;
	}
}
