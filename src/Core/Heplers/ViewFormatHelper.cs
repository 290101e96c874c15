/*
 * Static helpers with no shared state that build display strings for a guest: GetFullName joins
 * the non-empty name parts in the order secondName, firstName, middleName through ConcatFullName;
 * ConvertName shortens a name to a first name plus an initial; FormatPhoneNumber masks an
 * 11-character number, keeping only its first character and last four.
 */
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;
using System;
using System.Linq;

namespace Resto.Front.Api.FenviLix.Core.Heplers
{
    /// <summary>
    /// ViewFormat Helper
    /// </summary>
    public static partial class ViewFormatHelper
    {
        /// <summary>
        ///  Get FullName
        /// </summary>
        public static string GetFullName(string firstName, string secondName, string middleName)
        {
            // The count of non-empty parts picks the case below; null and empty strings both count
            // as missing.
            int notNullNames = 0;
            var firstNameIsNullOrEmpty = string.IsNullOrEmpty(firstName);
            if (!firstNameIsNullOrEmpty)
                notNullNames++;

            var secondNameIsNullOrEmpty = string.IsNullOrEmpty(secondName);
            if (!secondNameIsNullOrEmpty)
                notNullNames++;

            var middleNameIsNullOrEmpty = string.IsNullOrEmpty(middleName);
            if (!middleNameIsNullOrEmpty)
                notNullNames++;

            // Nothing given returns null, not an empty string.
            if (notNullNames == 0)
                return null;

            if (notNullNames == 3)
                return ConcatFullName(new string[] { secondName, firstName, middleName });

            if (notNullNames == 2)
            {
                // With two parts present, the missing one decides the pair, and the order
                // secondName-before-firstName is kept.
                if (firstNameIsNullOrEmpty)
                    return ConcatFullName(new string[] { secondName, middleName });

                if (secondNameIsNullOrEmpty)
                    return ConcatFullName(new string[] { firstName, middleName });
                else
                    return ConcatFullName(new string[] { secondName, firstName });
            }

            // Exactly one part is present, so it is returned as is, without ConcatFullName.
            if (!firstNameIsNullOrEmpty)
                return firstName;

            if (!secondNameIsNullOrEmpty)
                return secondName;
            else
                return middleName;
        }


        /// <summary>
        /// Convert GuestStatus
        /// </summary>
        public static string ConvertGuestStatus()
        {
            return string.Empty;
        }

        /// <summary>
        /// Convert name
        /// </summary>
        public static string ConvertName(string firstname, string lastName)
        {
            var hasFirstName = !string.IsNullOrEmpty(firstname);
            var hasLastName = !string.IsNullOrEmpty(lastName);

            // For example, "John" and "Doe" give "John D.".
            if (hasFirstName && hasLastName)
                return string.Format("{0} {1}.", firstname, lastName.First());

            if (!hasFirstName && !hasLastName)
                return "-";

            if (!hasLastName)
                return firstname;

            // Only a last name present also gives "-".
            return "-";
        }

        /// <summary>
        /// Format Phone Number
        /// </summary>
        public static string FormatPhoneNumber(string phoneNumber)
        {
            // A missing number returns null instead of throwing.
            if (phoneNumber == null || phoneNumber == string.Empty)
                return null;

            // Only exactly 11 characters pass, so the country code below is always one character
            // long.
            if (phoneNumber.Length != 11)
                throw new InvalidPhoneNumberException(phoneNumber);

            char[] countryCode = new char[phoneNumber.Length - 10];
            char[] lastDigits = new char[4];

            // This copies the last four characters in order: i runs from 10 down to 7 into
            // lastDigits[3] to lastDigits[0].
            for (int i = phoneNumber.Length - 1; i > phoneNumber.Length - 4 - 1; i--)
            {
                lastDigits[4 - (phoneNumber.Length - i)] = phoneNumber[i];
            }

            for (int i = 0; i < phoneNumber.Length - 10; i++)
            {
                countryCode[i] = phoneNumber[i];
            }

            // For example, "12345678901" gives "+1 XXX-XXX-8901".
            return string.Format("+{0} XXX-XXX-{1}", new string(countryCode), new string(lastDigits));
        }
    }
}
