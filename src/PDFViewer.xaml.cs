/*
 * Page whose binding context is a PDF object. Because PDF raises a notification when Uri changes,
 * bindings in the page follow the document address.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
    public partial class PDFViewer : ContentPage
    {
        public PDFViewer(PDF pdf)
        {
            InitializeComponent();

            this.BindingContext = pdf;
        }
    }

    public class PDF : ObservableObject
    {
        string uri;

        public string Uri
        {
            get { return uri; }
            set { SetProperty(ref uri, value); }
        }
    }
}
