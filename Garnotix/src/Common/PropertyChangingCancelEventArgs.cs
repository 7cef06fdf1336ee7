using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;

namespace Garnotix.Common
{
	/// <summary>
	/// Provides data for a property changing event that can be canceled.
	/// </summary>
	public class PropertyChangingCancelEventArgs : PropertyChangingEventArgs
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="propertyName">name of the property</param>
		public PropertyChangingCancelEventArgs(string propertyName):
			base(propertyName)
		{
		}

		/// <summary>
		/// If set to true, the operation will be canceled.
		/// </summary>
		public bool Cancel
		{
			// False by default; a handler sets it to true to stop the change.
			get;
			set;
		}
	}
}
