/*
 * Builds the app's dependency-injection container and hands out services from a replaceable scope.
 * Build installs global Json.NET defaults and registers embedded configuration and localization
 * resources, a shared HttpClient and the core services as singletons. It then lets the caller add
 * registrations before the provider is built. Get resolves from the current scope;
 * SwitchActiveScope retires that scope and opens a fresh one, and DisposeInactiveScopes later
 * disposes every retired scope.
 */
using PrileFen.App.Common.Resources;
using PrileFen.App.Common.Services.Configuration;
using PrileFen.App.Common.Services.Localization;
using PrileFen.App.Common.Services.Vod;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Reflection;

namespace PrileFen.App.Common.Application
{
    public class ApplicationServices
    {
        private readonly IServiceProvider serviceProvider;

        private IServiceScope scope;

        /// <summary>
        /// Scopes retired by SwitchActiveScope, kept alive until DisposeInactiveScopes runs.
        /// </summary>
        private readonly List<IServiceScope> disposableScopes = new List<IServiceScope>();

        private ApplicationServices(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;

            scope = this.serviceProvider.CreateScope();
        }

        public static ApplicationServices Build(Action<IServiceCollection> configureServices)
        {
            // Global: every JsonConvert call in the process without explicit settings uses
            // camelCase names, drops nulls, treats dates as UTC and writes enums by their declared
            // names.
            JsonConvert.DefaultSettings = () =>
            {
                var settings = new JsonSerializerSettings
                {
                    ContractResolver = new CamelCaseContractResolver(),
                    NullValueHandling = NullValueHandling.Ignore,
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc
                };
                // Inserted first so it is asked before other converters.
                settings.Converters.Insert(0, new AbstractClassJsonConverter());
                settings.Converters.Add(new StringEnumConverter { NamingStrategy = new DefaultNamingStrategy() });

                return settings;
            };

            var serviceCollection = new ServiceCollection();

            serviceCollection.AddSingleton<JsonConfiguration>(Resources.AssemblyExtensions.CreateJsonConfiguration(typeof(ApplicationServices).Assembly, "Configuration"));
            serviceCollection.AddSingleton<JsonLocalization>(Resources.AssemblyExtensions.CreateJsonLocalization(typeof(ApplicationServices).Assembly, "Localization"));

            var httpClient = new HttpClient
            {
                Timeout = TimeSpan.FromSeconds(30)
            };
            serviceCollection.AddSingleton<HttpClient>(httpClient);

            serviceCollection.AddSingleton<ConfigurationService>();
            serviceCollection.AddSingleton<LocalizationService>();

            serviceCollection.AddSingleton<VodService>();

            // Runs after the defaults; for a single resolve the last registration wins, so the
            // caller can replace any of them.
            configureServices(serviceCollection);

            ApplicationServices applicationServices = null;
            // The factory reads the local variable when first resolved, which can only happen
            // after it is assigned below, so services can depend on ApplicationServices itself.
            serviceCollection.AddSingleton<ApplicationServices>(_ => applicationServices);

            applicationServices = new ApplicationServices(serviceCollection.BuildServiceProvider());

            return applicationServices;
        }

        /// <summary>
        /// Returns null for an unregistered reference type, since GetService does not throw.
        /// </summary>
        public T Get<T>()
        {
            return scope.ServiceProvider.GetService<T>();
        }

        public void DisposeInactiveScopes()
        {
            foreach (var disposableScope in disposableScopes)
            {
                disposableScope.Dispose();
            }

            disposableScopes.Clear();
        }

        public void SwitchActiveScope()
        {
            disposableScopes.Add(scope);

            scope = serviceProvider.CreateScope();
        }
    }
}
