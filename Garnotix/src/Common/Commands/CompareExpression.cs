/*
 * Turns a PolyState value into a boolean by comparing it with a fixed value using equality,
 * greater-than or less-than. Each StateChanged on the watched state triggers OnResultChanged, so
 * subscribers hear about it only when the comparison outcome changes.
 */
using System;

namespace Garnotix.Common.Commands
{
    public class CompareExpression<T> : StateExpression
        where T : IComparable
    {
        private readonly CompareMethod m_compareMethod;
        private readonly T m_compareTo;
        private readonly PolyState<T> m_state;

        public CompareExpression(PolyState<T> state, T compareTo, CompareMethod compareMethod)
        {
            m_compareTo = compareTo;
            m_state = state;
            // The state holds this lambda, which refers to the expression, so the expression stays
            // subscribed as long as the state exists.
            m_state.StateChanged += (s, e) => OnResultChanged();
            m_compareMethod = compareMethod;
        }

        #region Overrides of StateExpression
        public override bool Result
        {
            get
            {
                switch (m_compareMethod)
                {
                    case CompareMethod.Equals:
                        // For State 5 and compareTo 3, Equals gives false, Greater gives true
                        // because CompareTo returns a positive value, and Less gives false.
                        return m_state.State.Equals(m_compareTo);

                    case CompareMethod.Greater:
                        return m_state.State.CompareTo(m_compareTo) > 0;

                    case CompareMethod.Less:
                        return m_state.State.CompareTo(m_compareTo) < 0;

                    default:
                        // Any other enum value throws when Result is read, not at construction.
                        throw new NotSupportedException();
                }
            }
        }

        public override string DisabledReason
        {
            get { return m_state.ToString(); }
        }

        #endregion
    }
}
