/*
 * Recipe list page; tapping a recipe pushes its MealDetails page.
 */
using System;

using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace QuariDex
{
    public partial class MealPlan : ContentPage
    {
        public MealPlan()
        {
            InitializeComponent();
        }

        async void Handle_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // The as-cast and null check also cover the second ItemSelected event, which is raised
            // when the selection is cleared below.
            var item = e.SelectedItem as Recipe;
            if (item == null)
                return;

            var detailsPage = new MealDetails(item);
            await Navigation.PushAsync(detailsPage);

            // Manually deselect item
            RecipeListView.SelectedItem = null;
        }
    }
}
