/*
 * Turns models into selectable items labelled with their Name, multiple-choice by default,
 * pre-selecting each model whose id appears among the filter's models in the current store state.
 */
using Core.Data.DTO;
using Core.Domain.App;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Core.Domain.Search.Models
{
    public static class ModelsMapper
    {
        public static Func<ImmutableList<Model>, ImmutableList<SelectableItem>>
            MapToSelectableItem(SelectableItem.SelectionType type = SelectableItem.SelectionType.MultipleSelection) =>
            models =>
            {
                // SearchState is dereferenced without a null check here, so the store must already
                // hold a search state before this mapper runs, and models must not be null either.
                var filter = ZALNODORApp.Store.GetState().SearchState.Filter;
                var choices = new List<SelectableItem>();
                models.ForEach(it =>
                {
                    if (type != SelectableItem.SelectionType.SingleSelection)
                    {
                        choices.Add(new MultipleChoiceItem(it.Id.ToString(), it.Name, IsInFilter(filter, it)));
                    }
                    else
                    {
                        choices.Add(new SingleChoiceItem(it.Id.ToString(), it.Name, IsInFilter(filter, it)));
                    }

                });
                return choices.ToImmutableList();
            };

        /// <summary>
        /// Compares the filter's string ids with the model id converted to text, so a model with Id
        /// 12 matches an entry "12".
        /// </summary>
        private static bool IsInFilter(Filter filter, Model model)
        {
            if (filter == null || filter.Models == null || filter.Models.Count == 0)
            {
                return false;
            }

            return filter.Models.FirstOrDefault(
                       it => it.Id == model.Id.ToString()) != null;
        }
    }
}
