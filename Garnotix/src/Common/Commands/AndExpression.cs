/*
 * Combines several state expressions into one that is true only when all of them are true, and
 * true when it has none. It listens to each part's ResultChanged and routes that through
 * OnResultChanged, which raises its own event only when the combined result flips.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Garnotix.Common.Commands
{
    public class AndExpression : StateExpression
    {
        private readonly List<StateExpression> m_stateExpressions = new List<StateExpression>();
        public AndExpression(params StateExpression[] expressions)
        {
            m_stateExpressions.AddRange(expressions);
            foreach (var expression in m_stateExpressions)
            {
                // Every part's change triggers a recheck of the combined result; one part flipping
                // while another stays false raises nothing.
                expression.ResultChanged += OnResultChanged;    
            }
        }

        #region Overrides of StateExpression
        public override bool Result
        {
            get
            {
                foreach (var expression in m_stateExpressions)
                {
                    // Stops at the first false part, so later parts are not evaluated.
                    if(!expression.Result)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        public override string DisabledReason
        {
            get
            {
                // Reasons from every false part are appended with no separator; when all parts are
                // true the string is empty.
                var sb = new StringBuilder();
                foreach (var expression in m_stateExpressions)
                {
                    if(!expression.Result)
                    {
                        sb.Append(expression.DisabledReason);        
                    }
                }
                return sb.ToString();
            }
        }
        #endregion

        void OnResultChanged(object sender, EventArgs e)
        {
            OnResultChanged();
        }
    }
}
