/*
 * Decodes a received datagram (UTF-8 JSON, see MinionPackage) into a MinionPackage.
 */
using System.Text;
using Newtonsoft.Json;
using SuperSocket.ProtoBase;

namespace DORTALOR.Core.Networking.Communication;

public class MinionReceiveFilter : PipelineFilterBase<MinionPackage>
{
    public override MinionPackage Filter(ReadOnlySpan<byte> data)
    {
        return JsonConvert.DeserializeObject<MinionPackage>(Encoding.UTF8.GetString(data));
    }
}
