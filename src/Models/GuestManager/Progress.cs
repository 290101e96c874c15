/*
 * A current value counted against the value required to reach the goal.
 */
namespace Resto.Front.Api.FenviLix.Models.GuestManager
{
    public sealed class Progress
    {
        public int Value { get; set; }
        public int RequiredValue { get; set; }
    }
}
