// Stand-in for Xamarin.Forms (Xamarin.Forms.Core): gesture recognizers; taps are raised by the platform through SendTapped.
using System;
using System.ComponentModel;
using System.Windows.Input;

namespace Xamarin.Forms
{
	public interface IGestureRecognizer : INotifyPropertyChanged
	{
	}

	public class GestureRecognizer : Element, IGestureRecognizer
	{
	}

	public class TappedEventArgs : EventArgs
	{
		public TappedEventArgs(object parameter)
		{
			Parameter = parameter;
		}

		public object Parameter { get; }
	}

	public sealed class TapGestureRecognizer : GestureRecognizer
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);
		public static readonly BindableProperty NumberOfTapsRequiredProperty = BindableProperty.Create(nameof(NumberOfTapsRequired), typeof(int), typeof(TapGestureRecognizer), 1);

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public object CommandParameter
		{
			get => GetValue(CommandParameterProperty);
			set => SetValue(CommandParameterProperty, value);
		}

		public int NumberOfTapsRequired
		{
			get => (int)GetValue(NumberOfTapsRequiredProperty);
			set => SetValue(NumberOfTapsRequiredProperty, value);
		}

		public event EventHandler Tapped;

		public void SendTapped(View sender)
		{
			var parameter = CommandParameter;
			if (Command?.CanExecute(parameter) == true)
				Command.Execute(parameter);
			Tapped?.Invoke(sender, new TappedEventArgs(parameter));
		}
	}
}
