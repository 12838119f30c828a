using System.Collections.Generic;
using Core.Data.DTO;
using Core.Extensions;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The rule behind the rental details screen's automatic end: when an active rental counts as
    /// expiring or expired from its remaining minutes and the company's notice thresholds.
    /// </summary>
    public class RentalDetailsJobsTests
    {
        [Theory]
        [InlineData(0, true, ExpiringSteps.Expired)]
        [InlineData(10, true, ExpiringSteps.Notice)]
        [InlineData(61, true, ExpiringSteps.NoNotice)]
        [InlineData(-5, true, ExpiringSteps.NoNotice)]
        [InlineData(0, false, ExpiringSteps.NoNotice)]
        public void Remaining_minutes_give_the_expiry_step_only_for_an_active_rental(int minutes, bool active, ExpiringSteps expected)
        {
            Assert.Equal(expected, minutes.ToExpiringSteps(new List<int> { 60, 30, 10 }, active));
            Assert.Equal(ExpiringSteps.NoNotice, minutes.ToExpiringSteps(new List<int>(), active));
        }
    }
}
