/*
 * Runs a caller-supplied delegate as a command, after the inherited CheckExecute, and otherwise
 * only forwards its constructors to the base.
 */
namespace Garnotix.Common.Commands {
	public sealed class PolyCommandProxy : PolyCommand {
		#region Constructors
		public PolyCommandProxy(int id, StateExpression enabledExpression,
			StateExpression checkedExpression) : base(id, enabledExpression, checkedExpression){}
		public PolyCommandProxy(int id, StateExpression enabledExpression) : base(id, enabledExpression){}
		/// <summary>
		/// The enabled expression compares the given state against true for equality.
		/// </summary>
		public PolyCommandProxy(int id, PolyState<bool> enabledState) : base(id, new CompareExpression<bool>(enabledState, true, CompareMethod.Equals)){}
		public PolyCommandProxy(int id) : base(id){}
		#endregion

		/// <summary>
		/// CheckExecute runs even when del is null; only the invocation is skipped.
		/// </summary>
		public void Execute(AnonymousEventHandler del) {
            CheckExecute();

			if (del != null) {
				del.Invoke();
			}
		}
	}
}
