/*
 * Exercises a Redux Store of int with two middlewares and a subscriber, then the email and
 * single-password validators.
 */
using System.Collections.Generic;
using Core.Domain.Errors;
using Core.Domain.ValidationRules;
using Redux;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// The store the whole app dispatches through, and the validators that login, registration,
    /// password reset and PIN screens rest on.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// The only action type the test store's reducer handles; the reducer adds Value to the int
        /// state.
        /// </summary>
        private class Add : IAction
        {
            public int Value;
        }

        [Fact]
        public void Store_runs_middlewares_in_order_allows_reentry_and_replays_the_current_state()
        {
            var seen = new List<string>();
            // This middleware passes the action on first and only then re-dispatches; Value 10
            // does not trigger another dispatch, so the recursion stops after one extra round.
            Middleware<int> first = store => next => action =>
            {
                seen.Add("first");
                var result = next(action);
                // Re-entering from a middleware must not deadlock.
                if (((Add)action).Value == 1)
                    store.Dispatch(new Add { Value = 10 });
                return result;
            };
            Middleware<int> second = store => next => action => { seen.Add("second"); return next(action); };
            // Trace: 5 + 1 = 6, then the re-dispatched 10 gives 16, and seen gets first, second
            // for each dispatch.
            var s = new Store<int>((state, action) => state + ((Add)action).Value, 5, first, second);

            s.Dispatch(new Add { Value = 1 });

            Assert.Equal(16, s.GetState());
            Assert.Equal(new[] { "first", "second", "first", "second" }, seen);
            // Subscribing replays 16 at once and the dispatch of 4 adds 20; the dispatch of 100
            // comes after the subscription is disposed, so it is not received.
            var received = new List<int>();
            using (s.Subscribe(new Observer(received)))
                s.Dispatch(new Add { Value = 4 });
            s.Dispatch(new Add { Value = 100 });
            Assert.Equal(new[] { 16, 20 }, received);
        }

        private class Observer : System.IObserver<int>
        {
            private readonly List<int> _received;
            public Observer(List<int> received) => _received = received;
            public void OnCompleted() { }
            public void OnError(System.Exception error) { }
            public void OnNext(int value) => _received.Add(value);
        }

        [Theory]
        [InlineData("driver@example.com", true)]
        [InlineData("driver@example", false)]
        [InlineData("", false)]
        [InlineData("two@@example.com", false)]
        public void Email_validation(string email, bool valid)
        {
            // NotValidEmail maps to false and any other error to null, so an input rejected for
            // another reason, including "", fails the expected false.
            var ok = EmailValidator.Validate(email).Match(error => error is NotValidEmail ? false : (bool?)null, _ => true);
            Assert.Equal(valid, ok);
        }

        [Theory]
        [InlineData("", typeof(EmptyPassword))]
        [InlineData("Ab1!", typeof(PasswordShouldHaveMinimum8Chars))]
        [InlineData("abcdefgh1", typeof(PasswordShouldContainAtLeastAnUpperCaseNumericOrSpecialCharacter))]
        [InlineData("Driver123!", null)]
        public void Password_rules_report_the_first_failure(string password, System.Type expected)
        {
            // Each case expects exactly one error type, the first rule that fails; "Ab1!" has 4
            // characters.
            var error = PasswordValidator.Validate(password).Match(e => e.GetType(), _ => null);
            Assert.Equal(expected, error);
            // The two-argument form compares the password with its confirmation, which here differ
            // only in the last character.
            Assert.IsType<PasswordsMismatch>(PasswordValidator.Validate("Driver123!", "Driver123?").Match(e => e, _ => null));
        }
    }
}
