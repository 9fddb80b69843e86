/*
 * A bot's status datagram: updates the PID, Status and LastStatusUpdate of the account with the
 * package's UID, when it comes from this machine or from one of the account's AllowedIPAddresses,
 * and hands the PID on to the account's multibox unit.
 */
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using DORTALOR.Core.Networking.Communication;
using DORTALOR.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using SuperSocket.Command;
using SuperSocket.Server.Abstractions;

namespace DORTALOR.Networking.Commands
{
    [Command(Key = "BotStatus")]
    public class BotStatus : IAsyncCommand<MinionPackage>
    {
        private static readonly Logger Log = LogManager.GetLogger("BotStatus");

        public ValueTask ExecuteAsync(IAppSession session, MinionPackage package, CancellationToken cancellationToken)
        {
            var address = ((IPEndPoint)session.RemoteEndPoint).Address;
            var launcherViewModel = App.ServiceProvider.GetRequiredService<LauncherViewModel>();
            LauncherAccount account;
            lock (launcherViewModel._accountListLock)
            {
                account = launcherViewModel.LauncherAccountList.FirstOrDefault(s => s.UID == package.UID);
            }

            if (account == null || !(IsLocalAddress(address) || account.AllowedIPAddresses.Any(s => s.GetIPAddress().Equals(address))))
            {
                Log.Warn($"Status for account {package.UID} from {address} ignored");
                return ValueTask.CompletedTask;
            }

            if (account.WLock())
            {
                account.PID = package.PID;
                account.Status = package.Status;
                account.LastStatusUpdate = DateTime.Now;
                account.WUnlock();
            }

            MultiBoxViewModel.Instance.UpdateUnitStatus(account.UID, account.PID);
            return ValueTask.CompletedTask;
        }

        private static bool IsLocalAddress(IPAddress address)
        {
            return IPAddress.IsLoopback(address) || NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(s => s.GetIPProperties().UnicastAddresses).Any(s => s.Address.Equals(address));
        }
    }
}
