/*
 * Builds a mapper that turns vehicles into selectable seat-count options. It takes each vehicle's
 * Seats, drops duplicates, and makes one item per distinct value, using the number's string form
 * as both id and label. For example, seats 5, 5 and 7 give items "5" and "7". Multiple selection
 * is the default; SingleSelection yields SingleChoiceItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Core.Data.DTO;

namespace Core.Domain.Search
{
    public static class SeatsWrapper
    {
        public static Func<ImmutableList<Vehicle>, ImmutableList<SelectableItem>> MapToSelectableItem(SelectableItem.SelectionType type = SelectableItem.SelectionType.MultipleSelection) =>
            (seats) =>
            {
                var list = new List<SelectableItem>();

                seats.Select(veh => veh.Seats).Distinct().ToImmutableList().ForEach(it =>
                {
                    if (type == SelectableItem.SelectionType.SingleSelection)
                        list.Add(new SingleChoiceItem(it.ToString(), it.ToString()));
                    else
                        list.Add(new MultipleChoiceItem(it.ToString(), it.ToString()));
                });
                return list.ToImmutableList();
            };
    }
}
