/*
 * Passes one BotStatus datagram, parsed by MinionReceiveFilter, straight to the BotStatus command
 * with a session whose remote endpoint is the theory's sender. Each case then checks whether the
 * account in the container's LauncherViewModel took the reported PID and status: it does for
 * loopback and for an address in AllowedIPAddresses, and not for any other address.
 */
using System.Net;
using System.Text;
using DORTALOR.Core.Networking.Communication;
using DORTALOR.Core.Networking.Data;
using DORTALOR.Networking.Commands;
using DORTALOR.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using SuperSocket.Server.Abstractions;
using Xunit;

namespace DORTALOR.Tests;

[Collection("Launcher")]
public class NetworkTests
{
    /// <summary>
    /// RemoteEndPoint is the sender address that the command checks against the account.
    /// </summary>
    private record Session(EndPoint RemoteEndPoint) : IAppSession;

    [Theory]
    [InlineData("127.0.0.1", true)]
    [InlineData("192.0.2.7", true)]
    [InlineData("198.51.100.9", false)]
    public async Task StatusDatagramUpdatesItsAccountOnlyFromThisMachineOrAnAllowedAddress(string from, bool updated)
    {
        if (App.ServiceProvider == null)
        {
            App.ConfigureServices();
        }

        var vm = App.ServiceProvider.GetRequiredService<LauncherViewModel>();
        var acc = new LauncherAccount { UID = "bot1" };
        acc.AllowedIPAddresses.Add(new SerializableIP(IPAddress.Parse("192.0.2.7")));
        lock (vm._accountListLock)
        {
            vm.LauncherAccountList.Add(acc);
        }
        // The UID matches the account added above, so the address check alone decides whether the
        // account changes.
        var package = new MinionReceiveFilter().Filter(Encoding.UTF8.GetBytes("{\"Key\":\"BotStatus\",\"UID\":\"bot1\",\"PID\":4321,\"Status\":\"GSRUNNING\"}"));

        try
        {
            await new BotStatus().ExecuteAsync(new Session(new IPEndPoint(IPAddress.Parse(from), 50000)), package, default);
        }
        catch (FileNotFoundException)
        {
            // The multibox unit is updated last, through WPF, which tests lack.
        }
        finally
        {
            lock (vm._accountListLock)
            {
                vm.LauncherAccountList.Remove(acc);
            }
        }

        // A refused sender leaves PID at 0 and Status at GSNONE.
        Assert.Equal(updated ? (4321u, GameStatus.GSRUNNING) : (0u, GameStatus.GSNONE), (acc.PID, acc.Status));
        // LastStatusUpdate stays DateTime.MinValue when the datagram is refused.
        Assert.Equal(updated, acc.LastStatusUpdate != DateTime.MinValue);
    }
}
