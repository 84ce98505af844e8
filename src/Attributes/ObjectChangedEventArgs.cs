using System;
using Carbon.Attributes;

namespace Carbon.Core.Pipeline.Attributes
{
    using AttributePath = Path<Carbon.Attributes.AttributePathSystem>;

    /// <summary>
    /// A type that identifies how the object changed.
    /// </summary>
    public enum ObjectChangedAction
    {
        Add = 0,
        Modify = 1,
        Move = 2,
        Remove = 3,
    }

    /// <summary>
    /// Event arguments for an object change.
    /// </summary>
    public class ObjectChangedEventArgs : EventArgs
    {
        /// <summary>
        /// OldPath is set for Move and Remove; NewPath is set for Add and Move.
        /// </summary>
        public ObjectChangedAction Action;
        public IEditableAttributeDatabase Database;
        public ObjectBase Object;
        public AttributePath OldPath;
        public AttributePath NewPath;
    }

    /// <summary>
    /// Delegate for the event handlers for object changes.
    /// </summary>
    public delegate void ObjectChangedEventHandler(object sender, ObjectChangedEventArgs args);
}
