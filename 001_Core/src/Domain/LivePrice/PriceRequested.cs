/*
 * Signals that a live-price request has begun; it carries no data.
 */
using Redux;

namespace Core.Domain.LivePrice
{
    public class PriceRequested : IAction
    {
        public PriceRequested()
        {
        }
    }
}
