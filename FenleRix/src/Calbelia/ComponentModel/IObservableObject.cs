using System.ComponentModel;

namespace Calbelia.ComponentModel
{
	/// <summary>
	///   Наблюдаемый объект: уведомляет об изменении своих свойств.
	/// </summary>
	public interface IObservableObject : INotifyPropertyChanged
	{
	}
}
