/*
 * Shows a participant's weekly metrics through StatsViewModel and opens FullImages for a tapped
 * week. The staff roles Director, Admin and Business get a Weigh In toolbar button that opens
 * ChallengerWeighinV2 for the participant while CanWeighIn is true, and otherwise shows an alert
 * that this week's weigh-in is done. Each appearance reloads the metrics.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace QuariDex
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChallengerStats : ContentPage
    {
        private StatsViewModel viewModel;
        private Participant Participant;
        private ToolbarItem WeighInBtn;

        public ChallengerStats ()
        {
            InitializeComponent();                                   
            
            BindingContext = viewModel = new StatsViewModel();

            viewModel.Metrics.ReplaceRange(new List<Metric>
            {
                new Metric
                {
                    Week = "Week 2",
                    DisplayWeight = "123lbs"
                }
            });
        }

        public ChallengerStats (Participant participant)
        {
            InitializeComponent();
            Participant = participant;
            BindingContext = viewModel = new StatsViewModel(participant);

            // Role is a string, so it is matched against the enum names; the button is created
            // only if CanWeighIn is true at construction.
            if (App.AuthToken.Role == UserRole.Director.ToString()
                || App.AuthToken.Role == UserRole.Admin.ToString()
                || App.AuthToken.Role == UserRole.Business.ToString())
            {
                if(viewModel.CanWeighIn)
                {
                    WeighInBtn = new ToolbarItem();
                    WeighInBtn.Clicked += WeighInClicked;
                    WeighInBtn.Text = "Weigh In";
                    this.ToolbarItems.Add(WeighInBtn);
                }
            }
        }

        async void MetricTapped(object sender, SelectedItemChangedEventArgs e)
        {
            var metric = e.SelectedItem as Metric;

            await Navigation.PushAsync(new FullImages(metric));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (App.AuthToken.Role == UserRole.Director.ToString()
                || App.AuthToken.Role == UserRole.Admin.ToString()
                || App.AuthToken.Role == UserRole.Business.ToString())
            {
                // Removes the button once CanWeighIn has turned false; nothing here adds it back.
                if (viewModel.CanWeighIn == false)
                {
                    this.ToolbarItems.Remove(WeighInBtn);
                }
            }

            // Runs on every appearance, so metrics reload, e.g. after returning from the weigh-in
            // page.
            viewModel.LoadItemsCommand.Execute(null);
        }

        async void WeighInClicked(object subject, EventArgs e)
        {
            if(viewModel.CanWeighIn == true)
            {
                await Navigation.PushAsync(new ChallengerWeighinV2(this.Participant));
            }
            else
            {

                await DisplayAlert("Message", "You already weighed in for this week", "Ok");
            }            
        }        
    }
}
