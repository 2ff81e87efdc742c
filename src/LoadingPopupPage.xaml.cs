using System;
using System.Linq;
using System.Threading.Tasks;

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
        /// Removes this popup when it is still open: a success that closed every popup, or a failure
        /// before it was pushed, leaves nothing to remove.
        /// </summary>
        public async Task RemoveIfOpenAsync()
        {
            if (PopupNavigation.PopupStack.Contains(this))
                await PopupNavigation.RemovePageAsync(this, true);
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
