/*
 * One datagram a bot sends to the launcher on UDP port 13451, as UTF-8 JSON:
 * {"Key":"BotStatus","UID":"<account UID>","PID":1234,"Status":3}
 * Key names the command; Status is a GameStatus (number or name, e.g. "GSRUNNING").
 */
using DORTALOR.Core.Networking.Data;
using SuperSocket.ProtoBase;

namespace DORTALOR.Core.Networking.Communication;

public class MinionPackage : IKeyedPackageInfo<string>
{
    public string Key { get; set; }
    public string UID { get; set; }
    public uint PID { get; set; }
    public GameStatus Status { get; set; }
}
