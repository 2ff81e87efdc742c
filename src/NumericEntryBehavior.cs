/*
 * Behavior that restores an entry's previous text when an edit leaves it unparsable as a double.
 */
using Xamarin.Forms;
namespace QuariDex
{
	public class NumericEntryBehavior : Behavior<Entry>
	{
		protected override void OnAttachedTo(Entry bindable)
		{
			base.OnAttachedTo(bindable);
			bindable.TextChanged += TextChanged_Handler;
		}

		void TextChanged_Handler (object sender, TextChangedEventArgs e)
		{
			// Empty text is accepted so the field can be cleared.
			if (string.IsNullOrEmpty (e.NewTextValue)) {
				return;
			}

			double result;
			// only allow decimal numbers
			if (!double.TryParse (e.NewTextValue, out result)) {
				((Entry)sender).Text = e.OldTextValue;
			}
		}

		protected override void OnDetachingFrom(Entry bindable)
		{
			base.OnDetachingFrom(bindable);
			// Unsubscribing on detach keeps the entry from holding this handler.
			bindable.TextChanged -= TextChanged_Handler;
		}
	}
}
