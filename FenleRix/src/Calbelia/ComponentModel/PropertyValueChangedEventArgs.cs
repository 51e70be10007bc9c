using System.ComponentModel;

namespace Calbelia.ComponentModel
{
	/// <summary>
	///   Описание изменения свойства вместе со старым и новым значением.
	/// </summary>
	/// <typeparam name="T">Тип свойства.</typeparam>
	public class PropertyValueChangedEventArgs<T> : PropertyChangedEventArgs
	{
		public PropertyValueChangedEventArgs(string propertyName, T oldValue, T newValue)
			: base(propertyName)
		{
			OldValue = oldValue;
			NewValue = newValue;
		}

		public T OldValue { get; private set; }

		public T NewValue { get; private set; }
	}
}
