/*
 * Turns equipment types into selectable items, multiple-choice by default, showing each type's
 * Type text and pre-selecting those already present in the search filter of the current store
 * state.
 */
using Core.Data.DTO;
using Core.Domain.App;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Core.Domain.Search.EquipmentTypes
{
    public static class EquipmentsMapper
    {
        public static Func<ImmutableList<Equipment>, ImmutableList<SelectableItem>>
            MapToSelectableItem(SelectableItem.SelectionType type = SelectableItem.SelectionType.MultipleSelection) =>
            types =>
            {
                var choices = new List<SelectableItem>();
                var filter = ZALNODORApp.Store.GetState().SearchState?.Filter;
                // A null input list produces an empty result instead of throwing.
                types?.ForEach(it =>
                {
                    if (type != SelectableItem.SelectionType.SingleSelection)
                    {
                        choices.Add(new MultipleChoiceItem(it.Id.ToString(), it.Type, IsInFilter(filter, it)));
                    }
                    else
                    {
                        choices.Add(new SingleChoiceItem(it.Id.ToString(), it.Type, IsInFilter(filter, it)));
                    }
                });
                return choices.ToImmutableList();
            };

        /// <summary>
        /// Matches by id as text: filter entries hold string ids, so an equipment with Id 7 is
        /// selected when the filter has an entry whose Id is "7"; a missing filter or an empty list
        /// selects nothing.
        /// </summary>
        private static bool IsInFilter(Filter filter, Equipment equip)
        {
            if (filter == null || filter.Equipments == null || filter.Equipments.Count == 0)
            {
                return false;
            }

            return filter.Equipments.FirstOrDefault(
                it => it.Id == equip.Id.ToString()) != null;
        }
    }
}
