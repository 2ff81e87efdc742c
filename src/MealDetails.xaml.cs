/*
 * Shows a recipe and opens it for editing in a modal navigation page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Net.Http;

namespace QuariDex
{
	public partial class MealDetails : ContentPage
	{
		Recipe _selectedRecipe;
		public MealDetails (Recipe selectedRecipe)
		{
			InitializeComponent ();
			_selectedRecipe = selectedRecipe;
			BindingContext = selectedRecipe;
		}

		async void EditRecipe_Clicked(object sender, EventArgs e)
		{
			// Wrapping the edit page in a NavigationPage gives the modal its own navigation bar
			// and stack.
			var nav = new NavigationPage (new MealEdit(_selectedRecipe));
			await Navigation.PushModalAsync(nav);
		}
	}
}
