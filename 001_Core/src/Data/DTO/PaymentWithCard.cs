/*
 * Plain holder for a card payment's id, done flag, provider, URL and error, with no JSON key
 * mapping.
 */
using static Core.Domain.App.Constants;
using Core.Domain.Errors;

namespace Core.Data.DTO
{
    public class PaymentWithCard
    {
        public int Id { get; set; }

        public bool Done { get; set; }

        public Provider Provider { get; set; }

        public string Url { get; set; }

        public Error Error { get; set; }
    }
}
