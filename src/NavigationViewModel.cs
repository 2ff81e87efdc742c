/*
 * Backs the navigation area: it loads the signed-in director, keeps the locations that director
 * may use, picks the preferred one and loads challenges per location. LoadDirector chains the
 * work. It fetches the director, then all locations, filters them into DirectorLocations and sets
 * the default picker index and PageOptions.SelectedLocation. It then builds the profile image name
 * and starts GetImageLink without awaiting it. An "ReloadDirector" message from EditUserViewModel
 * reruns LoadDirector, subject to the same IsBusy guard.
 */
using Dropbox.Api;
using FFImageLoading.Forms;
using System;
using System.IO;
using System.Linq;
using Xamarin.Forms;

namespace QuariDex
{
    public class NavigationViewModel : BaseViewModel
    {
        Director _director;
        PageOptions _pageOptions;
        CachedImage ProfilePicture { get; set; }

        public PageOptions PageOptions
        {
            get
            {
                return _pageOptions;
            }
            set
            {
                SetProperty(ref _pageOptions, value);
            }
        }
        public Location SelectedLocation { get; set; }
        public ObservableRangeCollection<Location> Locations { get; set; }
        public ObservableRangeCollection<Location> DirectorLocations { get; set; }
        public IFileStorage FileStorage
        {
            get
            {
                return DependencyService.Get<IFileStorage>();
            }
        }
        public ObservableRangeCollection<DropDown> Challenges { get; set; }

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
        public IDataStore DataStore => DependencyService.Get<IDataStore>();
        int _locaDefIndx;

        public int LocationsDefaultIndex
        {
            get
            {
                return _locaDefIndx;
            }
            set
            {
                SetProperty(ref _locaDefIndx, value);
            }
        }

        public int LocationId { get; set; }

        public string UserId { get; set; }
        public string Filename { get; set; }
        public string LinkPath { get; set; }

        public NavigationViewModel(CachedImage _ProfilePicture)
        {
            Title = App.AuthToken.Role;
            this.Director = new Director();
            ProfilePicture = _ProfilePicture;
            // -1 means no picker row is selected until LoadDirector finds the preferred location.
            LocationsDefaultIndex = -1;
            Locations = new ObservableRangeCollection<Location>();
            DirectorLocations = new ObservableRangeCollection<Location>();
            Challenges = new ObservableRangeCollection<DropDown>();
            SelectedLocation = new Location();

            PageOptions = new PageOptions();
            MessagingCenter.Subscribe<EditUserViewModel>(this, "ReloadDirector", async (obj) =>
            {
                await LoadDirector();
            });
        }

        public async System.Threading.Tasks.Task LoadChallenges(int locationId)
        {
            try
            {
                Challenges.Clear();
                Challenges.ReplaceRange(await DataStore.GetChallengesByLocation(locationId));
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
        /// Shows the locally stored image when the file exists. Otherwise it downloads the file
        /// into local storage and only shows "Loading.png", so the downloaded picture appears on a
        /// later call that finds the file.
        /// </summary>
        public async void GetImageLink()
        {
            try
            {
                if (FileStorage.FileExists(Filename))
                {
                    // The factory runs each time the image source is loaded, reading the stored
                    // bytes again.
                    ProfilePicture.Source = ImageSource.FromStream(() =>
                    {
                        return new MemoryStream(FileStorage.GetImage(Filename));
                    });
                }
                else
                {
                    // A new client is created and disposed for each download.
                    using var dbxClient = new DropboxClient(App.DropboxToken);
                    var Link = (await dbxClient.Files.GetTemporaryLinkAsync(LinkPath)).Link;
                    await DependencyService.Get<IFileStorage>().SaveImageFromUrl(Link, Filename);
                    ProfilePicture.Source = "Loading.png";
                }

            }
            catch (Exception) // Thrown if the url isn't saved in dropbox yet, or the download fails
            {
                ProfilePicture.Source = "profileplaceholder.jpg";
            }

        }

        public async System.Threading.Tasks.Task LoadDirector()
        {
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var director = await DataStore.GetDirector(UserId);
                this.Director = director;

                Locations.Clear();
                Locations.ReplaceRange(await DataStore.GetLocationsAsync());

                DirectorLocations.Clear();
                foreach (var location in Locations)
                {
                    if (director.LocationIds.Any(x => x == location.LocationId))
                        DirectorLocations.Add(location);

                }

                // FindIndex gives -1 when the preferred id is not among the director's locations.
                // With ids [4, 8, 15] and PrefLocationId 8 the index is 1.
                LocationsDefaultIndex = DirectorLocations.ToList().FindIndex(a => a.LocationId == this.Director.PrefLocationId);
                // Null when no location matches. If more than one matches, SingleOrDefault throws
                // and the catch shows the alert.
                PageOptions.SelectedLocation = DirectorLocations.SingleOrDefault(a => a.LocationId == this.Director.PrefLocationId);

                // Uses the profile_{id}.jpg name that ChangeProfilePicture also uses for its local
                // copy, with the Dropbox copy under /Admins.
                Filename = $"profile_{this.Director.Id}.jpg";
                LinkPath = $"/Admins/{Filename}";

                // Not awaited, so IsBusy is cleared before the image resolves; GetImageLink
                // handles its own failures.
                GetImageLink();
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

    /// <summary>
    /// A label/value pair used for the Challenges list.
    /// </summary>
    public class DropDown
    {
        public string Label { get; set; }
        public int Value { get; set; }
    }
}
