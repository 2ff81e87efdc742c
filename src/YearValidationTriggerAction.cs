/*
 * Trigger action that drops an entry's last character when its text is not a number or exceeds
 * 9999, so "20245" becomes "2024".
 */
using System;
using Xamarin.Forms;
namespace QuariDex
{
	public class YearValidationTriggerAction : TriggerAction<Entry>
	{
		protected override void Invoke (Entry entry)
		{
			double result;
			string textEntered = string.Empty;

			if (!string.IsNullOrWhiteSpace(entry.Text))
				textEntered = entry.Text.Substring(0, (entry.Text.Length) - 1);
			
			bool IsValid = Double.TryParse(entry.Text, out result);			
			entry.Text = IsValid ? entry.Text : textEntered;
			if (result > 9999)
				entry.Text = textEntered;
		}
	}
}
