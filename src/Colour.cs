namespace Carbon.Core.Pipeline
{
    /// <summary>
    /// A colour of a level's display info. Nothing in this library reads its members, so it has
    /// none.
    /// </summary>
    public class Colour
    {
    }
}
