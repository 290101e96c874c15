/*
 * A guest rank's name with its cashback and write-off percentages as whole numbers.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class RankInfo
    {
        public string RankName { get; set; } = null!;
        public int CashbackPercentage { get; set; }
        public int WriteOffPercentage { get; set; }
    }
}
