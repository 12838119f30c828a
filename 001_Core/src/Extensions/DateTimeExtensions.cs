/*
 * Helpers for expiry timing: a check for an empty DateTime, and two mappings from remaining
 * minutes to the notice state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Data.DTO;

namespace Core.Extensions
{
    public static class DateTimeExtensions
    {

        /// <summary>
        /// True only when the value's ticks equal default(DateTime), whatever its Kind.
        /// </summary>
        public static bool IsEmpty(this DateTime dateTime)
        {
            return dateTime == default;
        }

        /// <summary>
        /// Example with notice minutes {5, 15}: 20 gives NoNotice, 10 gives Notice, 0 gives
        /// Expired, and -3 gives NoNotice. Inactive, null or empty lists give NoNotice first.
        /// </summary>
        public static ExpiringSteps ToExpiringSteps(this int remainingMinutes, List<int> minutesForNotice, bool isActive)
        {
            if (!isActive)
            {
                return ExpiringSteps.NoNotice;
            }

            if (minutesForNotice == null || minutesForNotice.Count == 0)
            {
                return ExpiringSteps.NoNotice;
            }

            if (remainingMinutes > minutesForNotice.Max())
            {
                return ExpiringSteps.NoNotice;
            }

            if (remainingMinutes > 0)
            {
                return ExpiringSteps.Notice;
            }

            if (remainingMinutes == 0)
            {
                return ExpiringSteps.Expired;
            }

            return ExpiringSteps.NoNotice;
        }

        /// <summary>
        /// Returns remainingMinutes when it is zero or negative, or when it equals one of the
        /// notice minutes; otherwise it returns -1. Example with {5, 15}: 15 gives 15, 10 gives -1,
        /// -2 gives -2. A null list throws only for positive input.
        /// </summary>
        public static int ToExpiringMinutes(this int remainingMinutes, List<int> minutesForNotice)
        {
            int stepMinutes = -1;

            if (remainingMinutes <= 0)
            {
                stepMinutes = remainingMinutes;
                return stepMinutes;
            }

            for (int i = 0; i < minutesForNotice.Count; i++)
            {
                if (remainingMinutes == minutesForNotice[i])
                {
                    stepMinutes = remainingMinutes;
                    break;
                }
                else
                {
                    stepMinutes = -1;
                }
            }

            return stepMinutes;
        }
    }
}
