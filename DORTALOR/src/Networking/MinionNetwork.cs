/*
 * Runs a UDP server on all interfaces at port 13451 that decodes datagrams into MinionPackage
 * values with MinionReceiveFilter and dispatches them to the BotStatus command. A single shared
 * instance owns the host: StartAsync builds and runs it, StopAsync shuts it down.
 */
using Microsoft.Extensions.Logging;
using DORTALOR.Core.Networking.Communication;
using DORTALOR.Networking.Commands;
using SuperSocket.Command;
using SuperSocket.Server;
using SuperSocket.Server.Host;
using SuperSocket.Server.Abstractions;
using System;
using Microsoft.Extensions.Hosting;

namespace DORTALOR.Networking
{
    public class MinionNetwork
    {
        private static MinionNetwork instance;

        public static MinionNetwork Instance => instance ?? (instance = new MinionNetwork());

        private IHost serverHost;

        public async Task StartAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A new host is built on every call and replaces the stored one, so StopAsync only
                // reaches the most recently started host.
                serverHost = SuperSocketHostBuilder.Create<MinionPackage, MinionReceiveFilter>()
                    .UseUdp<MinionPackage>()
                    .UsePipelineFilter<MinionReceiveFilter>()
                     .UseCommand<MinionPackage>(options =>
                     {
                         options.AddCommand<BotStatus>();
                     })
                    .ConfigureSuperSocket(options =>
                    {
                        options.Name = "MinionServer";
                        options.AddListener(new ListenOptions
                        {
                            Ip = "0.0.0.0",
                            Port = 13451
                        });
                        options.MaxPackageLength = 8192;
                        options.ReceiveBufferSize = 8192;
                    })
                    .ConfigureLogging(logging =>
                    {
                        logging.ClearProviders();
                        logging.AddConsole();
                    })
                    .Build();

                Console.WriteLine("Starting MinionServer...");
                // RunAsync completes only when the host shuts down or the token is cancelled, so
                // the task returned by StartAsync stays pending for as long as the server runs.
                await serverHost.RunAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Error starting server: {ex.Message}");
                // The error is printed and rethrown with its original stack, so the caller's await
                // sees the failure.
                throw;
            }
        }

        public async Task StopAsync()
        {
            // Does nothing when no host was ever built.
            if (serverHost != null)
            {
                await serverHost.StopAsync();
                Console.WriteLine("Server stopped.");
            }
        }
    }
}
