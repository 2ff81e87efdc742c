/*
 * Talks to the QuariDex REST backend through one HttpClient based at App.BackendUrl, sending JSON
 * bodies and deserializing JSON replies into the app's models. The bearer token comes from
 * App.AuthToken: the constructor applies it if it already exists, and Login fetches and applies it
 * otherwise, so authenticated calls on a fresh instance need Login first when no token is stored.
 * Most reads return null unless the device reports a connection, and many also need forceRefresh
 * set to true. Writes report failure by returning false or null, and several copy the server's
 * error JSON onto the caller's model. PostToFacebook uses its own short-lived client and the
 * CheckIn body type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Plugin.Connectivity;

namespace QuariDex
{
    public class OnlineDataStore : IDataStore
    {
        /// <summary>
        /// Shared by every call except PostToFacebook; its Authorization header is set in the
        /// constructor and replaced by a successful Login.
        /// </summary>
        HttpClient client;

        public OnlineDataStore()
        {
            client = new HttpClient();
            // The trailing slash matters: without it HttpClient would drop the last path segment
            // of BackendUrl when resolving the relative "quaridex/..." URIs.
            client.BaseAddress = new Uri($"{App.BackendUrl}/");

            // With no stored token, requests go out without Authorization until Login succeeds on
            // this instance.
            if (App.AuthToken != null)
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.AuthToken.Token);
            }
        }
        #region Account/Login Page
        /// <summary>
        /// Posts the credentials as JSON and returns true only for a success status; a failure
        /// status or any exception (network or deserialization) yields false.
        /// </summary>
        public async Task<bool> Login(LoginCredentials user)
        {
            try
            {
                #region Calls Online Login
                var uri = $"quaridex/auth/token";
                var requestBody = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");

                var response = await client.PostAsync(uri, requestBody);
                var json = await response.Content.ReadAsStringAsync();
                #endregion

                if (response.IsSuccessStatusCode)
                {
                    // App.AuthToken is app-wide state: instances created later read it in their
                    // constructor, while instances created earlier keep whatever header they
                    // already had.
                    App.AuthToken = JsonConvert.DeserializeObject<AuthToken>(json);
                    // A body that deserializes to null leaves the header unchanged, yet the method
                    // still reports success.
                    if(App.AuthToken != null)
                    {
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", App.AuthToken.Token);
                    }

                    return true;
                }

            }
            catch(Exception)
            {
                return false;
            }

            return false;
        }
        #endregion

        #region Participants
        /// <summary>
        /// Returns null when forceRefresh is false or the device is offline, so callers must treat
        /// null as no data. A non-success status makes GetStringAsync throw, and that exception
        /// reaches the caller. On success it also writes the server's total count into
        /// pageOptions.TotalItems, which the caller can use for paging.
        /// </summary>
        public async Task<IEnumerable<Participant>> GetParticipantsAsync(PageOptions pageOptions, bool forceRefresh = false)
        {
            IEnumerable<Participant> participants = null;
            ParticipantsList participantsList = null;

            if (forceRefresh && CrossConnectivity.Current.IsConnected)
            {
                // A null query becomes an empty parameter, and spaces or ampersands are
                // percent-encoded, so "a b&c" is sent as "a%20b%26c".
                var searchQuery = Uri.EscapeDataString(pageOptions.SearchQuery ?? string.Empty);
                var sortQuery = Uri.EscapeDataString(pageOptions.SortQuery ?? string.Empty);
                var uri = $"quaridex/participants?PageNumber={pageOptions.PageNumber}&SearchQuery={searchQuery}&SortQuery={sortQuery}&All={pageOptions.All.ToString()}&ItemsPerPage={pageOptions.ItemsPerPage}";
                var json = await client.GetStringAsync(uri);
                participantsList = await Task.Run(() => JsonConvert.DeserializeObject<ParticipantsList>(json));
                participants = participantsList.Participants;
                // The server's PageOptions must be present in the reply, because its TotalItems is
                // copied back onto the caller's options.
                pageOptions.TotalItems = participantsList.PageOptions.TotalItems;
            }

            return participants;
        }

        /// <summary>
        /// Unlike the other reads, this swallows every exception, so a null result can mean not
        /// requested, offline or failed.
        /// </summary>
        public async Task<Participant> GetParticipant(int participantId, bool forceRefresh = false)
        {
            Participant participant = null;
            try
            {
                if (forceRefresh && CrossConnectivity.Current.IsConnected)
                {
                    var uri = $"quaridex/participants/{participantId}";
                    var json = await client.GetStringAsync(uri);
                    participant = await Task.Run(() => JsonConvert.DeserializeObject<Participant>(json));
                }
            }
            catch (Exception)
            {
            }

            return participant;
        }

        /// <summary>
        /// Same gate as the other reads: null unless forceRefresh is set and the device is
        /// connected; HTTP errors propagate.
        /// </summary>
        public async Task<IEnumerable<ParticipantAttendance>> GetParticipantAttendance(int participantId, bool forceRefresh = false)
        {
            IEnumerable<ParticipantAttendance> participantAttendances = null;

            if (forceRefresh && CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/participants/{participantId}/attendance";
                var json = await client.GetStringAsync(uri);
                participantAttendances = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<ParticipantAttendance>>(json));
            }

            return participantAttendances;
        }

        /// <summary>
        /// There is no connectivity check and the POST has no body; network failures surface as
        /// exceptions, while server rejections return false.
        /// </summary>
        public async Task<bool> CheckIn(int participantId)
        {
            var uri = $"quaridex/participants/{participantId}/checkin";
            var response = await client.PostAsync(uri,null);

            return response.IsSuccessStatusCode;
        }

        /// <summary>
        /// Sends a JSON body of the form {"place": placeId} to the Graph feed endpoint, with the
        /// access token in the query string rather than a header.
        /// </summary>
        public async Task<bool> PostToFacebook(string accessToken, string placeId)
        {
            
            var uri = $"{App.GraphUrl}/v2.9/me/feed?access_token={accessToken}";
            var checkIn = new CheckIn();
            checkIn.place = placeId;
            // This local client hides the field, so the backend bearer token is not sent to the
            // Graph endpoint, and the using declaration disposes it when the method returns.
            using var client = new HttpClient();
            var requestBody = new StringContent(JsonConvert.SerializeObject(checkIn), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, requestBody);

            return response.IsSuccessStatusCode;
        }

        #endregion

        #region  Registration

        /// <summary>
        /// Builds the same paged query as GetParticipantsAsync but returns only the Registrations
        /// list, without writing TotalItems back to pageOptions.
        /// </summary>
        public async Task<IEnumerable<RegistrationItem>> GetRegistrationsAsync(PageOptions pageOptions, bool forceRefresh = false)
        {
            IEnumerable<RegistrationItem> registrations = null;

            if (forceRefresh && CrossConnectivity.Current.IsConnected)
            {
                var searchQuery = Uri.EscapeDataString(pageOptions.SearchQuery ?? string.Empty);
                var sortQuery = Uri.EscapeDataString(pageOptions.SortQuery ?? string.Empty);
                var uri = $"quaridex/director/registrations?PageNumber={pageOptions.PageNumber}&SearchQuery={searchQuery}&SortQuery={sortQuery}&All={pageOptions.All.ToString()}&ItemsPerPage={pageOptions.ItemsPerPage}";
                var json = await client.GetStringAsync(uri);
                registrations = await Task.Run(() => JsonConvert.DeserializeObject<RegistrationsList>(json).Registrations);
            }
            
            return registrations;
        }

        public async Task<Registration> AddRegistrationAsync(Registration registration)
        {
            var uri = $"quaridex/director/registrations/add";
            // Only these four fields are sent, under camelCase names, rather than the whole
            // Registration.
            var registrationObject = new
            {
                email = registration.Email,
                challengeId = registration.ChallengeId,
                userId = registration.UserId,
                locationId = registration.LocationId
            };

            var requestBody = new StringContent(JsonConvert.SerializeObject(registrationObject), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, requestBody);
            var json = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                // On success the caller gets a new object built from the server reply, not the
                // instance that was passed in.
                registration = await Task.Run(() => JsonConvert.DeserializeObject<Registration>(json));
                return registration;
            }
            else
            {
                // On failure the errors land on the caller's original object and null is returned,
                // so the caller must keep its own reference to read them.
                registration.Errors = await Task.Run(() => JsonConvert.DeserializeObject<RegistrationErrors>(json));
                return null;
            }
        }
        #endregion

        #region Account Pages
        public async Task<bool> ForgotPasswordAsync(ForgotPasswordModel forgotPassword)
        {
            var uri = $"quaridex/account/forgotpassword";
            var forgotObject = new
            {
                email = forgotPassword.Email
            };

            var requestBody = new StringContent(JsonConvert.SerializeObject(forgotObject), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, requestBody);
            var json = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
               
                // Clears errors left by an earlier failed attempt so the form no longer shows
                // them.
                forgotPassword.Errors = null;
                return true;
               
            }
            else
            {
                forgotPassword.Errors = await Task.Run(() => JsonConvert.DeserializeObject<ForgotPasswordErrors>(json));
                return false;
            }
        }

        /// <summary>
        /// Serializes the whole model; on failure the server's errors are stored in its Errors
        /// property, and on success they are cleared.
        /// </summary>
        public async Task<bool> ChangePasswordAsync(ChangePasswordModel changePassword)
        {
            var uri = $"quaridex/account/changePassword";

            var requestBody = new StringContent(JsonConvert.SerializeObject(changePassword), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, requestBody);
            var json = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                changePassword.Errors = null;
                return true;
            }
            else
            {
                changePassword.Errors = await Task.Run(() => JsonConvert.DeserializeObject<ChangePasswordErrors>(json));
                return false;
            }
        }
        #endregion

        #region Weigh In Page
        /// <summary>
        /// Null unless forceRefresh is set and the device is connected; HTTP errors propagate.
        /// </summary>
        public async Task<IEnumerable<Metric>> GetMetrics(int participantId, bool forceRefresh = false)
        {
            IEnumerable<Metric> metrics = null;

            if (forceRefresh && CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/participants/{participantId}/statistics";
                var json = await client.GetStringAsync(uri);
                metrics = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<Metric>>(json));
            }

            return metrics;
        }

        /// <summary>
        /// bodyfatPercentage defaults to 0, so a call without it still sends bodyFatPercentage: 0.
        /// A non-success reply yields null and its error body is discarded.
        /// </summary>
        public async Task<Metric> AddWeighIn(int participantId, decimal weight, bool weighOut, string challengeOption, decimal bodyfatPercentage = 0)
        {
            var uri = $"quaridex/participants/{participantId}/weighIn";
            var newParticipant = new
            {
                weight = weight,
                weighOut = weighOut,
                challengeOption = challengeOption,
                bodyFatPercentage = bodyfatPercentage
            };

            var requestBody = new StringContent(JsonConvert.SerializeObject(newParticipant), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, requestBody);
            var json = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
            {
                return await Task.Run(() => JsonConvert.DeserializeObject<Metric>(json));
            }

            return null; // the json will contain errors if needed, but this should only be called by an already logged in user, so there shouldn't be any issues.
        }

        public async Task<ChallengerRegistrationErrors> RegisterUser(ChallengerRegistration challengerRegistration)
        {
            // A null username is sent as an empty string instead of JSON null; this changes the
            // caller's object.
            if (challengerRegistration.Username == null)
                challengerRegistration.Username = "";

            var uri = $"quaridex/participants/new";

            var requestBody = new StringContent(JsonConvert.SerializeObject(challengerRegistration), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, requestBody);
            var json = await response.Content.ReadAsStringAsync();

            // The result is inverted compared with the other writes: null means the registration
            // succeeded, and a non-null errors object means it failed.
            if (response.IsSuccessStatusCode)
            {
                return null;
            }
            else
            {
                return await Task.Run(() => JsonConvert.DeserializeObject<ChallengerRegistrationErrors>(json));
            }
        }
        #endregion

        #region Videos
        /// <summary>
        /// No connectivity or forceRefresh gate; a network failure or non-success status throws to
        /// the caller.
        /// </summary>
        public async Task<IEnumerable<string>> GetYoutubeVideoIds(int challengeId)
        {
            var uri = $"quaridex/youtubevideoids/{challengeId}";
            var json = await client.GetStringAsync(uri);
            return await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<string>>(json));
        }
        #endregion

        #region EditProfile
        /// <summary>
        /// No connectivity gate; userId goes straight into the path, and a non-success status
        /// throws.
        /// </summary>
        public async Task<Director> GetDirector(string userId)
        {
            var uri = $"quaridex/admin/users/{userId}";
            var json = await client.GetStringAsync(uri);
            return await Task.Run(() => JsonConvert.DeserializeObject<Director>(json));
        }

        public async Task<bool> UpdateUser(EditUser user)
        {
            var uri = $"quaridex/admin/users/{user.UserId}/basic";

            var requestBody = new StringContent(JsonConvert.SerializeObject(user), Encoding.UTF8, "application/json");
            var response = await client.PostAsync(uri, requestBody);
            var json = await response.Content.ReadAsStringAsync();

            if (response.IsSuccessStatusCode)
                return true;
            else
            {
                // Deserializes on the calling thread, unlike the other methods. Errors is assigned
                // only on this failure path.
                user.Errors = JsonConvert.DeserializeObject<EditUserErrors>(json);
                return false;
            }
        }
        #endregion

        #region Schedule
        public async Task<IEnumerable<Schedule>> GetSchedulesAsync(PageOptions pageOptions, int locationId, DateTime baseDate, bool forceRefresh = false)
        {
            IEnumerable<Schedule> events = null;
            // The caller's SearchQuery is replaced before the gate, even when no request is made.
            // For locationId 5 it becomes "LocationId.Equals(5)".
            pageOptions.SearchQuery = $"LocationId.Equals({locationId})";
            if (forceRefresh && CrossConnectivity.Current.IsConnected)
            {
                // The invariant culture keeps the date as month/day/four-digit year with slashes,
                // whatever the device's culture.
                var uri = $"quaridex/schedules?PageNumber={pageOptions.PageNumber}&SearchQuery={pageOptions.SearchQuery}&ItemsPerPage={pageOptions.ItemsPerPage}&baseDate={baseDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture)}";
                var json = await client.GetStringAsync(uri);
                events = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<Schedule>>(json));
            }
            return events;
        }
        #endregion

        #region Locations
        /// <summary>
        /// Gated only on connectivity, with no forceRefresh flag; null when offline.
        /// </summary>
        public async Task<IEnumerable<Location>> GetLocationsAsync()
        {
            IEnumerable<Location> locations = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/locations";
                var json = await client.GetStringAsync(uri);
                locations = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<Location>>(json));
          
            }
            return locations;
        }
        #endregion

        #region Drop downs
        /// <summary>
        /// These three drop-down loaders share one pattern: null when offline, otherwise the
        /// deserialized list, and HTTP errors propagate.
        /// </summary>
        public async Task<IEnumerable<DropDown>> GetChallengeTypes() // used for the drop down lists
        {
            IEnumerable<DropDown> challengeTypes = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/types/Challenge";
                var json = await client.GetStringAsync(uri);
                challengeTypes = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<DropDown>>(json));

            }
            return challengeTypes;
        }
        public async Task<IEnumerable<DropDown>> GetChallengeOptions() // used for the drop down list of options
        {
            IEnumerable<DropDown> challengeOptions = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/types/ChallengeOptions";
                var json = await client.GetStringAsync(uri);
                challengeOptions = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<DropDown>>(json));

            }
            return challengeOptions;
        }
        /// <summary>
        /// Returns the challenges for one location in the same DropDown shape the lists use.
        /// </summary>
        public async Task<IEnumerable<DropDown>> GetChallengesByLocation(int locationId)
        {
            IEnumerable<DropDown> challenges = null;
            if (CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/challenges/bylocation/{locationId}";
                var json = await client.GetStringAsync(uri);
                challenges = await Task.Run(() => JsonConvert.DeserializeObject<IEnumerable<DropDown>>(json));

            }
            return challenges;
        }

        #endregion

        #region Participant Activation and Counseling
        /// <summary>
        /// Returns the participant from the server reply, or null when offline or the server
        /// rejects the rollover; the POST has no body.
        /// </summary>
        public async Task<Participant> RolloverParticipant(int participantId, int challengeId)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/participants/{participantId}/rollover/{challengeId}";
                var response = await client.PostAsync(uri,null);
                if(response.IsSuccessStatusCode)
                {
                    // The body is read and parsed inside the background task, so both the read and
                    // the parsing stay off the calling thread.
                    return await Task.Run(async () => JsonConvert.DeserializeObject<Participant>( await response.Content.ReadAsStringAsync()));

                }
            }

            return null;

        }
        public async Task<bool> DropParticpant(int participantId, string comment)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/participants/{participantId}/drop";
                // The comment is sent as a bare JSON string, so late becomes "late" with quotes,
                // and a null comment becomes the literal null.
                var requestBody = new StringContent(JsonConvert.SerializeObject(comment), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(uri,requestBody);
                if (response.IsSuccessStatusCode)
                {
                    return true;

                }
            }

            // False covers both offline and a rejected request, so callers cannot tell the two
            // apart.
            return false;

        }
        public async Task<bool> DeleteParticpant(int participantId)
        {
            if (CrossConnectivity.Current.IsConnected)
            {
                var uri = $"quaridex/participants/{participantId}/delete";
                // SerializeObject(null) produces the text null, so the request carries a JSON null
                // body rather than none.
                var requestBody = new StringContent(JsonConvert.SerializeObject(null), Encoding.UTF8, "application/json");
                var response = await client.PostAsync(uri, requestBody);
                if (response.IsSuccessStatusCode)
                {
                    return true;

                }
            }

            return false;

        }

        #endregion
    }

    /// <summary>
    /// Request body for PostToFacebook; the lowercase property name serializes directly as the key
    /// "place".
    /// </summary>
    public class CheckIn
    {
        public string place { get; set; }
    }
}
