/*
 * WPF value converters between bound data and check states: CheckBoxCheckedConverter maps the
 * strings "0"/"1" to "false"/"true" and back, and RadioButtonCheckedConverter checks a button when
 * the bound value equals its converter parameter.
 */
using System;
using System.Windows.Data;

namespace Quadato.Converter {
	public class CheckBoxCheckedConverter : IValueConverter {
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			if (value == null) return "false";
			switch (value.ToString()) {
				case "0":
					return "false";
				case "1":
					return "true";
			}
			// Any value other than "0" or "1", such as "2" or "yes", shows as unchecked.
			return "false";
		}
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
			switch (value.ToString().ToUpper()) {
				case "TRUE":
					return "1";
				case "FALSE":
					return "0";
			}

			return "0";
		}
	}
	public class RadioButtonCheckedConverter : IValueConverter {
		public object Convert(object value, Type targetType,
							  object parameter, System.Globalization.CultureInfo culture) {
			return value.Equals(parameter);
		}

		public object ConvertBack(object value, Type targetType,
								 object parameter, System.Globalization.CultureInfo culture) {
			// Returning Binding.DoNothing on uncheck leaves the source holding the parameter of
			// whichever button became checked.
			return value.Equals(true) ? parameter : Binding.DoNothing;
		}
	}
}
