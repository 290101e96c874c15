using System.Linq;
using PhoneNumbers;

namespace Resto.Front.Api.FenviLix.Utils
{
    /// <summary>
    /// Phone number normalisation for the loyalty service.
    /// </summary>
    public static class PhoneUtils
    {
        /// <summary>
        /// "+" and the E.164 digits of a valid international number (a leading "+" is required);
        /// an empty string when the number cannot be parsed or is not valid.
        /// </summary>
        public static string NormalizeUniversalPhoneNumber(string phone)
        {
            var phoneNumberUtil = PhoneNumberUtil.GetInstance();
            try
            {
                var number = phoneNumberUtil.Parse(phone, null);
                return phoneNumberUtil.IsValidNumber(number)
                    ? phoneNumberUtil.Format(number, PhoneNumberFormat.E164)
                    : string.Empty;
            }
            catch (NumberParseException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Fallback: the digits of the number alone.
        /// </summary>
        public static string NormalizePhoneNumber(string phone) =>
            phone == null ? string.Empty : new string(phone.Where(char.IsDigit).ToArray());

        public static bool IsNumberValid(string phone)
        {
            var phoneNumberUtil = PhoneNumberUtil.GetInstance();
            try
            {
                return phoneNumberUtil.IsValidNumber(phoneNumberUtil.Parse(phone, null));
            }
            catch (NumberParseException)
            {
                return false;
            }
        }
    }
}
