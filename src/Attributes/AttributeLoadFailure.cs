namespace Carbon.Attributes
{
    /// <summary>
    /// An object that failed to load, as IAttributeSourceConfig names it. Nothing in this library
    /// implements that interface, so the type has no members.
    /// </summary>
    public class AttributeLoadFailure
    {
    }
}
