/*
 * Turns a list of brands into selectable items for a picker, single-choice by default, marking as
 * selected the brand whose Name equals the brand stored in the current search terms.
 */
using Core.Data.DTO;
using Core.Domain.App;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace Core.Domain.Search.Brands
{
    public static class BrandsMapper
    {
        public static Func<ImmutableList<Brand>, ImmutableList<SelectableItem>>
            MapToSelectableItem(
                SelectableItem.SelectionType type = SelectableItem.SelectionType.SingleSelection) =>
            brands =>
            {
                var choices = new List<SelectableItem>();
                // Read once per call from the global store; if SearchState is null the whole chain
                // yields null, and then only a brand with a null Name would match.
                var brand = ZALNODORApp.Store.GetState().SearchState?.SearchTerms.Brand;

                brands.ForEach(it =>
                {
                    if (type != SelectableItem.SelectionType.SingleSelection)
                    {
                        choices.Add(new MultipleChoiceItem(it.Id.ToString(), it.Name, it.Name == brand));
                    }
                    else
                    {
                        choices.Add(new SingleChoiceItem(it.Id.ToString(), it.Name, it.Name == brand));
                    }
               });
                return choices.ToImmutableList();
            };
    }
}
