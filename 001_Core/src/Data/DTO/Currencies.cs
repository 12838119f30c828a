/*
 * Keeps ISO 4217 currency codes as string constants.
 */
namespace Core.Data.DTO
{
    public static class Currencies
    {
        public const string Euro = "EUR";
        public const string USDollar = "USD";
        public const string NZDollar = "NZD";
    }
}
