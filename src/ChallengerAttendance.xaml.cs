/*
 * Page bound to a participant view model that loads attendance when none is loaded yet.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace QuariDex
{
	public partial class ChallengerAttendance : ContentPage
	{
		ParticipantViewModel viewModel;
		public ChallengerAttendance ()
		{
			InitializeComponent ();
		}

		public ChallengerAttendance(ParticipantViewModel _viewModel)
		{
			InitializeComponent ();
			BindingContext = viewModel = _viewModel;
		}		

		protected override void OnAppearing()
		{			
			base.OnAppearing();

			// When the grouped list already holds items, reappearing on this page skips the
			// reload.
			if (viewModel.ParticipantAttendanceGrouped.Count == 0)
			{
				viewModel.LoadAttendance.Execute(null);
			}
		}
	}
}
