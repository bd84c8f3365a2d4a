/*
 * Manages sign-in state and tokens for a VOD tenant on top of VodService, which supplies the HTTP
 * client, configuration, tenant lookup and a key-value Storage with separate credential slots.
 * Three sign-in paths (browserless user name and password, browser-based redirect with tokens in
 * the URI fragment, and device authorization polling) each store the access token, refresh token,
 * refresh expiration and token type, plus flags such as IsAuthenticated and IsBrowserlessSignIn.
 * GetAccessTokenAsync later reads those keys under a semaphore. It returns the cached token,
 * refreshes it, or signs in again with stored credentials. Profile and account calls and
 * VerifyDeviceAsync fetch a token that way and send it with the stored token type as the
 * Authorization header, and SignOutAsync clears the keys again.
 */
using PrileFen.App.Common.Services.Vod.Models.Authentication;
using PrileFen.App.Common.Services.Vod.Models.Tenant.Profile;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using PrileFen.App.Common.Services.Vod.Geography;

namespace PrileFen.App.Common.Services.Vod.Authentication
{
    /// <summary>
    ///     Represents the authentication service.
    /// </summary>
    public class AuthenticationService
    {
        /// <summary>
        /// Shared facade for Storage, HttpClient, Configuration, tenant lookup, Geography and
        /// Localization; every request and every stored key in this class goes through it.
        /// </summary>
        private readonly VodService vodService;
        /// <summary>
        /// Created with an initial and maximum count of one, so only one caller at a time can read,
        /// refresh or replace the stored tokens in GetAccessTokenAsync; concurrent callers wait
        /// instead of sending parallel refresh requests.
        /// </summary>
        private readonly SemaphoreSlim accessTokenSemaphore;

        internal AuthenticationService(VodService vodService)
        {
            this.vodService = vodService;

            accessTokenSemaphore = new SemaphoreSlim(1, 1);
        }

        /// <summary>
        /// Maps the tenant model's user name kind to the public enum used by BrowserlessSignIn and
        /// LocalAccount. A value outside the four handled cases throws NotSupportedException; in
        /// GetSignInAsync and GetUserProfileAsync that surfaces as a ServiceException for the whole
        /// call, not just for the one entry.
        /// </summary>
        private UserNameKind GetUserNameKind(Models.Tenant.Tenants.UserNameKind userNameKind)
        {
            switch (userNameKind)
            {
                case Models.Tenant.Tenants.UserNameKind.EmailAddress: return UserNameKind.EmailAddress;
                case Models.Tenant.Tenants.UserNameKind.IdNumber: return UserNameKind.IdNumber;
                case Models.Tenant.Tenants.UserNameKind.UserName: return UserNameKind.UserName;
                case Models.Tenant.Tenants.UserNameKind.CardNumber: return UserNameKind.CardNumber;
                default: throw new NotSupportedException("This kind of user name is not supported.");
            }
        }

        /// <summary>
        /// Same kind of mapping for password kinds, used only for delegated sign-ins; local
        /// sign-ins are given PasswordKind.Password directly in GetSignInAsync. An unhandled kind
        /// throws NotSupportedException.
        /// </summary>
        private PasswordKind GetPasswordKind(Models.Tenant.Tenants.PasswordKind passwordKind)
        {
            switch (passwordKind)
            {
                case Models.Tenant.Tenants.PasswordKind.Password: return PasswordKind.Password;
                case Models.Tenant.Tenants.PasswordKind.Pin: return PasswordKind.Pin;
                default: throw new NotSupportedException("This kind of password is not supported.");
            }
        }

        /// <summary>
        /// Reads the claims from the token's payload segment; the shown code uses
        /// has_accepted_terms_and_conditions and tenant_id from the result.
        /// </summary>
        private Jwt DecodeAccessToken(string accessToken)
        {
            // Takes the segment after the first dot and turns base64url into standard base64 by
            // swapping '-' for '+' and '_' for '/'. A token with no dot makes ElementAt throw
            // ArgumentOutOfRangeException.
            string encodedJwt = accessToken.Split('.').ElementAt(1).Replace('-', '+').Replace('_', '/');

            // base64url drops the '=' padding, while Convert.FromBase64String needs a length
            // divisible by four. Example: a 10-character segment has remainder 2 and gets "==" to
            // reach 12, an 11-character one gets "=", and remainder 0 needs nothing. Remainder 1
            // cannot come from valid base64 and is left as is, so decoding throws FormatException.
            switch (encodedJwt.Length % 4)
            {
                case 2: encodedJwt += "=="; break;
                case 3: encodedJwt += "="; break;
                default: break;
            }

            // The decoded bytes are read as UTF-8 JSON and deserialized into Jwt with Newtonsoft's
            // default settings.
            return JsonConvert.DeserializeObject<Jwt>(Encoding.UTF8.GetString(Convert.FromBase64String(encodedJwt)));
        }

        /// <summary>
        /// Returns a usable access token in up to three steps: the cached token if it is far enough
        /// from expiry, otherwise one obtained with the refresh token, otherwise
        /// GetReauthenticatedAccessTokenAsync with stored credentials. The semaphore is not
        /// reentrant, so nothing on this path may call GetAccessTokenAsync again, or it would wait
        /// forever.
        /// </summary>
        internal async Task<string> GetAccessTokenAsync()
        {
            // Waits without a timeout or cancellation token; the semaphore is held until the
            // finally block below, including across the reauthentication call.
            await accessTokenSemaphore.WaitAsync();

            try
            {
                // The storage throws for a missing key, so a missing expiration is checked first and
                // skips the cached token. The same applies after AccessTokenExpiration is cleared at
                // sign-in when terms are still unaccepted.
                if (await vodService.Storage.HasValueAsync("AccessTokenExpiration") && (await vodService.Storage.GetValueAsync<DateTime>("AccessTokenExpiration") - DateTime.UtcNow) > vodService.Configuration.Authentication.RefreshTimeSpan)
                {
                    // The cached token is used only while more than RefreshTimeSpan remains before
                    // its stored expiration. Example: with a RefreshTimeSpan of five minutes, a
                    // token expiring in ten minutes is returned, while one expiring in three
                    // minutes is refreshed early.
                    try
                    {
                        // Any exception from this credential read is swallowed by the empty catch,
                        // so a lost or unreadable AccessToken falls through to the refresh step
                        // instead of failing the call.
                        return await vodService.Storage.GetCredentialsAsync("AccessToken");
                    }
                    catch
                    {
                    }
                }

                // The refresh token is tried only when its expiration, computed locally from
                // RefreshTokenLifeTime at sign-in rather than taken from the server, is more than
                // RefreshTimeSpan away; otherwise control goes straight to reauthentication.
                if (await vodService.Storage.HasValueAsync("RefreshTokenExpiration") && (await vodService.Storage.GetValueAsync<DateTime>("RefreshTokenExpiration") - DateTime.UtcNow) > vodService.Configuration.Authentication.RefreshTimeSpan)
                {
                    try
                    {
                        // OAuth refresh_token grant. client_id joins the tenant id and the
                        // configured client id, so tenant id 42 with ClientId app gives
                        // tenant-42-app; offline_access in the scope asks for a new refresh token
                        // alongside the access token.
                        MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
                        {
                            { new StringContent("tenant-" + await vodService.GetTenantIdAsync() + "-" + vodService.Configuration.Authentication.ClientId), "client_id" },
                            { new StringContent(vodService.Configuration.Authentication.ClientSecret), "client_secret" },
                            { new StringContent("refresh_token"), "grant_type" },
                            { new StringContent(await vodService.Storage.GetCredentialsAsync("RefreshToken")), "refresh_token" },
                            { new StringContent(vodService.Configuration.Authentication.ApiResourceName + " offline_access"), "scope" },
                        };

                        // Sent to LocalSignInUri, the same token endpoint that the password grant
                        // and the device code grant use.
                        HttpResponseMessage responseMessage = await vodService.HttpClient.PostAsync(vodService.Configuration.Authentication.LocalSignInUri, multipartFormDataContent);

                        string responseContent = await responseMessage.Content.ReadAsStringAsync();
                        // An empty body deserializes to null, which makes the field checks below
                        // throw and end in ServiceUnavailable.
                        SignInResult result = JsonConvert.DeserializeObject<SignInResult>(responseContent);

                        // All four fields must be present and expires_in positive. A non-OK status
                        // or an incomplete result throws nothing, so the block is simply left and
                        // reauthentication is tried at the end.
                        if ((responseMessage.StatusCode == HttpStatusCode.OK) && !string.IsNullOrWhiteSpace(result.access_token) && (result.expires_in > 0) && !string.IsNullOrWhiteSpace(result.refresh_token) && !string.IsNullOrWhiteSpace(result.token_type))
                        {
                            // Every token key is rewritten together, including a new
                            // RefreshTokenExpiration, so a successful refresh extends the refresh
                            // window by another RefreshTokenLifeTime from now.
                            await vodService.Storage.SetCredentialsAsync("AccessToken", result.access_token);
                            // Example: an expires_in of 3600 stores now plus one hour, which the
                            // cached-token check compares against RefreshTimeSpan on the next
                            // call.
                            await vodService.Storage.SetValueAsync("AccessTokenExpiration", DateTime.UtcNow.AddSeconds(result.expires_in));
                            await vodService.Storage.SetCredentialsAsync("RefreshToken", result.refresh_token);
                            await vodService.Storage.SetValueAsync("RefreshTokenExpiration", DateTime.UtcNow.Add(vodService.Configuration.Authentication.RefreshTokenLifeTime));
                            await vodService.Storage.SetValueAsync("TokenType", result.token_type);

                            return result.access_token;
                        }
                    }
                    catch
                    {
                        // Any exception during the refresh (tenant lookup, network, parsing,
                        // storage) becomes ServiceUnavailable with no fallback to
                        // reauthentication; only a clean non-OK or incomplete response reaches
                        // that fallback.
                        throw new ServiceException(ServiceExceptionKind.ServiceUnavailable);
                    }
                }

                // Reached when no refresh was possible or the refresh response was rejected; this
                // still runs inside the semaphore.
                return await GetReauthenticatedAccessTokenAsync();
            }
            finally
            {
                // Released in finally, so an exception on any path leaves the semaphore free for
                // the next caller.
                accessTokenSemaphore.Release();
            }
        }

        /// <summary>
        /// Signs in again with the user name and password stored by a browserless SignInAsync,
        /// choosing the external endpoint with the stored provider or the local password grant.
        /// Sessions from device authorization or browser-based sign-in have IsBrowserlessSignIn set
        /// to false and keep no password, so they get PermissionDenied. On success the same five
        /// token keys are rewritten as in a refresh.
        /// </summary>
        internal async Task<string> GetReauthenticatedAccessTokenAsync()
        {
            // A missing flag, as after sign-out, is treated like false and leads to
            // PermissionDenied.
            if (await vodService.Storage.HasValueAsync("IsBrowserlessSignIn") && await vodService.Storage.GetValueAsync<bool>("IsBrowserlessSignIn"))
            {
                try
                {
                    HttpResponseMessage responseMessage;

                    // Stored at sign-in as whether a provider was given; true selects
                    // ExternalSignInUri with the provider name kept in BrowserlessSignInId.
                    if (await vodService.Storage.GetValueAsync<bool>("IsExternalBrowserlessSignIn"))
                    {
                        // The external form carries the provider but no grant_type or scope,
                        // matching what SignInAsync sends for a delegated provider.
                        MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
                        {
                            { new StringContent("tenant-" + await vodService.GetTenantIdAsync() + "-" + vodService.Configuration.Authentication.ClientId), "client_id" },
                            { new StringContent(vodService.Configuration.Authentication.ClientSecret), "client_secret" },
                            { new StringContent(await vodService.Storage.GetValueAsync<string>("BrowserlessSignInId")), "provider" },
                            { new StringContent(await vodService.Storage.GetValueAsync<string>("UserName")), "username" },
                            { new StringContent(await vodService.Storage.GetCredentialsAsync("Password")), "password" },
                        };

                        responseMessage = await vodService.HttpClient.PostAsync(vodService.Configuration.Authentication.ExternalSignInUri, multipartFormDataContent);
                    }
                    else
                    {
                        // The local form is the password grant with the same offline_access scope
                        // that a first sign-in sends.
                        MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
                        {
                            { new StringContent("tenant-" + await vodService.GetTenantIdAsync() + "-" + vodService.Configuration.Authentication.ClientId), "client_id" },
                            { new StringContent(vodService.Configuration.Authentication.ClientSecret), "client_secret" },
                            { new StringContent("password"), "grant_type" },
                            { new StringContent(await vodService.Storage.GetValueAsync<string>("UserName")), "username" },
                            { new StringContent(await vodService.Storage.GetCredentialsAsync("Password")), "password" },
                            { new StringContent(vodService.Configuration.Authentication.ApiResourceName + " offline_access"), "scope" },
                        };

                        responseMessage = await vodService.HttpClient.PostAsync(vodService.Configuration.Authentication.LocalSignInUri, multipartFormDataContent);
                    }

                    // Both endpoints answer with the same token JSON, which is read into
                    // SignInResult.
                    string responseContent = await responseMessage.Content.ReadAsStringAsync();
                    SignInResult result = JsonConvert.DeserializeObject<SignInResult>(responseContent);

                    // Same acceptance rule as the refresh path: OK status, non-blank access,
                    // refresh and type fields, and a positive expires_in.
                    if ((responseMessage.StatusCode == HttpStatusCode.OK) && !string.IsNullOrWhiteSpace(result.access_token) && (result.expires_in > 0) && !string.IsNullOrWhiteSpace(result.refresh_token) && !string.IsNullOrWhiteSpace(result.token_type))
                    {
                        // Only the five token keys are rewritten; IsAuthenticated, the stored
                        // credentials and the sign-in flags keep their values.
                        await vodService.Storage.SetCredentialsAsync("AccessToken", result.access_token);
                        await vodService.Storage.SetValueAsync("AccessTokenExpiration", DateTime.UtcNow.AddSeconds(result.expires_in));
                        await vodService.Storage.SetCredentialsAsync("RefreshToken", result.refresh_token);
                        await vodService.Storage.SetValueAsync("RefreshTokenExpiration", DateTime.UtcNow.Add(vodService.Configuration.Authentication.RefreshTokenLifeTime));
                        await vodService.Storage.SetValueAsync("TokenType", result.token_type);

                        return result.access_token;
                    }
                }
                catch
                {
                    // Any exception in the block, from tenant lookup to storage, is reported as
                    // ServiceUnavailable.
                    throw new ServiceException(ServiceExceptionKind.ServiceUnavailable);
                }

                // Reached when the server answered but rejected the stored credentials or returned
                // an incomplete token, so the caller has to sign in interactively.
                throw new ServiceException(ServiceExceptionKind.PermissionDenied);
            }
            else
            {
                throw new ServiceException(ServiceExceptionKind.PermissionDenied);
            }
        }

        /// <summary>
        /// Starts or restarts a device authorization. It asks DeviceAuthorizationUri for a device
        /// code and a user code, then writes them, the poll interval and an absolute expiration
        /// into the caller's DeviceAuthorizationSignIn, which SignInAsync uses as its polling
        /// state. The result always has Success false and carries the user code to display and the
        /// time left.
        /// </summary>
        internal async Task<DeviceAuthorizationSignInResult> DeviceAuthorizationAsync(DeviceAuthorizationSignIn deviceAuthorizationSignIn)
        {
            try
            {
                // Only client credentials are sent; the tenant-specific client_id ties the code to
                // the current tenant.
                MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
                {
                    { new StringContent("tenant-" + await vodService.GetTenantIdAsync() + "-" + vodService.Configuration.Authentication.ClientId), "client_id" },
                    { new StringContent(vodService.Configuration.Authentication.ClientSecret), "client_secret" },
                };

                HttpResponseMessage responseMessage = await vodService.HttpClient.PostAsync(vodService.Configuration.Authentication.DeviceAuthorizationUri, multipartFormDataContent);
                // Stamped right after the response arrives, even for an error status, so the next
                // poll is throttled from this moment.
                deviceAuthorizationSignIn.LastRequestDateTime = DateTime.UtcNow;

                string responseContent = await responseMessage.Content.ReadAsStringAsync();

                DeviceAuthorizationResult result = JsonConvert.DeserializeObject<DeviceAuthorizationResult>(responseContent);

                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 with a blank code or a non-positive lifetime or interval is treated as
                    // an error; a zero interval would otherwise let SignInAsync poll on every call
                    // with no wait.
                    if (string.IsNullOrWhiteSpace(result.device_code) || string.IsNullOrWhiteSpace(result.user_code) || (result.expires_in <= 0) || (result.interval <= 0))
                    {
                        throw new ServiceException(ServiceExceptionKind.UnknownError);
                    }

                    deviceAuthorizationSignIn.DeviceCode = result.device_code;
                    deviceAuthorizationSignIn.UserCode = result.user_code;
                    // Example: an interval of 5 and an expires_in of 600 give a five-second poll
                    // gap and an expiration ten minutes from now.
                    deviceAuthorizationSignIn.Interval = TimeSpan.FromSeconds(result.interval);
                    deviceAuthorizationSignIn.ExpirationDateTime = DateTime.UtcNow.AddSeconds(result.expires_in);

                    // Success false here means the code should be shown and polling continued, not
                    // that something failed.
                    return new DeviceAuthorizationSignInResult
                    {
                        ExpiresIn = deviceAuthorizationSignIn.ExpirationDateTime - DateTime.UtcNow,
                        Success = false,
                        UserCode = deviceAuthorizationSignIn.UserCode,
                    };
                }
                else
                {
                    throw new ServiceException(ServiceExceptionKind.UnknownError);
                }
            }
            catch (Exception exception)
            {
                // Every exception, including the UnknownError ServiceExceptions thrown above, is
                // wrapped in a new ServiceException built from the original.
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Checks if the user is authenticated.
        /// </summary>
        /// <returns>
        ///     If the user is authenticated, <see langword="true"/> is returned, otherwise <see langword="false"/> is returned.
        /// </returns>
        public async Task<bool> IsAuthenticatedAsync()
        {
            // Only the presence of the key counts, not its value; the sign-in paths set it, while
            // the terms-pending branches and SignOutAsync clear it.
            return await vodService.Storage.HasValueAsync("IsAuthenticated");
        }

        /// <summary>
        ///     Gets the user profile.
        /// </summary>
        /// <returns>
        ///     The user profile.
        /// </returns>
        public async Task<UserProfile> GetUserProfileAsync()
        {
            // Tenant and token are fetched outside the try, so their exceptions reach the caller
            // unwrapped, while errors from the request below are wrapped.
            Tenant tenant = await vodService.GetTenantAsync();
            string accessToken = await vodService.Authentication.GetAccessTokenAsync();

            try
            {
                // The profile URL is TenantApiUri, the tenant id and /profile; the Authorization
                // scheme is the TokenType stored alongside the token.
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/profile");
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
                // Accept-Language is the lower-cased current configuration language, sent so the
                // server can return texts in that language.
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                HttpResponseMessage responseMessage = await vodService.HttpClient.SendAsync(requestMessage);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    // This ServiceException carrying the status code is itself caught below and
                    // wrapped again.
                    throw new ServiceException(responseMessage.StatusCode);
                }

                string responseContent = await responseMessage.Content.ReadAsStringAsync();
                Models.Tenant.Profile.UserProfile result = JsonConvert.DeserializeObject<Models.Tenant.Profile.UserProfile>(responseContent);

                // Set to true only by the browserless SignInAsync and to false by the device and
                // browser-based sign-ins.
                bool isBrowserlessSignIn = await vodService.Storage.GetValueAsync<bool>("IsBrowserlessSignIn");

                // Converts the server model to the public one: country ids go through Geography,
                // correspondence language codes get names from Localization keys
                // Services:Vod:CorrespondenceLanguage: plus the code, and null lists or values
                // stay null. IsReauthenticationRequired is suppressed for browserless sign-ins,
                // which keep the user name and password that GetReauthenticatedAccessTokenAsync
                // reuses. result.Account must be present; only its Local part may be null.
                return new UserProfile
                {
                    Name = result.Name,
                    CanChangeName = result.CanChangeName,
                    AvailableCountries = result.AvailableCountries?.Select(c => vodService.Geography.GetCountry(c)).ToList(),
                    Country = result.Country != null ? vodService.Geography.GetCountry(result.Country) : null,
                    AvailableCorrespondenceLanguages = result.AvailableCorrespondenceLanguageIsoCodes?.Select(l => new CorrespondenceLanguage
                    {
                        IsoCode = l,
                        Name = vodService.Localization.Get("Services:Vod:CorrespondenceLanguage:" + l),
                    }).ToList(),
                    CorrespondenceLanguage = result.CorrespondenceLanguageIsoCode != null ? new CorrespondenceLanguage
                    {
                        IsoCode = result.CorrespondenceLanguageIsoCode,
                        Name = vodService.Localization.Get("Services:Vod:CorrespondenceLanguage:" + result.CorrespondenceLanguageIsoCode),
                    } : null,
                    BirthDate = result.BirthDate,
                    CanChangePin = result.CanChangePin,
                    IsPinSet = result.IsPinSet,
                    MaximumPinStartingAge = result.MaximumPinStartingAge,
                    PinStartingAge = result.PinStartingAge,
                    IsReauthenticationRequired = !isBrowserlessSignIn && result.IsReauthenticationRequired,
                    IsDeviceAuthorizationSupported = result.IsDeviceAuthorizationSupported,
                    Account = new Account
                    {
                        Local = result.Account.Local != null ? new LocalAccount
                        {
                            UserNameKind = GetUserNameKind(result.Account.Local.UserNameKind),
                            CanChangeUserName = result.Account.Local.CanChangeUserName,
                            CanChangePassword = result.Account.Local.CanChangePassword,
                            IsUserNameVerified = result.Account.Local.IsUserNameVerified,
                            UserName = result.Account.Local.UserName,
                        } : null,
                    },
                };
            }
            catch (Exception exception)
            {
                // Wraps everything from the request on, including NotSupportedException from an
                // unknown user name kind.
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Updates the user profile.
        /// </summary>
        /// <param name="userProfileUpdate">
        ///     The user profile update.
        /// </param>
        public async Task UpdateUserProfileAsync(UserProfileUpdate userProfileUpdate)
        {
            // Token and tenant are resolved first; building the request then reads Country.Id and
            // CorrespondenceLanguage.IsoCode, so a null country or language throws
            // NullReferenceException outside the try, unwrapped.
            Tenant tenant = await vodService.GetTenantAsync();
            string accessToken = await vodService.Authentication.GetAccessTokenAsync();

            // Only the name, country id and correspondence language code are sent, as a JSON POST
            // to the same profile URL that GetUserProfileAsync reads.
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/profile")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new Models.Tenant.Profile.UserProfileUpdate
                {
                    Name = userProfileUpdate.Name,
                    CountryId = userProfileUpdate.Country.Id,
                    CorrespondenceLanguageIsoCode = userProfileUpdate.CorrespondenceLanguage.IsoCode,
                }), Encoding.UTF8, "application/json"),
            };
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                HttpResponseMessage responseMessage = await vodService.HttpClient.SendAsync(requestMessage);

                // Any non-success status becomes a ServiceException with that status, which the
                // catch below wraps again; no response body is read.
                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Updates the PIN.
        /// </summary>
        /// <param name="pinUpdate">
        ///     The PIN update.
        /// </param>
        public async Task UpdatePinAsync(PinUpdate pinUpdate)
        {
            // A null pinUpdate is accepted: the null-conditional reads below send both NewPin and
            // NewPinStartingAge as null.
            Tenant tenant = await vodService.GetTenantAsync();
            string accessToken = await vodService.Authentication.GetAccessTokenAsync();

            // Posts to the profile's pin sub-resource with the same Authorization and
            // Accept-Language headers as the other profile calls.
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/profile/pin")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new Models.Tenant.Profile.PinUpdate
                {
                    NewPin = pinUpdate?.NewPin,
                    NewPinStartingAge = pinUpdate?.NewPinStartingAge,
                }), Encoding.UTF8, "application/json"),
            };
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                HttpResponseMessage responseMessage = await vodService.HttpClient.SendAsync(requestMessage);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Updates the user name.
        /// </summary>
        /// <param name="userNameUpdate">
        ///     The user name update.
        /// </param>
        /// <returns>
        ///     The result of the user name update.
        /// </returns>
        public async Task<UserNameUpdateResult> UpdateUserNameAsync(UserNameUpdate userNameUpdate)
        {
            // Server rejections come back as a result value instead of an exception; only failures
            // while sending are thrown.
            Tenant tenant = await vodService.GetTenantAsync();
            string accessToken = await vodService.Authentication.GetAccessTokenAsync();

            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/profile/account/local/user-name")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new Models.Tenant.Profile.UserNameUpdate
                {
                    NewUserName = userNameUpdate.NewUserName,
                }), Encoding.UTF8, "application/json"),
            };
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                HttpResponseMessage responseMessage = await vodService.HttpClient.SendAsync(requestMessage);

                // Only 200 counts as success; every other status, including 401 or 500, is
                // reported as UserNameAlreadyInUse.
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    return UserNameUpdateResult.Success;
                }
                else
                {
                    return UserNameUpdateResult.UserNameAlreadyInUse;
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Update the password.
        /// </summary>
        /// <param name="passwordUpdate">
        ///     The password update.
        /// </param>
        /// <returns>
        ///     The result of the password update.
        /// </returns>
        public async Task<PasswordUpdateResult> UpdatePasswordAsync(PasswordUpdate passwordUpdate)
        {
            Tenant tenant = await vodService.GetTenantAsync();
            string accessToken = await vodService.Authentication.GetAccessTokenAsync();

            // Both the old and the new password are posted as JSON to the local account's password
            // sub-resource.
            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/profile/account/local/password")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new Models.Tenant.Profile.PasswordUpdate
                {
                    OldPassword = passwordUpdate.OldPassword,
                    NewPassword = passwordUpdate.NewPassword,
                }), Encoding.UTF8, "application/json"),
            };
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);
            requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

            try
            {
                HttpResponseMessage responseMessage = await vodService.HttpClient.SendAsync(requestMessage);

                // Only 200 counts as success; every other status maps to OldPasswordInvalid.
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    // Replaces the stored password so that GetReauthenticatedAccessTokenAsync
                    // signs in with the new one once the tokens lapse. It is written whatever the
                    // sign-in kind, though only browserless sessions read it.
                    await vodService.Storage.SetCredentialsAsync("Password", passwordUpdate.NewPassword);

                    return PasswordUpdateResult.Success;
                }
                else
                {
                    return PasswordUpdateResult.OldPasswordInvalid;
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Gets the sign-in of the current tenant.
        /// </summary>
        /// <returns>
        ///     The sign-in of the current tenant.
        /// </returns>
        public async Task<SignIn> GetSignInAsync()
        {
            // No access token is used here: the request carries only Accept-Language and no
            // Authorization header.
            Tenant tenant = await vodService.GetTenantAsync();

            try
            {
                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Get, vodService.Configuration.TenantApiUri + "/" + tenant.Id + "/sign-in");
                requestMessage.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(vodService.Configuration.CurrentLanguage.ToLowerInvariant()));

                HttpResponseMessage responseMessage = await vodService.HttpClient.SendAsync(requestMessage);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }

                string responseContent = await responseMessage.Content.ReadAsStringAsync();
                // Local is optional, while Delegated and External are enumerated directly, so a
                // null list throws and surfaces as a ServiceException.
                Models.Tenant.Tenants.SignIn result = JsonConvert.DeserializeObject<Models.Tenant.Tenants.SignIn>(responseContent);

                List<BrowserlessSignIn> browserlessSignIns = new List<BrowserlessSignIn>();
                List<BrowserBasedSignIn> browserBasedSignIns = new List<BrowserBasedSignIn>();

                // The local option has no provider; SignInAsync uses a null Provider to pick the
                // local password grant instead of the external endpoint. A missing display name
                // falls back to the localized Services:Vod:SignInDisplayName.
                if (result.Local != null)
                {
                    browserlessSignIns.Add(new BrowserlessSignIn
                    {
                        Provider = null,
                        DisplayName = result.Local.DisplayName ?? vodService.Localization.Get("Services:Vod:SignInDisplayName"),
                        Information = result.Local.Information,
                        UserNameKind = GetUserNameKind(result.Local.UserNameKind),
                        PasswordKind = PasswordKind.Password,
                    });
                }

                // Delegated providers are also entered without a browser: SignInAsync posts their
                // user name and password together with the provider name.
                foreach (var delegatedSignIn in result.Delegated)
                {
                    browserlessSignIns.Add(new BrowserlessSignIn
                    {
                        Provider = delegatedSignIn.Provider,
                        DisplayName = delegatedSignIn.DisplayName ?? vodService.Localization.Get("Services:Vod:SignInDisplayName"),
                        Information = delegatedSignIn.Information,
                        UserNameKind = GetUserNameKind(delegatedSignIn.UserNameKind),
                        PasswordKind = GetPasswordKind(delegatedSignIn.PasswordKind),
                    });
                }

                // External providers need a browser. The redirect target is https plus the tenant
                // domain, which CanSignIn later matches as a prefix, and Uri passes the tenant
                // client id, the provider and that redirect to ExternalSignInUri as query
                // parameters.
                foreach (var externalSignIn in result.External)
                {
                    browserBasedSignIns.Add(new BrowserBasedSignIn
                    {
                        Provider = externalSignIn.Provider,
                        DisplayName = externalSignIn.DisplayName ?? vodService.Localization.Get("Services:Vod:SignInDisplayName"),
                        Information = externalSignIn.Information,
                        RedirectUri = "https://" + tenant.Domain,
                        Uri = vodService.Configuration.Authentication.ExternalSignInUri + "?clientId=tenant-" + tenant.Id + "-" + vodService.Configuration.Authentication.ClientId + "&provider=" + externalSignIn.Provider + "&redirectUri=https://" + tenant.Domain,
                    });
                }

                // A television app gets a single browserless option only when it is the sole
                // option of any kind. Example: one local sign-in and nothing else is returned
                // directly; local plus one delegated, or any external provider, switches to device
                // authorization, where the user finishes at the tenant domain plus
                // DeviceVerificationWebClientPath.
                if (vodService.Options.ClientKind == ClientKind.TelevisionApp)
                {
                    if ((browserlessSignIns.Count == 1) && (browserBasedSignIns.Count == 0))
                    {
                        return new SignIn
                        {
                            Browserless = browserlessSignIns,
                        };
                    }
                    else
                    {
                        // This DeviceAuthorizationSignIn has no device code yet, so the first
                        // SignInAsync call with it requests one.
                        return new SignIn
                        {
                            DeviceAuthorization = new DeviceAuthorizationSignIn
                            {
                                VerificationDomainAndPath = tenant.Domain + vodService.Configuration.Authentication.DeviceVerificationWebClientPath,
                            },
                        };
                    }
                }
                else if (vodService.Options.ClientKind == ClientKind.MobileApp)
                {
                    // Mobile apps get every option, both browserless and browser-based.
                    return new SignIn
                    {
                        Browserless = browserlessSignIns,
                        BrowserBased = browserBasedSignIns,
                    };
                }

                // Client kinds other than TV and mobile get null, not an empty SignIn.
                return null;
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Sign in with browserless sign-in.
        /// </summary>
        /// <param name="browserlessSignIn">
        ///     The browserless sign-in.
        /// </param>
        /// <param name="userName">
        ///     The user name.
        /// </param>
        /// <param name="password">
        ///     The password.
        /// </param>
        /// <returns>
        ///     The result of the browserless sign-in.
        /// </returns>
        public async Task<BrowserlessSignInResult> SignInAsync(BrowserlessSignIn browserlessSignIn, string userName, string password)
        {
            try
            {
                HttpResponseMessage responseMessage;

                // A provider selects the external endpoint with provider, user name and password;
                // no provider means the local password grant with grant_type and scope. A null
                // user name or password is sent as an empty string, since StringContent throws on
                // null.
                if (browserlessSignIn.Provider != null)
                {
                    MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
                    {
                        { new StringContent("tenant-" + await vodService.GetTenantIdAsync() + "-" + vodService.Configuration.Authentication.ClientId), "client_id" },
                        { new StringContent(vodService.Configuration.Authentication.ClientSecret), "client_secret" },
                        { new StringContent(browserlessSignIn.Provider), "provider" },
                        { new StringContent(userName ?? string.Empty), "username" },
                        { new StringContent(password ?? string.Empty), "password" },
                    };
                    responseMessage = await vodService.HttpClient.PostAsync(vodService.Configuration.Authentication.ExternalSignInUri, multipartFormDataContent);
                }
                else
                {
                    MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
                    {
                        { new StringContent("tenant-" + await vodService.GetTenantIdAsync() + "-" + vodService.Configuration.Authentication.ClientId), "client_id" },
                        { new StringContent(vodService.Configuration.Authentication.ClientSecret), "client_secret" },
                        { new StringContent("password"), "grant_type" },
                        { new StringContent(userName ?? string.Empty), "username" },
                        { new StringContent(password ?? string.Empty), "password" },
                        { new StringContent(vodService.Configuration.Authentication.ApiResourceName + " offline_access"), "scope" },
                    };
                    responseMessage = await vodService.HttpClient.PostAsync(vodService.Configuration.Authentication.LocalSignInUri, multipartFormDataContent);
                }

                string responseContent = await responseMessage.Content.ReadAsStringAsync();
                SignInResult result = JsonConvert.DeserializeObject<SignInResult>(responseContent);

                // Only a 200 goes on to the token checks; any other status is read for an error
                // code.
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    // A 200 missing any token field is a plain failure, and nothing is stored.
                    if (string.IsNullOrWhiteSpace(result.access_token) || (result.expires_in <= 0) || string.IsNullOrWhiteSpace(result.refresh_token) || string.IsNullOrWhiteSpace(result.token_type))
                    {
                        return BrowserlessSignInResult.Failure;
                    }

                    // Tokens, refresh expiration and credentials are stored before the terms
                    // check, so AcceptTermsAndConditionsAsync can use this token and
                    // GetReauthenticatedAccessTokenAsync can reuse the user name and password
                    // later.
                    await vodService.Storage.SetCredentialsAsync("AccessToken", result.access_token);
                    await vodService.Storage.SetValueAsync("TokenType", result.token_type);
                    await vodService.Storage.SetCredentialsAsync("RefreshToken", result.refresh_token);
                    await vodService.Storage.SetValueAsync("RefreshTokenExpiration", DateTime.UtcNow.Add(vodService.Configuration.Authentication.RefreshTokenLifeTime));
                    // These three keys choose the path GetReauthenticatedAccessTokenAsync takes;
                    // BrowserlessSignInId holds the provider name, or null for local sign-in.
                    await vodService.Storage.SetValueAsync("IsBrowserlessSignIn", true);
                    await vodService.Storage.SetValueAsync("BrowserlessSignInId", browserlessSignIn.Provider);
                    await vodService.Storage.SetValueAsync("IsExternalBrowserlessSignIn", browserlessSignIn.Provider != null);
                    await vodService.Storage.SetValueAsync("UserName", userName);
                    await vodService.Storage.SetCredentialsAsync("Password", password);

                    // Decoding runs after all the keys above are written; a token without a
                    // decodable payload segment throws here, and the catch turns that into a
                    // ServiceException.
                    Jwt jwt = DecodeAccessToken(result.access_token);

                    // The claim is compared with the exact string "false"; any other value, or a
                    // missing claim, counts as accepted.
                    if (jwt.has_accepted_terms_and_conditions == "false")
                    {
                        await vodService.Storage.ClearValueAsync("AccessTokenExpiration");
                        // With IsAuthenticated cleared, IsAuthenticatedAsync reports false until
                        // AcceptTermsAndConditionsAsync sets it again.
                        await vodService.Storage.ClearValueAsync("IsAuthenticated");

                        return BrowserlessSignInResult.AcceptTermsAndConditions;
                    }
                    else
                    {
                        // Only on this branch does the access token get an expiration, which the
                        // cached-token check in GetAccessTokenAsync needs.
                        await vodService.Storage.SetValueAsync("AccessTokenExpiration", DateTime.UtcNow.AddSeconds(result.expires_in));
                        await vodService.Storage.SetValueAsync("IsAuthenticated", true);
                    }

                    return BrowserlessSignInResult.Success;
                }
                else
                {
                    // An error value of Locked is reported separately; a null body or any other
                    // error gives Failure.
                    if ((result != null) && (result.error == "Locked"))
                    {
                        return BrowserlessSignInResult.Locked;
                    }
                    else
                    {
                        return BrowserlessSignInResult.Failure;
                    }
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Sign in with device authorization sign-in.
        /// </summary>
        /// <param name="deviceAuthorizationSignIn">
        ///     The device authorizaton sign-in.
        /// </param>
        /// <returns>
        ///     The result of the device authorization sign-in.
        /// </returns>
        public async Task<DeviceAuthorizationSignInResult> SignInAsync(DeviceAuthorizationSignIn deviceAuthorizationSignIn)
        {
            // Polling state machine over the caller's DeviceAuthorizationSignIn, which must be the
            // same object across calls. No device code yet, or an expired one, starts a new
            // authorization; a call sooner than Interval after the last request returns the
            // pending result without a network call; otherwise the token endpoint is asked once.
            if (string.IsNullOrWhiteSpace(deviceAuthorizationSignIn.DeviceCode))
            {
                return await DeviceAuthorizationAsync(deviceAuthorizationSignIn);
            }
            else if (deviceAuthorizationSignIn.ExpirationDateTime < DateTime.UtcNow)
            {
                // An expired code yields a fresh device code and user code, so the display has to
                // show the new user code from the result.
                return await DeviceAuthorizationAsync(deviceAuthorizationSignIn);
            }
            else if ((DateTime.UtcNow - deviceAuthorizationSignIn.LastRequestDateTime) < deviceAuthorizationSignIn.Interval)
            {
                // Example: with a five-second Interval, a call three seconds after the last
                // request lands here and sends nothing, while one six seconds after goes on to
                // poll.
                return new DeviceAuthorizationSignInResult
                {
                    ExpiresIn = deviceAuthorizationSignIn.ExpirationDateTime - DateTime.UtcNow,
                    Success = false,
                    UserCode = deviceAuthorizationSignIn.UserCode,
                };
            }
            else
            {
                try
                {
                    // Device code grant, using the same tenant client_id and secret that requested
                    // the code.
                    MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
                    {
                        { new StringContent("tenant-" + await vodService.GetTenantIdAsync() + "-" + vodService.Configuration.Authentication.ClientId), "client_id" },
                        { new StringContent(vodService.Configuration.Authentication.ClientSecret), "client_secret" },
                        { new StringContent("urn:ietf:params:oauth:grant-type:device_code"), "grant_type" },
                        { new StringContent(deviceAuthorizationSignIn.DeviceCode), "device_code" },
                    };

                    HttpResponseMessage responseMessage = await vodService.HttpClient.PostAsync(vodService.Configuration.Authentication.LocalSignInUri, multipartFormDataContent);
                    // Stamped after every poll, successful or not, so the Interval gap is measured
                    // from the latest request.
                    deviceAuthorizationSignIn.LastRequestDateTime = DateTime.UtcNow;

                    string responseContent = await responseMessage.Content.ReadAsStringAsync();

                    SignInResult result = JsonConvert.DeserializeObject<SignInResult>(responseContent);

                    if (responseMessage.StatusCode == HttpStatusCode.OK)
                    {
                        // A 200 with incomplete tokens is treated as still pending rather than as
                        // an error.
                        if (string.IsNullOrWhiteSpace(result.access_token) || (result.expires_in <= 0) || string.IsNullOrWhiteSpace(result.refresh_token) || string.IsNullOrWhiteSpace(result.token_type))
                        {
                            return new DeviceAuthorizationSignInResult
                            {
                                ExpiresIn = deviceAuthorizationSignIn.ExpirationDateTime - DateTime.UtcNow,
                                Success = false,
                                UserCode = deviceAuthorizationSignIn.UserCode,
                            };
                        }

                        // Sets IsAuthenticated at once and IsBrowserlessSignIn to false; with no
                        // stored password, reauthentication after the refresh token lapses ends in
                        // PermissionDenied.
                        await vodService.Storage.SetCredentialsAsync("AccessToken", result.access_token);
                        await vodService.Storage.SetValueAsync("AccessTokenExpiration", DateTime.UtcNow.AddSeconds(result.expires_in));
                        await vodService.Storage.SetCredentialsAsync("RefreshToken", result.refresh_token);
                        await vodService.Storage.SetValueAsync("RefreshTokenExpiration", DateTime.UtcNow.Add(vodService.Configuration.Authentication.RefreshTokenLifeTime));
                        await vodService.Storage.SetValueAsync("TokenType", result.token_type);
                        await vodService.Storage.SetValueAsync("IsAuthenticated", true);
                        await vodService.Storage.SetValueAsync("IsBrowserlessSignIn", false);

                        return new DeviceAuthorizationSignInResult
                        {
                            Success = true,
                        };
                    }
                    else
                    {
                        // expired_token restarts the flow with a new code; any other error status
                        // returns the pending result with the current user code and remaining
                        // time.
                        if ((result != null) && (result.error == "expired_token"))
                        {
                            return await DeviceAuthorizationAsync(deviceAuthorizationSignIn);
                        }
                        else
                        {
                            return new DeviceAuthorizationSignInResult
                            {
                                ExpiresIn = deviceAuthorizationSignIn.ExpirationDateTime - DateTime.UtcNow,
                                Success = false,
                                UserCode = deviceAuthorizationSignIn.UserCode,
                            };
                        }
                    }
                }
                catch (Exception exception)
                {
                    throw new ServiceException(exception);
                }
            }
        }

        /// <summary>
        ///     Verifies a device.
        /// </summary>
        /// <param name="userCode">
        ///     The user code.
        /// </param>
        /// <returns>
        ///     The result of the device verification.
        /// </returns>
        public async Task<DeviceVerificationResult> VerifyDeviceAsync(string userCode)
        {
            // The access token of the session on this device is sent along with the user code; the
            // result is Success only for a 200. GetAccessTokenAsync runs outside the try, so its
            // exceptions are not wrapped.
            string accessToken = await vodService.Authentication.GetAccessTokenAsync();

            try
            {
                // A null userCode makes StringContent throw ArgumentNullException, which the catch
                // wraps.
                MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent
                {
                    { new StringContent(userCode), "userCode" },
                };

                HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, vodService.Configuration.Authentication.DeviceVerificationUri)
                {
                    Content = multipartFormDataContent,
                };
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue(await vodService.Storage.GetValueAsync<string>("TokenType"), accessToken);

                HttpResponseMessage responseMessage = await vodService.HttpClient.SendAsync(requestMessage);

                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    return DeviceVerificationResult.Success;
                }
                else
                {
                    return DeviceVerificationResult.Failure;
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }

        /// <summary>
        ///     Checks if a URI is a redirect URI of a browser-based sign-in.
        /// </summary>
        /// <param name="browserBasedSignIn">
        ///     The browser-based sign-in.
        /// </param>
        /// <param name="uri">
        ///     The URI.
        /// </param>
        /// <returns>
        ///     If the URI is a redirect URI, <see langword="true"/> is returned, otherwise <see langword="false"/> is returned.
        /// </returns>
        public bool CanSignIn(BrowserBasedSignIn browserBasedSignIn, string uri)
        {
            // Plain prefix test on the redirect that GetSignInAsync set, so anything appended to
            // it, such as a path, query or fragment, still matches. A null uri throws
            // NullReferenceException.
            return (uri.StartsWith(browserBasedSignIn.RedirectUri));
        }

        /// <summary>
        ///     Sign in with a browser-based sign-in and a redirect URI.
        /// </summary>
        /// <param name="browserBasedSignIn">
        ///     The browser-based sign-in.
        /// </param>
        /// <param name="uri">
        ///     The URI.
        /// </param>
        /// <returns>
        ///     The result of the browser-based sign-in.
        /// </returns>
        public async Task<BrowserBasedSignInResult> SignInAsync(BrowserBasedSignIn browserBasedSignIn, string uri)
        {
            // Non-matching URIs are rejected before parsing, so navigation to other pages returns
            // Failure without touching storage.
            if (!CanSignIn(browserBasedSignIn, uri))
            {
                return BrowserBasedSignInResult.Failure;
            }

            try
            {
                // An unparseable uri throws UriFormatException, which the catch turns into
                // Failure.
                Uri resultUri = new Uri(uri);

                string fragment = resultUri.Fragment;

                // A redirect with no fragment is reported as Aborted.
                if (string.IsNullOrWhiteSpace(resultUri.Fragment))
                {
                    return BrowserBasedSignInResult.Aborted;
                }
                else
                {
                    // Fragment includes the leading '#'; trimming it leaves the key=value list,
                    // and a fragment of only '#' characters is also Aborted.
                    fragment = fragment.TrimStart('#');

                    if (string.IsNullOrWhiteSpace(fragment))
                    {
                        return BrowserBasedSignInResult.Aborted;
                    }
                    else
                    {
                        SignInResult result = new SignInResult();

                        // Splits on '&' and then '='; a pair that does not split into exactly two
                        // parts is skipped. Example: access_token=abc gives two parts and is kept,
                        // while a value containing '=' splits into three and is dropped. Values
                        // are used as they appear, without URL decoding, and a later duplicate key
                        // overwrites an earlier one.
                        foreach (string fragmentKeyValuePair in fragment.Split('&').ToList())
                        {
                            List<string> fragmentKeyAndValue = fragmentKeyValuePair.Split('=').ToList();

                            if (fragmentKeyAndValue.Count == 2)
                            {
                                switch (fragmentKeyAndValue[0])
                                {
                                    case "access_token": result.access_token = fragmentKeyAndValue[1]; break;
                                    case "refresh_token": result.refresh_token = fragmentKeyAndValue[1]; break;
                                    // A non-numeric expires_in makes int.Parse throw, which ends
                                    // in Failure through the catch.
                                    case "expires_in": result.expires_in = int.Parse(fragmentKeyAndValue[1]); break;
                                    case "token_type": result.token_type = fragmentKeyAndValue[1]; break;
                                    case "error": result.error = fragmentKeyAndValue[1]; break;
                                    default: break;
                                }
                            }
                        }

                        // Missing or invalid tokens are mapped through the error key: Aborted and
                        // IpAddressBlocked have their own results, and anything else, including no
                        // error at all, is Failure.
                        if (string.IsNullOrWhiteSpace(result.access_token) || (result.expires_in <= 0) || string.IsNullOrWhiteSpace(result.refresh_token) || string.IsNullOrWhiteSpace(result.token_type))
                        {
                            if (result.error == "Aborted")
                            {
                                return BrowserBasedSignInResult.Aborted;
                            }
                            else if (result.error == "IpAddressBlocked")
                            {
                                return BrowserBasedSignInResult.InvalidIpAddress;
                            }
                            else
                            {
                                return BrowserBasedSignInResult.Failure;
                            }
                        }

                        // Tokens go to storage before the terms check, as in the browserless path,
                        // but IsBrowserlessSignIn is false and no user name or password is kept,
                        // so the refresh token is the only way to renew.
                        await vodService.Storage.SetCredentialsAsync("AccessToken", result.access_token);
                        await vodService.Storage.SetCredentialsAsync("RefreshToken", result.refresh_token);
                        await vodService.Storage.SetValueAsync("RefreshTokenExpiration", DateTime.UtcNow.Add(vodService.Configuration.Authentication.RefreshTokenLifeTime));
                        await vodService.Storage.SetValueAsync("TokenType", result.token_type);
                        await vodService.Storage.SetValueAsync("IsBrowserlessSignIn", false);

                        Jwt jwt = DecodeAccessToken(result.access_token);

                        if (jwt.has_accepted_terms_and_conditions == "false")
                        {
                            // Same outcome as the browserless path: no expiration and no
                            // IsAuthenticated until AcceptTermsAndConditionsAsync runs.
                            await vodService.Storage.ClearValueAsync("AccessTokenExpiration");
                            await vodService.Storage.ClearValueAsync("IsAuthenticated");

                            return BrowserBasedSignInResult.AcceptTermsAndConditions;
                        }
                        else
                        {
                            await vodService.Storage.SetValueAsync("AccessTokenExpiration", DateTime.UtcNow.AddSeconds(result.expires_in));
                            await vodService.Storage.SetValueAsync("IsAuthenticated", true);
                        }

                        return BrowserBasedSignInResult.Success;
                    }
                }
            }
            catch
            {
                // Unlike the other sign-ins, every exception here, including storage and JWT
                // decoding failures, becomes a Failure result rather than a ServiceException.
                return BrowserBasedSignInResult.Failure;
            }
        }

        /// <summary>
        ///     Signs out.
        /// </summary>
        public async Task SignOutAsync()
        {
            // Clears the selected tenant first, then the tokens, expirations, authentication flags
            // and stored credentials, so IsAuthenticatedAsync returns false and a later
            // GetAccessTokenAsync ends in PermissionDenied.
            await vodService.SelectTenantAsync(null);
            await vodService.Storage.ClearCredentialsAsync("AccessToken");
            await vodService.Storage.ClearValueAsync("AccessTokenExpiration");
            await vodService.Storage.ClearCredentialsAsync("RefreshToken");
            await vodService.Storage.ClearValueAsync("RefreshTokenExpiration");
            await vodService.Storage.ClearValueAsync("IsAuthenticated");
            await vodService.Storage.ClearValueAsync("IsBrowserlessSignIn");
            await vodService.Storage.ClearValueAsync("BrowserlessSignInId");
            await vodService.Storage.ClearValueAsync("IsExternalBrowserlessSignIn");
            await vodService.Storage.ClearValueAsync("UserName");
            await vodService.Storage.ClearCredentialsAsync("Password");
        }

        /// <summary>
        ///     Accepts terms and conditions.
        /// </summary>
        public async Task AcceptTermsAndConditionsAsync()
        {
            // Works from the token stored by a sign-in whose terms are pending, read directly
            // because with AccessTokenExpiration cleared GetAccessTokenAsync would skip it and try
            // a refresh instead. A missing token or token type gives PermissionDenied.
            if (!await vodService.Storage.HasCredentialsAsync("AccessToken") || !await vodService.Storage.HasValueAsync("TokenType"))
            {
                throw new ServiceException(ServiceExceptionKind.PermissionDenied);
            }

            string accessToken = await vodService.Storage.GetCredentialsAsync("AccessToken");
            string tokenType = await vodService.Storage.GetValueAsync<string>("TokenType");
            // The tenant id comes from the token's tenant_id claim, not from the selected tenant.
            // Decoding and request construction sit outside the try, so their exceptions reach the
            // caller unwrapped.
            Jwt jwt = DecodeAccessToken(accessToken);

            HttpRequestMessage requestMessage = new HttpRequestMessage(HttpMethod.Post, vodService.Configuration.TenantApiUri + "/" + jwt.tenant_id + "/profile/accept-terms-and-conditions");
            requestMessage.Headers.Authorization = new AuthenticationHeaderValue(tokenType, accessToken);

            try
            {
                HttpResponseMessage responseMessage = await vodService.HttpClient.SendAsync(requestMessage);

                if (!responseMessage.IsSuccessStatusCode)
                {
                    throw new ServiceException(responseMessage.StatusCode);
                }
                else
                {
                    // An expiration one second in the past makes the next GetAccessTokenAsync skip
                    // the cached token, whose remaining time is negative and so below any
                    // non-negative RefreshTimeSpan, and go to the refresh token, so later calls
                    // use a newly issued token.
                    await vodService.Storage.SetValueAsync("AccessTokenExpiration", DateTime.UtcNow.AddSeconds(-1));
                    // From here the session counts as signed in for IsAuthenticatedAsync.
                    await vodService.Storage.SetValueAsync("IsAuthenticated", true);
                }
            }
            catch (Exception exception)
            {
                throw new ServiceException(exception);
            }
        }
    }
}
