/*
 * Wraps a list of payment methods from any provider behind IPaymentMethod.
 */
using System.Collections.Generic;
using Core.Data.DTO.Cards;

namespace Core.Data.DTO.Accounts
{
    public class UserCardProfile
    {
        public List<IPaymentMethod> Cards;

        public UserCardProfile(List<IPaymentMethod> cards)
        {
            Cards = cards;
        }
    }
}
