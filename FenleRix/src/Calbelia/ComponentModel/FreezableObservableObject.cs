using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;


namespace Calbelia.ComponentModel
{
	/// <summary>
	///   Базовый замораживаемый класс, уведомляющий об изменении своих свойств.
	/// </summary>
	public abstract class FreezableObservableObject : Freezable, INotifyPropertyChanged
	{
		#region PropertyChanged event

		/// <summary>
		///  Возникает каждый раз когда для данного объекта изменяется какое-то свойство
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Debugging Aids

		/// <summary>
		///   Возвращает <c>true</c> когда при нарушении соглашений об именовании свойств нужно бросить исключение. 
		///   Иначе <c>false</c>
		/// </summary>
		protected virtual bool ThrowOnInvalidPropertyName
		{
			// Default false: an unknown property name is only noticed in the debugger and never
			// throws unless a subclass overrides this.
			get { return false; }
		}

		/// <summary>
		///   Проверяет, существует ли у данного объекта свойство с заданным именем.
		///   Если не существует, то бросается <see cref="Exception" />.
		/// </summary>
		/// <param name = "propertyName">Имя свойства.</param>
		[Conditional("DEBUG")]
		[DebuggerStepThrough]
		public void VerifyPropertyName(string propertyName)
		{
			// Проверяем существует ли такое свойство хоть в одном из классов старше по иерархии.
			if (TypeDescriptor.GetProperties(this)[propertyName] != null) return;

			// Reached only when TypeDescriptor finds no property by that name, which can include
			// properties added through a type descriptor, not only reflected ones.
			var msg = "Invalid property name: " + propertyName;

			// The whole method is Conditional("DEBUG"), so this throw can never occur in release
			// builds whatever the override returns.
			if (ThrowOnInvalidPropertyName)
				throw new Exception(msg);
		}

		#endregion

		#region PropertyChanged

		/// <summary>
		///		Вызывает событие <see cref="E:PropertyChanged" />
		/// </summary>
		/// <param name = "e">описание события</param>
		protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			// The event field is passed into Raise, so the null check and the call act on one
			// snapshot of the delegate.
			Raise(PropertyChanged, e);
		}

		/// <summary>
		///		Вызывает событие <see cref="E:PropertyChanged" />
		/// </summary>
		/// <param name = "e">описание события</param> 
		protected virtual void OnPropertyChanged<T>(PropertyValueChangedEventArgs<T> e)
		{
			// PropertyValueChangedEventArgs is passed to handlers as ordinary
			// PropertyChangedEventArgs; a handler must cast to read the extra data.
			Raise(PropertyChanged, e);
		}

		/// <summary>
		///		Вызывает событие <see cref="E:PropertyChanged" />
		/// </summary>
		/// <param name = "propertyNames">Список имен свойств которые изменились</param> 
		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			// Unlike the ObservableObject version, this loop runs even with no subscribers,
			// allocating one args object per name before Raise drops it.
			foreach (var propertyName in propertyNames)
				OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		///	  Вызывает каждый раз когда вызывается событие <see cref="E:PropertyChanged" />.
		///	  Передает следующие параметры:<br/>
		///	  1) Объект, на к-рым вызывается данный метод<br/>
		///	  2) Описание события<br/>
		///	  Если потребитель события присоединяет к нему какой-либо метод, то он получит следующие параметры:<br/>
		///	  1) Объект-отправитель<br/>
		///	  2) Описание события.
		/// </summary>
		private void Raise(PropertyChangedEventHandler handler, PropertyChangedEventArgs e)
		{
			// The handler is a parameter, so a subscriber removed on another thread after the read
			// is still called once.
			if (handler != null)
				handler(this, e);
		}

		#endregion
	}
}
