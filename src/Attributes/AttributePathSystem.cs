namespace Carbon.Attributes
{
    /// <summary>
    /// Paths of objects in an attribute database: '/' separated and starting with '/', as
    /// "/Foo/Bar" for the object Bar in the directory "/Foo".
    /// </summary>
    public sealed class AttributePathSystem
    {
    }
}
