/*
 * Domain helpers. They join selectable items or equipment into comma-separated strings and split
 * them back, toggle selection in a list of choices, map currency codes to symbols, copy ratings
 * with one field changed, and read store state to decide whether damage reporting is needed.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Core.Data.DTO;
using Core.Domain.App;
using Core.Domain.Search;

namespace Core.Extensions
{
    public static class DomainExtensions
    {
        /// <summary>
        /// Example: values a and b give "a,b," then "a,b". TrimEnd removes every trailing comma,
        /// including those left by empty final values.
        /// </summary>
        public static string ToCommaSeparated(this IEnumerable<SelectableItem> items)
        {
            return items.Select(e => e.Value).Aggregate(String.Empty,
                                                        (seed, type) => seed + type + ",").TrimEnd(',');
        }

        /// <summary>
        /// Null input returns null. Every part, including empty ones, becomes an unselected
        /// MultipleChoiceItem, so "a,,b" yields three items.
        /// </summary>
        public static IEnumerable<SelectableItem> ToListFromCommaSeparated(this string item)
        {
            return item?.Split(',')?
                       .ToList()?
                       .Select(v => new MultipleChoiceItem(string.Empty, v, false))? .ToImmutableList();
        }

        public static string ToCommaSeparated(this IEnumerable<Equipment> equipments)
        {
            return equipments.Select(e => e.Type).Aggregate(String.Empty,
                                                        (seed, type) => seed + type + ",").TrimEnd(',');
        }

        /// <summary>
        /// Items are changed in place, and the same instances come back in a new list. A
        /// SingleChoiceItem ends up selected only if it is the target and was not already selected.
        /// So every other single choice is cleared, and tapping the selected one clears it too.
        /// Other items toggle only when their Id matches.
        /// </summary>
        public static ImmutableList<SelectableItem> SelectItem(this ImmutableList<SelectableItem> items, string selectedId)
        {
            var result = new List<SelectableItem>();
            items.ForEach(item =>
            {
                item.IsSelected = item is SingleChoiceItem ? !item.IsSelected && item.Id == selectedId :
                                                          item.Id == selectedId ? !item.IsSelected : item.IsSelected;
                result.Add(item);
            }
            );
            return result.ToImmutableList();
        }

        /// <summary>
        /// The bool is true for euro and for any unrecognized code, which also falls back to "€".
        /// </summary>
        public static (string, bool) ToCurrencySymbol(this string currency)
        {

            switch (currency)
            {
                case Currencies.Euro:
                    return ("€", true);
                case Currencies.USDollar:
                case Currencies.NZDollar:
                    return ("$", false);
                default:
                    return ("€", true);
            }
        }

        /// <summary>
        /// Returns a new Rating rather than changing the input. Only Stars and Feedback are carried
        /// over.
        /// </summary>
        public static Rating WithStars(this Rating rating, int stars)
        {
            return new Rating
            {
                Stars = stars,
                Feedback = rating.Feedback,
            };
        }
        public static Rating WithFeedback(this Rating rating, string feeback)
        {
            return new Rating
            {
                Stars = rating.Stars,
                Feedback = feeback,
            };
        }

        /// <summary>
        /// True when the company shows damages and either no damage report result exists yet or the
        /// result is false. False when the company or its settings are missing, or damages are
        /// hidden.
        /// </summary>
        public static bool CheckNavigationForDamages()
        {
            if (ZALNODORApp.Store.GetState().CompanyState.Company != null && ZALNODORApp.Store.GetState().CompanyState.Company.Settings != null)
            {
                if (ZALNODORApp.Store.GetState().CompanyState.Company.Settings.ShowDamages)
                {
                    if (ZALNODORApp.Store.GetState().ReservationState.DamageReportSent.Result.HasValue)
                    {
                        return ZALNODORApp.Store.GetState().ReservationState.DamageReportSent.Result.HasValue ? !ZALNODORApp.Store.GetState().ReservationState.DamageReportSent.Result.Value : false;
                    }
                    return true;
                }
                return false;
            }
            return false;

        }
    }
}
