/*
 * Joins the given parts into one string with single spaces between them.
 */
namespace Resto.Front.Api.FenviLix.Core.Heplers;

public static partial class ViewFormatHelper
{
    private static string ConcatFullName(params string[] parts) => string.Join(" ", parts);
}
