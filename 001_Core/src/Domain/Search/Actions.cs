/*
 * Defines the Redux actions of the search flow. Three public actions start a search, a private
 * search or an initial search, and each carries the SearchTerms to use. There is also an
 * init-completed marker and an action for selecting a result by id. The outcome actions are
 * internal, so only code in this assembly can create them: failure with an Error, and received
 * results with vehicles and a total. Public and private searches each have their own failure and
 * received pair.
 */
using System.Collections.Generic;
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;

namespace Core.Domain.Search
{
    public class SearchRequested : IAction
    {
        public SearchRequested(SearchTerms terms)
        {
            this.SearchTerms = terms;
        }

        public SearchTerms SearchTerms { get; set; }
    }

    public class PrivateSearchRequested : IAction
    {
        public PrivateSearchRequested(SearchTerms terms)
        {
            this.SearchTerms = terms;
        }

        public SearchTerms SearchTerms { get; set; }
    }

    public class InitSearchRequested : IAction
    {
        public InitSearchRequested(SearchTerms terms)
        {
            this.SearchTerms = terms;
        }

        public SearchTerms SearchTerms { get; set; }
    }

    public class InitActionsCompleted : IAction
    {
        public InitActionsCompleted() { }
    }
    

    internal class SearchRequestFailed : IAction
    {
        public SearchRequestFailed(Error error)
        {
            this.Error = error;
        }

        public Error Error { get; set; }
    }
    
    internal class PrivateSearchRequestFailed : IAction
    {
        public PrivateSearchRequestFailed(Error error)
        {
            this.Error = error;
        }

        public Error Error { get; set; }
    }


    public class SearchResultSelected : IAction
    {
        /// <summary>
        /// Carries a single int id; SearchState keeps its own SelectedId, which starts at -1.
        /// </summary>
        public SearchResultSelected(int resultId)
        {
            this.SelectedId = resultId;
        }

        public int SelectedId { get; set; }
    }

    internal class SearchResultsReceived : IAction
    {
        /// <summary>
        /// Total is passed in separately from Vehicles and is not computed from it, so it can
        /// differ from the number of vehicles carried.
        /// </summary>
        public SearchResultsReceived(IEnumerable<Vehicle> vehicles, int total)
        {
            this.Vehicles = vehicles;
            this.Total = total;
        }

        public IEnumerable<Vehicle> Vehicles { get; set; }
        public int Total { get; set; }
    }
    
    internal class PrivateSearchResultsReceived : IAction
    {
        public PrivateSearchResultsReceived(IEnumerable<Vehicle> vehicles, int total)
        {
            this.Vehicles = vehicles;
            this.Total = total;
        }

        public IEnumerable<Vehicle> Vehicles { get; set; }
        public int Total { get; set; }
    }
}
