/*
 * Trigger action that drops the last character of an entry's text when the text does not parse as
 * a double, so "12a" becomes "12".
 */
using System;
using Xamarin.Forms;
namespace QuariDex
{
	public class NumericValidationTriggerAction : TriggerAction<Entry>
	{
		protected override void Invoke (Entry entry)
		{
			double result;
			string textEntered = string.Empty;

			if (!string.IsNullOrWhiteSpace(entry.Text))
				textEntered = entry.Text.Substring(0, (entry.Text.Length) - 1);
			
			bool IsValid = Double.TryParse(entry.Text, out result);			
			entry.Text = IsValid ? entry.Text : textEntered;
		}
	}
}
