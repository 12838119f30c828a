/*
 * Redux actions for loading country codes: CountriesRequested has no data, the success action
 * carries an ImmutableList of CountryCode values, and the failure action carries an Error.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;
using System.Collections.Immutable;

namespace Core.Domain.Profile.Countries
{
    public class CountriesRequested : IAction
    {
        public CountriesRequested()
        {
        }
    }

    public class CountriesRequestSucceeded : IAction
    {
        public CountriesRequestSucceeded(
            ImmutableList<CountryCode> countryCodes)
        {
            this.CountryCodes = countryCodes;
        }

        /// <summary>
        /// The list is immutable, so a reducer can keep it in state as received and no holder can
        /// change its contents.
        /// </summary>
        public ImmutableList<CountryCode> CountryCodes { get; }
    }

    public class CountriesRequestFailed : IAction
    {
        public CountriesRequestFailed(Error error)
        {
            this.Error = error;
        }

        public Error Error { get; }
    }
}
