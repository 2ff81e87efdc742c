/*
 * Two view models that fill observable Location lists from the IDataStore service.
 * LocationsViewModel starts loading every location as soon as it is constructed.
 * TrainerProfileViewModel loads a director, then all locations, and flags the ones whose ids
 * appear in the director's LocationIds. SaveDirector then rebuilds that id array from the flags
 * the user toggled. Every failure is reported as an alert sent through MessagingCenter under
 * "message" rather than thrown.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace QuariDex
{
    public class LocationsViewModel : BaseViewModel
    {
        public Location SelectedLocation { get; set; }
        public ObservableRangeCollection<Location> Locations { get; set; }
        public int LocationId { get; set; }

        public IDataStore DataStore => DependencyService.Get<IDataStore>();

        public LocationsViewModel()
        {
            Locations = new ObservableRangeCollection<Location>();
            // Not awaited, so the constructor returns with an empty list that fills in once the
            // data store answers.
            LoadLocations();
        }

        /// <summary>
        /// As async void, any exception not caught here could not reach a caller, so the catch
        /// below turns it into an alert.
        /// </summary>
        async void LoadLocations()
        {
            try
            {
                Locations.Clear();
                Locations.ReplaceRange(await DataStore.GetLocationsAsync());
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
        }
    }

    public class TrainerProfileViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Location> Locations { get; set; }
        Director _director;

        public Director Director
        {
            get
            {
                return _director;
            }
            set
            {
                SetProperty(ref _director, value);
            }
        }

        public string UserId { get; set; }

        public IDataStore DataStore => DependencyService.Get<IDataStore>();

        public TrainerProfileViewModel(string userId)
        {
            Title = "6 Week Challenge";
            Locations = new ObservableRangeCollection<Location>();
            this.Director = new Director();

            this.UserId = userId;
        }

        public async System.Threading.Tasks.Task LoadDirector()
        {
            // A call made while another load or save is running returns at once instead of
            // waiting.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var director = await DataStore.GetDirector(this.UserId);
                this.Director = director;

                Locations.Clear();
                Locations.ReplaceRange(await DataStore.GetLocationsAsync());

                foreach (var location in Locations)
                {
                    // A director whose LocationIds is null makes Any throw, which ends the loop
                    // and shows the error alert.
                    if (director.LocationIds.Any(x => x == location.LocationId))
                        location.IsSelected = true;
                }
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert()
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Only rewrites Director.LocationIds in memory; nothing here sends it to the data store.
        /// </summary>
        public async System.Threading.Tasks.Task SaveDirector()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Sizes the array to the number of selected locations, then fills it in list
                // order. For example, ids 3, 7 and 9 with 3 and 9 selected give [3, 9].
                this.Director.LocationIds = new int[Locations.Where(x => x.IsSelected).Count()];

                int i = 0;
                foreach (var location in Locations)
                {
                    if (location.IsSelected)
                    {
                        this.Director.LocationIds[i] = location.LocationId;
                        i++;
                    }
                }
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert()
                {
                    Title = "Error",
                    Message = "Unable to load items.",
                    Cancel = "OK"
                }, "message");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
