/*
 * Joins the parts with single spaces, keeping separators around empty parts.
 */
namespace Resto.Front.Api.FenviLix.Core.Helpers;

public static partial class ViewFormatHelper
{
    private static string ConcatFullName(params string[] parts) => string.Join(" ", parts);
}
