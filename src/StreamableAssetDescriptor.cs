namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// An asset a level's display info or media content streams in. Nothing in this library reads
    /// its members, so it has none.
    /// </summary>
    public class StreamableAssetDescriptor
    {
    }
}
