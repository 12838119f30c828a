/*
 * Request lifecycle actions for brand loading, internal to the assembly and built by
 * BrandsActionCreator: the requested action carries nothing, the failed one carries the Error, and
 * the succeeded one carries the brands, fetched or cached.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;
using System.Collections.Generic;

namespace Core.Domain.Search.Brands
{
    internal class BrandsRequested : IAction
    {
        public BrandsRequested()
        {
        }
    }

    internal class BrandsRequestFailed : IAction
    {
        public BrandsRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    internal class BrandsRequestSucceeded : IAction
    {
        public BrandsRequestSucceeded(IEnumerable<Brand> brands)
        {
            Brands = brands;
        }

        public IEnumerable<Brand> Brands { get; set; }
    }
}
