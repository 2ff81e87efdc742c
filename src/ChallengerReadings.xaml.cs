/*
 * Shows one of several PDF documents in the detail pane of a master-detail page. Each menu handler
 * sets the Uri of the one shared PDF object, and SetDetailPage then wraps a new PDFViewer around
 * that object in a new NavigationPage and closes the menu.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
    public partial class ChallengerReadings : MasterDetailPage
    {
        PDF Pdf;
        PDFViewer PdfViewer;


        public ChallengerReadings()
        {
            InitializeComponent();

            Pdf = new PDF();
            this.Pdf.Uri = "FTDIWelcome.pdf";
            PdfViewer = new PDFViewer(Pdf);
            this.Detail = new NavigationPage(PdfViewer);
        }

        private void WelcomeClicked(object sender, EventArgs e)
        {
            this.Pdf.Uri = "FTDIWelcome.pdf";
            SetDetailPage();
        }

        private void QAClicked(object sender, EventArgs e)
        {
            this.Pdf.Uri = "FTDIQA.pdf";
            SetDetailPage();
        }

        private void HelpClicked(object sender, EventArgs e)
        {
            this.Pdf.Uri = "FTDIHelp.pdf";
            SetDetailPage();
        }

        private void StepClicked(object sender, EventArgs e)
        {
            this.Pdf.Uri = "FTDIStep.pdf";
            SetDetailPage();
        }

        private void SetDetailPage()
        {
            PdfViewer = null;

            PdfViewer = new PDFViewer(this.Pdf);

            this.Detail = new NavigationPage(PdfViewer);
            // Setting IsPresented to false hides the master menu once a document has been chosen.
            this.IsPresented = false;

        }


    }

}
