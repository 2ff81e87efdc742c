/*
 * Loads a participant's weekly metrics from IDataStore and adds each week's front and side photos
 * from Dropbox, using a DropboxClient built from App.DropboxToken. For every metric it builds file
 * paths from MediaFolder, the challenger name and the week number. It then fetches temporary links
 * and thumbnails for those files and publishes the whole list at once. Only the participant
 * constructor creates the client and LoadItemsCommand; the parameterless one sets up Metrics
 * alone.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Dropbox.Api;
using System.IO;

namespace QuariDex
{
    public class StatsViewModel : BaseViewModel
    {
        public ObservableRangeCollection<Metric> Metrics { get; set; }
        public IDataStore DataStore => DependencyService.Get<IDataStore>();
        public Command LoadItemsCommand { get; set; }
        public Participant Participant { get; set; }
        public DropboxClient dbx { get; set; }
        public bool CanWeighIn { get; set; }

        public StatsViewModel()
        {
            Metrics = new ObservableRangeCollection<Metric>();
        }

        public StatsViewModel(Participant participant)
        {    
            dbx = new DropboxClient(App.DropboxToken);
            Participant = participant;
            CanWeighIn = true;
            Metrics = new ObservableRangeCollection<Metric>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        /// <summary>
        /// The Dropbox folder of the participant's weigh-in photos: /Location/ChallengeType_yyyyMMdd
        /// with spaces removed, e.g. "North Side", "Summer Cut", 2024-03-04 gives
        /// /NorthSide/SummerCut_20240304.
        /// </summary>
        internal static string MediaFolder(Participant participant)
        {
            return string.Format("/{0}/{1}_{2}", participant.LocationName.Replace(" ", ""), participant.ChallengeType.Replace(" ", ""), participant.ChallengeStartDate.ToString("yyyyMMdd"));
        }

        /// <summary>
        /// Downloads the thumbnail bytes once; the returned source builds a fresh MemoryStream over
        /// them each time it is read. Any failure returns null, so a missing thumbnail leaves the
        /// photo empty without marking the metric as without media.
        /// </summary>
        private async Task<ImageSource> GetImageSource(string path)
        {
            try
            {
                byte[] imageStream = null;
                using (var response = await dbx.Files.GetThumbnailAsync(new Dropbox.Api.Files.ThumbnailArg(path)))
                {
                    imageStream = await response.GetContentAsByteArrayAsync();
                }
                return ImageSource.FromStream(() => new MemoryStream(imageStream));
            }
            catch (Exception)
            {
                return null;
            }
        }
        

        async Task ExecuteLoadItemsCommand()
        {
            // Prevents overlapping loads, since the page runs this command on every appearance.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Cleared first, so a failed load leaves the list empty under the error alert.
                Metrics.Clear();

                var metrics = await DataStore.GetMetrics(Participant.ParticipantsId, true);

                string folder = MediaFolder(Participant);

                foreach (Metric metric in metrics)
                {
                    // Takes the number from a label such as "Week 3", giving "3".
                    string weekNo = metric.Week.Replace("Week ", "");

                    // A missing file throws here; the metric is then shown without media, with
                    // whatever fields were set before the failure.
                    try
                    {
                        metric.IsWithMedia = true;
                        // E.g. folder /NorthSide/SummerCut_20240304, challenger "Test User" and
                        // week "3" give /NorthSide/SummerCut_20240304/TestUser_3_front.jpg.
                        metric.FrontPath = (await dbx.Files.GetTemporaryLinkAsync(string.Format("{0}/{1}_{2}_front.jpg", folder, Participant.ChallengerName.Replace(" ", ""), weekNo))).Link;
                        metric.SidePath = (await dbx.Files.GetTemporaryLinkAsync(string.Format("{0}/{1}_{2}_side.jpg", folder, Participant.ChallengerName.Replace(" ", ""), weekNo))).Link;
                        metric.FrontPhoto = await GetImageSource(string.Format("{0}/{1}_{2}_front.jpg", folder, Participant.ChallengerName.Replace(" ", ""), weekNo));
                        metric.SidePhoto = await GetImageSource(string.Format("{0}/{1}_{2}_side.jpg", folder, Participant.ChallengerName.Replace(" ", ""), weekNo));
                    }
                    catch(Exception)
                    {
                        metric.IsWithMedia = false;
                    }                                        
                }

                // Published only after every metric's media has been fetched, so the list appears
                // in a single update.
                Metrics.ReplaceRange(metrics);
                
            }
            catch (Exception)
            {
                MessagingCenter.Send(new MessagingCenterAlert {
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
