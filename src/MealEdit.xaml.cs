using System;
using Xamarin.Forms;

namespace QuariDex
{
    /// <summary>
    /// Edits the recipe's fields in place; Done closes the modal page.
    /// </summary>
    public partial class MealEdit : ContentPage
    {
        public MealEdit(Recipe recipe)
        {
            InitializeComponent();
            BindingContext = recipe;
        }

        async void DoneClicked(object sender, EventArgs e)
        {
            await Navigation.PopModalAsync();
        }
    }
}
