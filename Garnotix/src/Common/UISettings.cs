using System;
using System.ComponentModel;

namespace Garnotix.Common
{

	/// <summary>
	/// Instances can be serialized, but the PropertyChanged field is excluded, so subscribed
	/// listeners are never serialized.
	/// </summary>
	[Serializable]
	public abstract class UISettings : INotifyPropertyChanged
	{
		
		/// <summary>
		/// Gets notified, when a property has changed.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public abstract void CopyFrom(UISettings other);

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="propertyName">The name of the changed property.</param>
		protected virtual void OnPropertyChanged(string propertyName)
		{
			EventServices.Raise(PropertyChanged, this, propertyName);
		}
	}

}
