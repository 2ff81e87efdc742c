/*
 * WebView with a bindable string Uri, so XAML can bind a document address; the value is stored
 * through UriProperty.
 */
using System;
using Xamarin.Forms;

namespace QuariDex
{
    public class CustomWebView: WebView
    {
        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        public static readonly BindableProperty UriProperty =
            BindableProperty.Create("Uri", typeof(string), typeof(CustomWebView), default(string));
    }
}
