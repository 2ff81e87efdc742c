/*
 * Drives a schedule screen for one location and date. On construction it fetches the locations and
 * picks the one whose id was passed in. Picking a location runs the schedule load, which fills
 * Schedules from the data store for that location and BaseDate. Later changes to SelectedLocation
 * or BaseDate reload it. Failures in either load are reported through a MessagingCenter alert on
 * "message" instead of being thrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuariDex
{
    public class SchedulesViewModel : BaseViewModel
    {
        Location _selectedLocation;
        DateTime _baseDate;
        int _locaDefIndx;

        public ObservableRangeCollection<Schedule> Schedules { get; set; }
        public Command LoadItemsCommand { get; set; }
        /// <summary>
        /// Resolved from the DependencyService on every access, not cached.
        /// </summary>
        public IDataStore DataStore => DependencyService.Get<IDataStore>();

        public PageOptions PageOptions { get; set; }

        public Location SelectedLocation
        {
            get { return _selectedLocation; }
            // This setter raises no property change, and the returned load task is not awaited.
            // Assigning null only stores it and skips the load.
            set
            {
                _selectedLocation = value;
                if (SelectedLocation != null)
                    ExecuteLoadItemsCommand();
            }
        }

        public DateTime BaseDate
        {
            get { return _baseDate; }
            // In the constructor BaseDate is set while SelectedLocation is still null, so that
            // first assignment loads nothing.
            set
            {
                _baseDate = value;
                if (SelectedLocation != null)
                    ExecuteLoadItemsCommand();
            }
        }

        public ObservableRangeCollection<Location> Locations { get; set; }

        public int LocationId { get; set; }

        public int LocationsDefaultIndex { 
                                            get { return _locaDefIndx; }
                                            set
                                            {
                                                SetProperty(ref _locaDefIndx, value);
                                            }
                                         }

        public SchedulesViewModel(int locationId)
        {
            Title = "6 Week Challenge";
            PageOptions = new PageOptions();
            PageOptions.ItemsPerPage = 20;

            // Holds 99 until LoadLocations replaces it with the index of the matching location.
            LocationsDefaultIndex = 99;

            BaseDate = DateTime.Now;
            LocationId = locationId;
            Locations = new ObservableRangeCollection<Location>();
            Schedules = new ObservableRangeCollection<Schedule>();

            // LoadLocations is async void, so the constructor returns before the locations arrive.
            // Schedules stay empty until SelectedLocation is set at its end.
            LoadLocations();
        }

        /// <summary>
        /// async void: a failure here, including the data store call, shows the error alert.
        /// </summary>
        async void LoadLocations()
        {
            try
            {
                Locations.Clear();
                Locations.ReplaceRange(await DataStore.GetLocationsAsync());

                // FindIndex gives -1 when no location has the requested id.
                LocationsDefaultIndex = Locations.ToList().FindIndex(a => a.LocationId == LocationId);

                // SingleOrDefault gives null when nothing matches, so no schedule load runs. It
                // throws when two locations share the id, which lands in the catch and shows the
                // alert.
                SelectedLocation = Locations.SingleOrDefault(a => a.LocationId == LocationId);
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

        async Task ExecuteLoadItemsCommand()
        {
            // A reload asked for while one is running is dropped, not queued. Changing BaseDate
            // mid-load leaves the schedules of the earlier request.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                Schedules.Clear();
                // Paging comes from PageOptions, which the constructor sets to 20 items per page.
                var items = await DataStore.GetSchedulesAsync(PageOptions, SelectedLocation.LocationId, BaseDate, true);
                Schedules.ReplaceRange(items);
            }
            catch (Exception ex)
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
                IsBusy = false;
            }
        }
    }
}
