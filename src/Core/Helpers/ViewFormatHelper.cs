using System;
using System.Linq;
using System.Text;
using Resto.Front.Api.FenviLix.Models.PluginModels.Exceptions;

namespace Resto.Front.Api.FenviLix.Core.Helpers;

/// <summary>
/// Вспомогательный класс для формирования строк в интерфейсе.
/// </summary>
public static partial class ViewFormatHelper
{
    private const string PhoneFormat = "+{0} XXX {1}{2}";

    /// <summary>
    /// Формирование ФИО.
    /// </summary>
    /// <param name="firstName">Имя</param>
    /// <param name="secondName">Фамилия</param>
    /// <param name="middleName">Отчество</param>
    /// <returns>Сформированное ФИО, или null, если не было найденно данных.</returns>
    public static string? GetFullName(string? firstName, string? secondName, string? middleName)
    {
        // Empty strings count as absent. Order is last name, first name, middle name; with two
        // parts present, the missing one is simply dropped.
        var dataCount = 0;
        if (!string.IsNullOrEmpty(firstName)) dataCount++;
        if (!string.IsNullOrEmpty(secondName)) dataCount++;
        if (!string.IsNullOrEmpty(middleName)) dataCount++;

        if (dataCount == 0) return null;

        if (dataCount == 3) return ConcatFullName(secondName, firstName, middleName);
        if (dataCount == 2)
        {
            if (string.IsNullOrEmpty(firstName)) return ConcatFullName(secondName, middleName);
            if (string.IsNullOrEmpty(secondName)) return ConcatFullName(firstName, middleName);
            return ConcatFullName(secondName, firstName);
        }

        // Exactly one part is present here, and it is returned as is.
        if (!string.IsNullOrEmpty(firstName)) return firstName;
        if (!string.IsNullOrEmpty(secondName)) return secondName;
        return middleName;
    }

    /// <summary>
    /// Пустая строка для использования в интерфейсе как статус.
    /// Отображение статуса гостя на экран отключено до определения окончательного формата.
    /// </summary>
    /// <returns></returns>
    public static string ConvertGuestStatus()
    {
        return string.Empty;
    }

    /// <summary>
    /// Преобразование имени.
    /// </summary>
    /// <param name="firstname">Имя</param>
    /// <param name="lastName">Фамилия</param>
    /// <returns>Сформированное имя.</returns>
    public static string ConvertName(string? firstname, string? lastName)
    {
        var hasName = !string.IsNullOrEmpty(firstname);
        var hasLastName = !string.IsNullOrEmpty(lastName);

        // Only the first letter of the last name is shown. Example: "Ivan", "Petrov" gives "Ivan
        // P.".
        if (hasName && hasLastName) return $"{firstname} {lastName!.First()}.";
        if (!hasName && !hasLastName) return "-";
        // A last name without a first name also yields "-", so surname alone is never shown.
        if (!hasLastName) return firstname!;
        return "-";
    }

    /// <summary>
    /// Форматирование номера телефона с маской кода оператора.
    /// </summary>
    /// <param name="phoneNumber">Номер телефона.</param>
    /// <returns>Отформатированный номер телефона.</returns>
    public static string? FormatPhoneNumber(string? phoneNumber)
    {
        // Whitespace-only input is not caught here and goes on to parsing.
        if (phoneNumber == null || phoneNumber == string.Empty) return null;

        var internationalNumber = FormatUniversalPhoneNumber(phoneNumber);

        // The legacy formatter is tried only when the library returns an empty result, and it can
        // throw InvalidPhoneNumberException.
        return string.IsNullOrWhiteSpace(internationalNumber)
            ? FormatOldPhoneNumber(phoneNumber) //OBSOLETE для обратной совместимости со старыми версиями (до 3.1)
            : internationalNumber;
    }

    /// <summary>
    /// Разделение строки по 3 блокам Может содержать 0 - 3 первых цифры кончая +7<br/>
    /// Первая строка - только первые 3 цифры<br/>
    /// Вторая - следующие три цифры<br/>
    /// Третья - последние 4 цифры.
    /// </summary>
    /// <param name="phoneNumber">Строка с номером телефона</param>
    /// <returns>Отформатированный номер телефона.</returns>
    [Obsolete]
    private static string FormatOldPhoneNumber(string phoneNumber)
    {
        // Убираем +, если он есть вначале
        phoneNumber = phoneNumber.Trim('+');
        //Для отсечения кода страны, указанного как числовое значения, например: +70123456789
        var clearPhoneLength = phoneNumber.Length - 10;
        // Accepts only 11 to 13 characters after trimming '+': 1 to 3 country-code digits plus 10
        // digits.
        if (clearPhoneLength <= 0 || clearPhoneLength > 3) throw new InvalidPhoneNumberException(phoneNumber);

        // Выделяем код страны
        var countryCode = new char[clearPhoneLength];

        for (var i = 0; i < clearPhoneLength; i++) countryCode[i] = phoneNumber[i];

        // Выделяем следующие 3 цифры
        var cityCode = new char[3];
        // The three digits after the country code are skipped, which leaves the mask, so this
        // block takes the next three. Example: "70123456789" gives "+7 XXX 4566789".
        for (var i = clearPhoneLength + 3; i < phoneNumber.Length - 4; i++) cityCode[i - (clearPhoneLength + 3)] = phoneNumber[i];

        // Выделяем последние 4
        var phoneCode = new char[4];

        for (var i = clearPhoneLength + 3 + 3; i < phoneNumber.Length; i++) phoneCode[i - (clearPhoneLength + 3 + 3)] = phoneNumber[i];

        return string.Format(PhoneFormat, new string(countryCode), new string(cityCode), new string(phoneCode));
    }

    /// <summary>
    /// Разделение строки по 3 блокам по универсальному формату<br/>
    /// Первая строка - код страны<br/>
    /// Вторая - код города (обычно 3 цифры)<br/>
    /// Третья - оставшаяся часть номера.
    /// </summary>
    /// <param name="phoneNumber">Строка с номером телефона</param>
    /// <returns>Отформатированный номер телефона.</returns>
    private static string FormatUniversalPhoneNumber(string phoneNumber)
    {
        // Parse with a null region requires a leading '+'; otherwise it throws
        // NumberParseException and the caller falls back to the legacy format.
        var phoneNumberProvider = PhoneNumbers.PhoneNumberUtil.GetInstance();
        try
        {
            // ПОЯСНЕНИЯ: второй параметр - это если нет кода страны.
            // Для парсинга номера без кода страны необходимо указать код страны, по умолчанию в новой библиотеке установлена россия.
            // Есть вариант парсинга через ParseAndKeepRawInput(phoneNumber, string.Empty), но это делает возможным парсинг
            // коротких номеров, которые не соответсвуют формату данной страны, что менее предпочтительно
            var number = phoneNumberProvider.Parse(phoneNumber, null);

            //Проверяем номер на корректность по формату данной страны
            if (!phoneNumberProvider.IsValidNumber(number)) return string.Empty;

            //Считаем длину кода страны (число может начинаться с 0, поэтому вычисляем длину, а не просто число, когда нам это нужно)
            var countryCodeLength = CountDigits(number.CountryCode);
            //Считаем длину кода оператора

            var lengthOfNationalDestinationCode = phoneNumberProvider.GetLengthOfNationalDestinationCode(number);
            //Оставшаяся часть номера
            var numberEnding = number.NationalNumber.ToString().Substring(lengthOfNationalDestinationCode);

            return ConvertPhoneNumberToMaskString(number.CountryCode, lengthOfNationalDestinationCode, numberEnding);
        }
        catch (PhoneNumbers.NumberParseException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// Подсчет количества цифр в числе
    /// </summary>
    /// <param name="number"></param>
    /// <returns></returns>
    private static int CountDigits(int number)
    {
        // Zero has one digit but Log10 is undefined at zero, so it is handled separately.
        return number == 0
            ? 1
            : (int)Math.Floor(Math.Log10(Math.Abs(number)) + 1);
    }

    /// <summary>
    /// Конвертировать номер телефона в строку с маской кода оператора
    /// </summary>
    /// <param name="countryCode">Код страны</param>
    /// <param name="ndcLength">Длина кода оператора</param>
    /// <param name="numberEnding">Окончание номера</param>
    /// <returns>Строка с маской номера телефона (пример: '+76231234567' => '+ 7 XXX 1234567')</returns>
    private static string ConvertPhoneNumberToMaskString(int countryCode, int ndcLength, string numberEnding)
    {
        // This output has a space after '+', unlike the legacy format.
        var sb = new StringBuilder($"+ {countryCode} ");

        for (var i = 0; i < ndcLength; i++)
        {
            sb.Append("X");
        }

        sb.Append(" " + numberEnding);

        return sb.ToString();
    }
}
