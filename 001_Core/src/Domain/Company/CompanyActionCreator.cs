/*
 * Company slice of the Redux store. A CompanyFetched action carries a company DTO, and the reducer
 * folds it into a new CompanyState through With. Any other action returns the previous state
 * object itself.
 */
using System.Reactive.Linq;
using Core.Data.DTO;
using Core.Data.Network;
using Core.Domain.App;
using Core.Domain.Errors;
using Core.Extensions;
using Redux;

namespace Core.Domain.Company
{
    public class CompanyState
    {
        public CompanyState()
        {
        }

        CompanyState(Data.DTO.Company company)
        {
            Company = company;
        }

        public CompanyState With(Data.DTO.Company Company = null)
        {
            // A null argument keeps the current company, so a CompanyFetched with a null company
            // leaves the stored one in place.
            return new CompanyState(Company ?? this.Company);
        }

        public Data.DTO.Company Company { get; set; }
    }

    public class CompanyFetched : IAction
    {
        public CompanyFetched(Data.DTO.Company company) => Company = company;

        public Data.DTO.Company Company { get; set; }
    }

    public static class CompanyReducer
    {
        public static CompanyState Reduce(CompanyState previous, IAction action)
        {
            switch (action)
            {
                case CompanyFetched companyFetched:
                    // Produces a new state object, so subscribers comparing by reference see a
                    // change.
                    return previous.With(companyFetched.Company);
                default:
                    return previous;
            }
        }
    }
}
