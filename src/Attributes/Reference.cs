namespace Carbon.Attributes
{
    /// <summary>
    /// A reference from one object to another, as IEditableAttributeDatabase names it. Nothing in
    /// this library implements that interface, so the type has no members.
    /// </summary>
    public class Reference
    {
    }
}
