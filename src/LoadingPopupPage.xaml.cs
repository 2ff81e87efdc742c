using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Rg.Plugins.Popup.Extensions;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;

namespace QuariDex
{
    public partial class LoadingPopupPage : PopupPage
    {
        Loading loading;
        public LoadingPopupPage()
        {
            InitializeComponent();

            loading = new Loading();
            loading.Message = "Loading..";
            BindingContext = loading;

            // Any sender publishing "LoadMessage" with a string payload replaces the displayed
            // text while this popup exists.
            MessagingCenter.Subscribe<string, string>(this, "LoadMessage", (obj, item) =>
            {
                loading.Message = item;
            });
        }

        /// <summary>
        /// Returning true swallows the hardware back button so the popup cannot be dismissed while
        /// loading.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {            
            return true;
        }
    }
}
