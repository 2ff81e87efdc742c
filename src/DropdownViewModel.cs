/*
 * Loads the challenges held at the participant's location into Items, which DropDownPopup lists
 * and picks from. A failed load is reported on "message", which App shows as an alert, and Items
 * keeps its old contents because ReplaceRange is never reached.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace QuariDex
{
    /// <summary>
    /// Backs DropDownPopup: the participant to roll over, the challenges of their location and the
    /// chosen one.
    /// </summary>
    public class DropdownViewModel : BaseViewModel
    {
        public Participant Participant { get; set; }
        public ObservableRangeCollection<DropDown> Items { get; set; }
        public DropDown SelectedItem { get; set; }
        public IDataStore DataStore => DependencyService.Get<IDataStore>();

        public DropdownViewModel(Participant participant)
        {
            Participant = participant;
            Items = new ObservableRangeCollection<DropDown>();
        }

        public async Task LoadItems()
        {
            // A second call made while a load is running returns at once, without waiting for that
            // load.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Items.ReplaceRange(await DataStore.GetChallengesByLocation(Participant.LocationId));
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
            }
            finally
            {
                // IsBusy is cleared in finally, so a failed load does not block later loads.
                IsBusy = false;
            }
        }
    }
}
