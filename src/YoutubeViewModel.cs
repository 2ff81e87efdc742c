/*
 * Turns a challenge id into a list of video details. The load command asks the data store for the
 * challenge's video ids, then fetches details for all of them in one HTTP request. It parses the
 * JSON into YoutubeItem objects and replaces YoutubeItems with them. IsBusy keeps loads from
 * overlapping. Any failure, whether HTTP, parsing or the data store, ends in the caller's catch
 * and shows the alert.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Threading.Tasks;

using System.Collections;
using System.Net.Http;



namespace QuariDex
{
    public class YoutubeViewModel : BaseViewModel
    {
        private const string ApiKey = "YOUR_YOUTUBE_API_KEY";
        /// <summary>
        /// The {0} slot is filled with the comma-joined video ids in GetVideosDetailsAsync.
        /// </summary>
        private string apiUrlForVideosDetails= App.YoutubeUrl + @"/youtube/v3/videos?part=snippet,statistics&id={0}&key="+ApiKey;

        public IDataStore DataStore => DependencyService.Get<IDataStore>();
        public Command LoadItemsCommand { get; set; }
        public ObservableRangeCollection<YoutubeItem> YoutubeItems { get; set; }
        public int ChallengeId { get; set; }

        public YoutubeViewModel(int challengeId)
        {
            ChallengeId = challengeId;
            YoutubeItems = new ObservableRangeCollection<YoutubeItem>();

            // Wraps the async load so a page can start it with Execute(null) without awaiting it.
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
        }

        async Task ExecuteLoadItemsCommand()
        {
            // A second Execute while a load is in progress returns at once.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                // Cleared before the fetch, so the bound list shows empty while loading, and stays
                // empty if the load fails.
                YoutubeItems.Clear();

                var videoIds = await DataStore.GetYoutubeVideoIds(ChallengeId);
                var youtubeItems = await GetVideosDetailsAsync(videoIds);
                
                YoutubeItems.ReplaceRange(youtubeItems);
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

        private async Task<IEnumerable<YoutubeItem>> GetVideosDetailsAsync(IEnumerable<string> videoIds)
        {
            string allIds = "";
            // Each id is followed by a comma, so ids "a" and "b" give "a,b," in the request.
            foreach (var id in videoIds) { allIds += id + ","; }

            using var httpClient = new HttpClient();
            // An HTTP failure here is thrown before the try below and goes straight to
            // ExecuteLoadItemsCommand's catch.
            var json = await httpClient.GetStringAsync(string.Format(apiUrlForVideosDetails, allIds));

            List<YoutubeItem> videoList = new List<YoutubeItem>();

            try
            {

                // For a JSON object body the dynamic result is a JObject, which this assignment
                // relies on.
                JObject result = JsonConvert.DeserializeObject<dynamic>(json);
                JArray videos = result.Value<JArray>("items");
                // Items are added in the order the response lists them.
                foreach (JToken video in videos)
                {
                    JObject snippet = video.Value<JObject>("snippet");
                    JObject statistics = video.Value<JObject>("statistics");

                    // A missing snippet would throw on the Title line, because only the later
                    // lines use ?. Any thumbnail size absent from the response leaves its URL
                    // null.
                    YoutubeItem youtubeItem = new YoutubeItem
                    {
                        Title = snippet.Value<string>("title"),
                        Description = snippet.Value<string>("description"),
                        VideoId = video?.Value<string>("id"),
                        DefaultThumbnailUrl = snippet?.Value<JObject>("thumbnails")?.Value<JObject>("default")?.Value<string>("url"),
                        MediumThumbnailUrl = snippet?.Value<JObject>("thumbnails")?.Value<JObject>("medium")?.Value<string>("url"),
                        HighThumbnailUrl = snippet?.Value<JObject>("thumbnails")?.Value<JObject>("high")?.Value<string>("url"),
                        StandardThumbnailUrl = snippet?.Value<JObject>("thumbnails")?.Value<JObject>("standard")?.Value<string>("url"),
                        MaxResThumbnailUrl = snippet?.Value<JObject>("thumbnails")?.Value<JObject>("maxres")?.Value<string>("url")
                };

                    videoList.Add(youtubeItem);
                }
                return videoList;
            }
            catch (Exception ex)
            {
                // A parse failure reaches the caller's catch, which shows the error alert.
                throw;
            }
        }
    }
}
