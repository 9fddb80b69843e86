// Stand-in for SuperSocket 2, written from the callers: the host builder and the UDP server it runs.
using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using SuperSocket.Command;
using SuperSocket.ProtoBase;
using SuperSocket.Server.Abstractions;

namespace SuperSocket.Server.Host
{
    public static class SuperSocketHostBuilder
    {
        public static SuperSocketHostBuilder<TPackage> Create<TPackage, TFilter>()
            where TPackage : IKeyedPackageInfo<string>
            where TFilter : PipelineFilterBase<TPackage>, new()
        {
            return new SuperSocketHostBuilder<TPackage>().UsePipelineFilter<TFilter>();
        }
    }

    public class SuperSocketHostBuilder<TPackage> : HostBuilder where TPackage : IKeyedPackageInfo<string>
    {
        /// <summary>Adds the UDP listener service that receives on every listener of the options.</summary>
        public SuperSocketHostBuilder<TPackage> UseUdp<T>() where T : IKeyedPackageInfo<string>
        {
            ConfigureServices((_, s) => s.AddHostedService<UdpServer<T>>());
            return this;
        }

        public SuperSocketHostBuilder<TPackage> UsePipelineFilter<TFilter>() where TFilter : PipelineFilterBase<TPackage>, new()
        {
            ConfigureServices((_, s) => s.AddTransient<PipelineFilterBase<TPackage>, TFilter>());
            return this;
        }

        public SuperSocketHostBuilder<TPackage> UseCommand<T>(Action<CommandOptions> configure) where T : IKeyedPackageInfo<string>
        {
            var options = new CommandOptions();
            configure(options);
            ConfigureServices((_, s) => s.AddSingleton(options));
            return this;
        }

        public SuperSocketHostBuilder<TPackage> ConfigureSuperSocket(Action<ServerOptions> configure)
        {
            var options = new ServerOptions();
            configure(options);
            ConfigureServices((_, s) => s.AddSingleton(options));
            return this;
        }
    }
}

namespace SuperSocket.Server
{
    /// <summary>
    /// Binds a UdpClient to each listener on start; every datagram is decoded by the filter and handed
    /// to the command whose key matches the package, with the sender as the session.
    /// </summary>
    public class UdpServer<TPackage>(ServerOptions options, CommandOptions commands, IServiceProvider services, ILogger<UdpServer<TPackage>> logger)
        : IHostedService where TPackage : IKeyedPackageInfo<string>
    {
        private readonly CancellationTokenSource _cts = new();
        private readonly List<UdpClient> _clients = new();

        private record Session(EndPoint RemoteEndPoint) : IAppSession;

        public Task StartAsync(CancellationToken cancellationToken)
        {
            foreach (var listener in options.Listeners)
            {
                var client = new UdpClient(new IPEndPoint(IPAddress.Parse(listener.Ip), listener.Port));
                if (options.ReceiveBufferSize > 0)
                {
                    client.Client.ReceiveBufferSize = options.ReceiveBufferSize;
                }
                _clients.Add(client);
                _ = ReceiveAsync(client);
                logger.LogInformation("{Name} listens on udp {Ip}:{Port}", options.Name, listener.Ip, listener.Port);
            }
            return Task.CompletedTask;
        }

        private async Task ReceiveAsync(UdpClient client)
        {
            while (!_cts.IsCancellationRequested)
            {
                try
                {
                    var result = await client.ReceiveAsync(_cts.Token);
                    if (options.MaxPackageLength > 0 && result.Buffer.Length > options.MaxPackageLength)
                    {
                        logger.LogWarning("Dropped a datagram of {Length} bytes from {From}", result.Buffer.Length, result.RemoteEndPoint);
                        continue;
                    }
                    var package = services.GetRequiredService<PipelineFilterBase<TPackage>>().Filter(result.Buffer);
                    if (package?.Key == null || !commands.Commands.TryGetValue(package.Key, out var type))
                    {
                        logger.LogWarning("No command for a datagram from {From}", result.RemoteEndPoint);
                        continue;
                    }
                    // In this stub each datagram gets a new command built by its parameterless
                    // constructor, with no services injected, unlike SuperSocket, which creates
                    // commands through dependency injection.
                    var command = (IAsyncCommand<TPackage>)Activator.CreateInstance(type);
                    await command.ExecuteAsync(new Session(result.RemoteEndPoint), package, _cts.Token);
                }
                catch (Exception ex)
                {
                    if (!_cts.IsCancellationRequested)
                    {
                        logger.LogError(ex, "Datagram handling failed");
                    }
                }
            }
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            _cts.Cancel();
            _clients.ForEach(c => c.Dispose());
            return Task.CompletedTask;
        }
    }
}
