/*
 * Popup menu for trainer actions that closes itself, together with every other open popup, when
 * its background is tapped.
 */
using System;

using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

namespace QuariDex
{
    public partial class TrainerActionsMenu : PopupPage
    {
        public TrainerActionsMenu()
        {
            InitializeComponent();
        }

        private void Handle_Tapped(object sender, EventArgs e)
        {
        }

        protected override bool OnBackgroundClicked()
        {
            CloseAllPopup();
            // Returning false stops the plugin from closing only this popup; CloseAllPopup has
            // already started popping all of them.
            return false;

        }

        async void CloseAllPopup()
        {
            await Navigation.PopAllPopupAsync();
        }
    }
}
