/*
 * String helpers. They capitalize, strip characters, guess a card brand from its number, convert
 * date patterns to .NET custom format strings, and map reservation state and payment provider
 * names to enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static Core.Domain.App.Constants;

namespace Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// Only the first character is upper-cased, using the current culture. Null or empty input
        /// gives String.Empty.
        /// </summary>
        public static string FirstCharToUpper(this string input) =>
            String.IsNullOrEmpty(input) ? String.Empty :
            input.First().ToString().ToUpper() + input.Substring(1);

        /// <summary>
        /// Throws on a null string. The chars sequence is searched once for every character of s.
        /// </summary>
        public static string RemoveChars(this string s, IEnumerable<char> chars)
            => new string(s.Where(c => !chars.Contains(c)).ToArray());

        /// <summary>
        /// Patterns run in order and the first match wins. The number must be digits only, since
        /// spaces or dashes make every pattern fail and give "Unknown Type".
        /// </summary>
        public static string GetCardType(this string cardNumber)
        {

            if (Regex.Match(cardNumber, "^4[0-9]{12}(?:[0-9]{3})?$").Success)
            {
                return "visa";
            }

            // Matches 16 digits that start with 51–55 or with 2221–2720.
            if (Regex.Match(cardNumber, "^(?:5[1-5][0-9]{2}|222[1-9]|22[3-9][0-9]|2[3-6][0-9]{2}|27[01][0-9]|2720)[0-9]{12}$").Success)
            {
                return "mastercard";
            }

            if (Regex.Match(cardNumber, "^3[47][0-9]{13}$").Success)
            {
                return "american express";
            }

            if (Regex.Match(cardNumber, "^6(?:011|5[0-9]{2})[0-9]{12}$").Success)
            {
                return "discover";
            }

            if (Regex.Match(cardNumber, "^(?:2131|1800|35\\d{3})\\d{11}$").Success)
            {
                return "JCB";
            }

            return "Unknown Type";


        }

        /// <summary>
        /// Patterns not listed pass through unchanged, so a string already in .NET format still
        /// works.
        /// </summary>
        public static string ToDateTimeFormats(this string format)
        {
            switch (format)
            {
                case "d/m/Y H:i:s":
                    return "dd/MM/yyyy HH:mm:ss";
                case "m/d/Y H:i:s":
                    return "MM/dd/yyyy HH:mm:ss";
                case "Y-m-d H:i:s":
                    return "yyyy-MM-dd HH:mm:ss";
                default:
                    return format;
            }
        }

        /// <summary>
        /// Exact, case-sensitive lookup. Null or unknown names give States.Unknown.
        /// </summary>
        public static States ToState(this string stringState)
        {
            switch (stringState)
            {
                case "booked":
                    return States.Booked;
                case "cancelled":
                    return States.Cancelled;
                case "completed":
                    return States.Completed;
                case "ontrip":
                    return States.OnTrip;
                case "paid":
                    return States.Paid;
                case "verified":
                    return States.Verified;
                case "started":
                    return States.Started;
                case "payment_failed":
                    return States.PaymentFailed;
                case "ended":
                    return States.Ended;
                default:
                    return States.Unknown;
            }
        }


/// <summary>
/// Unrecognized names, including null, map to Paypass, the same as "paypass".
/// </summary>
public static Provider ToProvider(this string providerString)
        {
            switch (providerString)
            {
                case "cardlink":
                    return Provider.CardLink;
                case "viva":
                    return Provider.VivaWallet;
                case "paypal":
                    return Provider.Paypal;
                case "paymentexpress":
                    return Provider.PaymentExpress;
                case "paypass":
                    return Provider.Paypass;
                default:
                    return Provider.Paypass;
            }
           
        }

      
    }
}
