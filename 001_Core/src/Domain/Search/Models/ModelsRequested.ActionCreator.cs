/*
 * Request lifecycle actions for model loading, used by ModelsActionCreator; the requested and
 * failed actions are internal, while the succeeded action, carrying the fetched or cached models,
 * is public and so visible outside the assembly.
 */
using Core.Data.DTO;
using Core.Domain.Errors;
using Redux;
using System.Collections.Generic;

namespace Core.Domain.Search.Models
{
    internal class ModelsRequested : IAction
    {
        public ModelsRequested()
        {
        }
    }

    internal class ModelsRequestFailed : IAction
    {
        public ModelsRequestFailed(Error error)
        {
            Error = error;
        }

        public Error Error { get; set; }
    }

    public class ModelsRequestSucceeded : IAction
    {
        public ModelsRequestSucceeded(IEnumerable<Model> models)
        {
            Models = models;
        }

        public IEnumerable<Model> Models { get; set; }
    }
}
