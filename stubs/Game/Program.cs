/*
 * Stand-in for an account's game with the bot running inside it. The launcher starts it with
 * uid=<account UID> among its arguments; it stays up and, as the bot would, sends that account's
 * status datagram (see MinionPackage) to the launcher on 127.0.0.1:13451 every second, until it is
 * ended.
 */
using System.Net.Sockets;
using System.Text;

var uid = args.FirstOrDefault(s => s.StartsWith("uid="))?.Substring(4) ?? "";
var data = Encoding.UTF8.GetBytes($"{{\"Key\":\"BotStatus\",\"UID\":\"{uid}\",\"PID\":{Environment.ProcessId},\"Status\":\"GSRUNNING\"}}");
using var udp = new UdpClient();
while (true)
{
    udp.Send(data, data.Length, "127.0.0.1", 13451);
    Thread.Sleep(1000);
}
