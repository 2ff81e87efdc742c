/*
 * Declares asynchronous contracts for the app's data access and local image storage. IDataStore
 * covers participants, attendance, metrics, weigh-ins, registrations, schedules, locations,
 * directors, drop-down lists and account actions such as login, registration and password changes.
 * Many read methods take an optional forceRefresh flag that defaults to false. IFileStorage saves
 * images fetched from a URL under a filename and can read them back as bytes, check whether they
 * exist, and resolve their paths.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.Http;
using System;
using Plugin.Connectivity;
using Plugin.Settings;
using Newtonsoft.Json;

namespace QuariDex
{
    public interface IDataStore
    {
        /// <summary>
        /// PageOptions carries the paging, search and sort settings for the list request.
        /// </summary>
        Task<IEnumerable<Participant>> GetParticipantsAsync(PageOptions pageOptions, bool forceRefresh = false);
        Task<Participant> GetParticipant(int participantId, bool forceRefresh = false);
        Task<IEnumerable<ParticipantAttendance>> GetParticipantAttendance(int participantId, bool forceRefresh = false);
        Task<bool> PostToFacebook(string accessToken, string placeId);
        Task<bool> CheckIn(int participantId);
        Task<IEnumerable<RegistrationItem>> GetRegistrationsAsync(PageOptions pageOptions, bool forceRefresh = false);
        Task<IEnumerable<Metric>> GetMetrics(int participantId, bool forceRefresh = false);
        Task<Registration> AddRegistrationAsync(Registration registation);
        Task<bool> ForgotPasswordAsync(ForgotPasswordModel forgotPassword);
        /// <summary>
        /// The body fat percentage defaults to 0, so callers that don't measure it can leave it
        /// out.
        /// </summary>
        Task<Metric> AddWeighIn(int participantId, decimal weight, bool weighOut, string challengeOption, decimal bodyfatPercentage = 0);
        /// <summary>
        /// Returns an error object rather than a bool, so callers can inspect what failed.
        /// </summary>
        Task<ChallengerRegistrationErrors> RegisterUser(ChallengerRegistration challengerRegistration);
        Task<IEnumerable<string>> GetYoutubeVideoIds(int challengeId);
        Task<bool> Login(LoginCredentials user);
        /// <summary>
        /// Schedules are filtered by location and anchored on a base date as well as paged.
        /// </summary>
        Task<IEnumerable<Schedule>> GetSchedulesAsync(PageOptions pageOptions, int locationId, DateTime baseDate, bool forceRefresh = false);
        Task<IEnumerable<Location>> GetLocationsAsync();
        Task<Director> GetDirector(string userId);
        Task<bool> UpdateUser(EditUser user);
        Task<IEnumerable<DropDown>> GetChallengeTypes();
        Task<IEnumerable<DropDown>> GetChallengeOptions();
        Task<IEnumerable<DropDown>> GetChallengesByLocation(int locationId);
        Task<bool> ChangePasswordAsync(ChangePasswordModel changePassword);
        Task<Participant> RolloverParticipant(int participantId, int challengeId);
        Task<bool> DropParticpant(int participantId, string comment);
        Task<bool> DeleteParticpant(int participantId);
    }

    public interface IFileStorage
    {
        Task SaveImageFromUrl(string url, string filename);
        byte[] GetImage(string filename);
        bool FileExists(string filename);

        string GetFilePath(string filename);

        string GetLocalFilePath(string filename);
    }
}
