/*
 * Turns vehicle types into selectable items, using the type's Id as a string for the item id and
 * its Name as the label. Types already in the store's search filter are marked as selected.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System;
using Core.Data.DTO;
using Core.Domain.App;

namespace Core.Domain.Search.VehicleTypes
{
    public static class VehicleTypesMapper
    {
        public static Func<ImmutableList<VehicleType>, ImmutableList<SelectableItem>> MapToSelectableItem(SelectableItem.SelectionType type) =>
            (types) =>
            {
                // The filter is read from the global store each time the returned function runs,
                // not when MapToSelectableItem is called.
                var filter = ZALNODORApp.Store.GetState().SearchState.Filter;
                var list = new List<SelectableItem>();
                types.ForEach(it =>
                {
                    if (type == SelectableItem.SelectionType.SingleSelection)
                        list.Add(new SingleChoiceItem(it.Id.ToString(), it.Name, IsInFilter(filter, it)));
                    else
                        list.Add(new MultipleChoiceItem(it.Id.ToString(), it.Name, IsInFilter(filter, it)));
                });
                
                return list.ToImmutableList();
            };

        private static bool IsInFilter(Filter filter, VehicleType vehicleType)
        {
            if (filter == null || filter.VehicleTypes == null || filter.VehicleTypes.Count == 0)
                return false;

            // Ids are compared as strings, so a type with Id 3 matches a filter entry whose Id is
            // "3".
            return filter.VehicleTypes.FirstOrDefault(it => it.Id == vehicleType.Id.ToString()) != null;
        }
    }
}
