/*
 * Contract for types that render themselves as a CSV header and row.
 */
using Carbon.Attributes;

namespace Carbon.Core.Pipeline.Attributes
{
    public interface IAttributeCSVEntry
    {
        string GetCSVHeader();
        string ToCSVString();
    }
}
