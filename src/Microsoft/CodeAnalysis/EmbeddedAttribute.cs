/*
 * Declares an empty, internal, sealed attribute in the Microsoft.CodeAnalysis namespace.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : global::System.Attribute
    {
    }
}
