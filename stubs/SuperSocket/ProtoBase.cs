// Stand-in for SuperSocket 2, written from the callers: the package and filter base types.
namespace SuperSocket.ProtoBase
{
    public interface IKeyedPackageInfo<TKey>
    {
        TKey Key { get; }
    }

    /// <summary>Decodes one received datagram into a package.</summary>
    public abstract class PipelineFilterBase<TPackageInfo>
    {
        public abstract TPackageInfo Filter(ReadOnlySpan<byte> data);
    }
}
