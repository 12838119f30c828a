/*
 * Defines three Redux actions for ratings: one carries no data, and two each carry a single flag
 * that says whether a rating is needed.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Rating
{
    public class CreateRating : IAction
    {
        public CreateRating(){}
    }
    
    public class NeedShareRating : IAction
    {
        public bool NeedRate {get;set;}
        public NeedShareRating(bool needRating) => NeedRate = needRating;
    }
    
    public class NeedRentalRating : IAction
    {
        public bool NeedRate {get;set;}
        public NeedRentalRating(bool needRating) => NeedRate = needRating;
    }
}
