// Stands in for the LitJson that the library was written against: the served LitJson package has
// no JsonNumericalPrecision attribute.
using System;

namespace LitJson
{
    /// <summary>
    /// Writes a number property rounded to the given count of decimals.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class JsonNumericalPrecision : Attribute
    {
        public JsonNumericalPrecision(int digits)
        {
            this.Digits = digits;
        }

        public int Digits { get; private set; }
    }
}
