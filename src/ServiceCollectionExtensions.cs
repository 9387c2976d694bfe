/*
 * Registers the Mimevel clients and callback handling with Microsoft dependency injection. Each
 * client is added as a typed HttpClient and built through its HttpClient constructor, so each
 * resolved instance gets its own HttpClient and starts with CurrentToken null.
 */
using Microsoft.Extensions.DependencyInjection;
using System;
using Mimevel.CRM.SDK.Callback;

namespace Mimevel.CRM.SDK
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddMimevelCallbackHandler<THandler>(this IServiceCollection services)
            where THandler : class, IMimevelCallbackHandler
        {
            // Both are scoped, so one handler and one dispatcher serve each scope, such as a web
            // request.
            services.AddScoped<IMimevelCallbackHandler, THandler>();
            services.AddScoped<CallbackDispatcher>();
            return services;
        }

        public static IHttpClientBuilder AddMimevelWhatsappClient(this IServiceCollection services, Action<IServiceProvider, System.Net.Http.HttpClient> configureClient)
            => services.AddWhatsappHttpClient(configureClient);

        /// <summary>
        /// The Uri is built inside the callback, so a bad address throws when a client is first
        /// created, not at registration.
        /// </summary>
        public static IHttpClientBuilder AddMimevelWhatsappClient(this IServiceCollection services, string baseAddress)
            => services.AddWhatsappHttpClient((_, client) => client.BaseAddress = new Uri(baseAddress));

        /// <summary>
        /// The string overload for leads below works the same way.
        /// </summary>
        public static IHttpClientBuilder AddMimevelMessagingClient(this IServiceCollection services, string baseAddress)
            => services.AddHttpClient<IMimevelMessagingClient, MimevelMessagingClient>(
                (_, client) => client.BaseAddress = new Uri(baseAddress));

        public static IHttpClientBuilder AddMimevelLeadsClient(this IServiceCollection services, string baseAddress)
            => services.AddHttpClient<IMimevelLeadsClient, MimevelLeadsClient>(
                (_, client) => client.BaseAddress = new Uri(baseAddress));

        public static IHttpClientBuilder AddMimevelLeadsClient(this IServiceCollection services, Action<IServiceProvider, System.Net.Http.HttpClient> configureClient)
            => services.AddHttpClient<IMimevelLeadsClient, MimevelLeadsClient>(configureClient);

        /// <summary>
        /// The private helper keeps both AddMimevelWhatsappClient overloads on one registration.
        /// </summary>
        private static IHttpClientBuilder AddWhatsappHttpClient(this IServiceCollection services, Action<IServiceProvider, System.Net.Http.HttpClient> configureClient)
            => services.AddHttpClient<IMimevelWhatsappClient, MimevelWhatsappClient>(configureClient);
    }
}
