/*
 * Bool converter for enum bindings: Convert returns true when the value equals the parameter.
 * ConvertBack returns the parameter for true and Binding.DoNothing otherwise.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Obrotro.MetaInstaller.UI.ValueConverters
{
	public class EnumToBoolConverter : IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return (value != null && value.Equals(parameter));
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A non-null parameter whose type differs from the target type yields UnsetValue
			// instead of a value of the wrong type.
			if (parameter != null && targetType != parameter.GetType())
			{
				return DependencyProperty.UnsetValue;
			}
			return value != null && value.Equals(true) ? parameter : Binding.DoNothing;
		}
	}
}
