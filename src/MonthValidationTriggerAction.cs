/*
 * Trigger action that drops an entry's last character when its text does not parse as a number or
 * exceeds 31.
 */
using System;
using Xamarin.Forms;
namespace QuariDex
{
	public class MonthValidationTriggerAction : TriggerAction<Entry>
	{
		protected override void Invoke (Entry entry)
		{
			double result;
			string textEntered = string.Empty;

			if (!string.IsNullOrWhiteSpace(entry.Text))
				textEntered = entry.Text.Substring(0, (entry.Text.Length) - 1);

			bool IsValid = Double.TryParse(entry.Text, out result);
			entry.Text = IsValid ? entry.Text : textEntered;
			// For example, typing 32 leaves 3.
			if (result > 31)
				entry.Text = textEntered;
		}
	}
}
