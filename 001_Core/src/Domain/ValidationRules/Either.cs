using System;

namespace Core.Domain.ValidationRules
{
    /// <summary>
    /// Holds exactly one of two values: by convention the error on the left, the accepted value on
    /// the right.
    /// </summary>
    public class Either<TLeft, TRight>
    {
        private readonly TLeft _left;
        private readonly TRight _right;
        private readonly bool _isRight;

        public Either(TLeft left)
        {
            _left = left;
        }

        public Either(TRight right)
        {
            _right = right;
            _isRight = true;
        }

        /// <summary>
        /// Runs the function for the side that is held and returns its result.
        /// </summary>
        public T Match<T>(Func<TLeft, T> left, Func<TRight, T> right)
        {
            return _isRight ? right(_right) : left(_left);
        }
    }
}
