/*
 * Trigger action that runs Command with CommandParameter when its trigger fires. It checks
 * CanExecute first and does nothing when Command is null, and it ignores the trigger's own
 * parameter.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace Calbelia.Windows.Interactivity
{
    public class EventToCommand : TriggerAction<FrameworkElement>
    {
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register("Command",
										typeof(ICommand),
										typeof(EventToCommand),
										new UIPropertyMetadata(null));

		public static readonly DependencyProperty CommandParameterProperty =
			DependencyProperty.Register("CommandParameter",
										typeof(object),
										typeof(EventToCommand),
										new UIPropertyMetadata(null));

		public ICommand Command
		{
			get { return (ICommand)GetValue(CommandProperty); }
			set { SetValue(CommandProperty, value); }
		}

		public object CommandParameter
		{
			get { return GetValue(CommandParameterProperty); }
			set { SetValue(CommandParameterProperty, value); }
		}

		protected override void Invoke(object parameter)
		{
			if (Command == null)
			{
				return;
			}

			// A RoutedCommand is run with AssociatedObject as its target, so CanExecute and
			// Execute route from the element the trigger is attached to rather than from keyboard
			// focus.
			if (Command is RoutedCommand)
			{
				var command = Command as RoutedCommand;

				if (command.CanExecute(CommandParameter, AssociatedObject))
				{
					command.Execute(CommandParameter, AssociatedObject);
				}
			}

			else if (Command.CanExecute(CommandParameter))
			{
				Command.Execute(CommandParameter);
			}
		}
	}
}
