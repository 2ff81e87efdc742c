/*
 * Shows the gym schedule page for one location, bound to a SchedulesViewModel. It also defines the
 * Schedule item and three one-way converters that turn a schedule's DateTime into a date label, a
 * day-name label and a weekend or weekday color.
 */
using System;
using Xamarin.Forms;

namespace QuariDex
{
	public partial class GymSchedules : ContentPage
	{
		SchedulesViewModel viewModel;

		public GymSchedules(int locationId)
		{
			InitializeComponent();

			BindingContext = viewModel = new SchedulesViewModel(locationId);
		}
	}

	public class Schedule
	{
		public DateTime ScheduleDate { get; set; }
		public string Timeframe { get; set; }
	}

	public class MonthDayConverter : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter,
							 System.Globalization.CultureInfo culture)
		{
			var dt = (DateTime)value;
			// Writes the full month name, the day with no leading zero and the four-digit year;
			// the format uses the thread's current culture, not the culture argument.
			return string.Format("{0:MMMM d, yyyy}", dt);
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter,
								  System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class DayConverter : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter,
							 System.Globalization.CultureInfo culture)
		{
			var dt = (DateTime)value;
			string dayOfWeek = dt.DayOfWeek.ToString().ToUpper();

			return dayOfWeek;
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter,
								  System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}

	public class DayToColorConverter : IValueConverter
	{
		public Object Convert(Object value, Type targetType, Object parameter,
							 System.Globalization.CultureInfo culture)
		{
			var dt = (DateTime)value;
			string dayOfWeek = dt.DayOfWeek.ToString().ToUpper();

			// The result is a hex string, not a Color, so the bound property must accept a string.
			if (dayOfWeek == "SUNDAY" || dayOfWeek == "SATURDAY")
				return "#F71C30"; //return color as red

			return "#007AB3"; // or return color as blue
		}

		public Object ConvertBack(Object value, Type targetType, Object parameter,
								  System.Globalization.CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
