/*
 * Tints an empty entry light red and restores the default background once it has text.
 */
using Xamarin.Forms;
namespace QuariDex
{
	public class RequiredValidationTriggerAction : TriggerAction<Entry>
	{

		protected override void Invoke (Entry sender)
		{
			sender.BackgroundColor = string.IsNullOrEmpty(sender.Text) ? Color.FromHex("#FFCDD2") : Color.Default;
		}
	}
}
