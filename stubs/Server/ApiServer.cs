// Stand-in for the app's API server: the web host, started in-process by the Host and the tests,
// or on its own by Program.
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Ralrazo.Server
{
    public sealed class ApiServer : IDisposable
    {
        private readonly WebApplication app;

        private ApiServer(WebApplication app, ServerState state)
        {
            this.app = app;
            State = state;
            BaseUrl = app.Urls.First().TrimEnd('/');
        }

        /// <summary>
        /// Scheme, host and port the server listens on, e.g. http://127.0.0.1:45678.
        /// </summary>
        public string BaseUrl { get; private set; }

        public ServerState State { get; private set; }

        /// <summary>
        /// Starts a server with fresh state. Port 0 picks a free port; BaseUrl then names the real one.
        /// </summary>
        public static ApiServer Start(string urls = "http://127.0.0.1:0")
        {
            WebApplicationBuilder builder = WebApplication.CreateEmptyBuilder(new WebApplicationOptions());
            builder.WebHost.UseKestrelCore();
            builder.WebHost.UseUrls(urls);
            builder.Services.AddRoutingCore();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);

            WebApplication app = builder.Build();
            ServerState state = new ServerState();
            CheckpointEndpoints.UseGate(app, state);
            AccountEndpoints.Map(app, state);
            UserEndpoints.Map(app, state);
            FeedEndpoints.Map(app, state);
            MediaEndpoints.Map(app, state);
            FriendshipEndpoints.Map(app, state);
            ProfileEndpoints.Map(app, state);
            ExploreEndpoints.Map(app, state);
            NewsEndpoints.Map(app, state);
            PushEndpoints.Map(app, state);
            FacebookEndpoints.Map(app, state);
            NetworkEndpoints.Map(app, state);
            FindFriendsEndpoints.Map(app, state);
            OutsideServiceEndpoints.Map(app, state);
            UploadEndpoints.Map(app, state);
            CheckpointEndpoints.Map(app, state);
            app.StartAsync().GetAwaiter().GetResult();
            return new ApiServer(app, state);
        }

        public void WaitForShutdown()
        {
            app.WaitForShutdown();
        }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }
}
