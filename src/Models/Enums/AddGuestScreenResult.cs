namespace Resto.Front.Api.FenviLix.Models.Enums
{
    /// <summary>
    /// Add Guest Screen Result
    /// </summary>
    public enum AddGuestScreenResult
    {
        /// <summary>
        /// This is the default when the dialog closes without any button being pressed.
        /// </summary>
        None = 0,
        Cancel,
        AddGuest,
        SearchGuestByPhone4LastDigits
    }
}
