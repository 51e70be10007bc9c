using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;

namespace Calbelia.ComponentModel
{
	/// <summary>
	///   Базовый класс для наблюдаемых объектов
	/// </summary>
	[Serializable]
	public class ObservableObject : IObservableObject, INotifyPropertyChanged
	{
		#region PropertyChanged events

		/// <summary>
		/// 	Возникает когда изменилось значение любого из свойств объекта.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Debugging Aids

		/// <summary>
		///   Возвращает 
		///   <c>true</c> когда при нарушении соглашений об именовании свойств нужно бросить исключение.
		///   Иначе <c>false</c>
		/// </summary>
		protected virtual bool ThrowOnInvalidPropertyName
		{
			// Returns false, so a name that fails the check is never thrown on unless a derived
			// class overrides this to return true.
			get { return false; }
		}

		/// <summary>
		/// 	Verifies if the property name passed is a public, instance property
		/// 	If it doesn't exist, a <see cref="Exception" /> is thrown.
		/// </summary>
		/// <param name = "propertyName">The name of the property.</param>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName)
		{
			// Проверяем существует ли такое поле хоть в одном из классов старше по иерархии.
			if (GetType().GetProperty(propertyName) == null)
			{
				// The message is built even when nothing is thrown, so in the default case a bad
				// name passes silently.
				var msg = "Invalid property name: " + propertyName;

				// VerifyPropertyName is marked Conditional("DEBUG"), so calls to it are dropped
				// from release builds and this throw can only happen in debug builds.
				if (ThrowOnInvalidPropertyName)
					throw new Exception(msg);
			}
		}

		#endregion

		#region PropertyChanged

		/// <summary>
		///		Вызывает события для <see cref="PropertyChanged"/>
		/// </summary>
		/// <param name = "e">Описание события</param>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// Raises with no subscribers are skipped; the event field is NonSerialized, so a
			// deserialized object starts with no handlers.
			if (PropertyChanged != null)
				PropertyChanged(this, e);
		}

		/// <summary>
		///  Вызывает события для <see cref="PropertyChanged"/>
		/// </summary>
		/// <param name = "propertyNames">
		///		Список имен полей, которые изменились
		/// </param>
		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			// Returns before any event args are allocated when nobody listens. A null array throws
			// in the loop below only when a handler is attached.
			if (PropertyChanged == null)
				return;

			// Names are raised one event each, in the order given; duplicates raise the same event
			// twice.
			foreach (var propertyName in propertyNames)
				OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
