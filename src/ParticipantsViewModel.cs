/*
 * Keeps the trainer's participant list and loads it from the data store one page at a time, using
 * a PageOptions object shared with the navigation menu. ExecuteLoadItemsCommand appends the next
 * page and advances PageOptions.PageNumber; the refresh command and the PageOptions command clear
 * the list first. SubscribeMessages turns messages from Participant commands and popups into
 * popups, replacements and removals on the list. UnsubscribeMessages must balance it, and
 * TrainerParticipants calls the two on appearing and disappearing. Load errors are reported as a
 * "message" MessagingCenter alert rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Dropbox.Api;
using DLToolkit.Forms.Controls;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Com.OneSignal;
using Newtonsoft.Json;
using Plugin.Settings;
using Plugin.Connectivity;

namespace QuariDex
{
    public class ParticipantsViewModel : BaseViewModel
    {
        DropboxClient dbx = new DropboxClient(App.DropboxToken);
        Command _loadCommand;
        FlowObservableCollection<Participant> _flowList;
        bool _isLoading;
        PageOptions _pageOptions;

        /// <summary>
        /// Loads append to this list with AddRange and never clear it themselves.
        /// </summary>
        public FlowObservableCollection<Participant> Participants
        {
            get { return _flowList; }
            set { SetProperty(ref _flowList, value); }
        }

        public Command LoadItemsCommand
        {
            get { return _loadCommand; }
            set { SetProperty(ref _loadCommand, value); }
        }

        public Command RefreshItemsCommand { get; set; }

        public IDataStore DataStore => DependencyService.Get<IDataStore>();

        public PageOptions PageOptions
        {
            get { return _pageOptions; }
            set { SetProperty(ref _pageOptions, value); }
        }

        /// <summary>
        /// True only while a page other than page 0 is loading, so the first load can be told apart
        /// from later ones; IsBusy covers both.
        /// </summary>
        public bool IsLoadingInfinite
        {
            get { return _isLoading; }
            set { SetProperty(ref _isLoading, value); }
        }

        public ParticipantsViewModel(PageOptions pageOptions)
        {
            PageOptions = pageOptions;

            // The title is the challenge label when a challenge is picked, and otherwise "All",
            // "Weigh In" or empty. ExecuteLoadItemsCommand repeats this after each load so the
            // title follows changed options.
            if (PageOptions.SelectedChallenge == null)
            {
                Title = PageOptions.All ? "All" : PageOptions.ForWeighInOnly ? "Weigh In" : "";
            }
            else
            {
                Title = PageOptions.SelectedChallenge.Label;
            }

            Participants = new FlowObservableCollection<Participant>();
            LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
            // Full reload from the first page: clears the list and resets PageNumber to 0 before
            // loading. A pull while a page is still loading is dropped, as the load would be.
            RefreshItemsCommand = new Command(async () =>
            {
                if (IsBusy)
                    return;
                Participants.Clear();
                PageOptions.PageNumber = 0;
                await ExecuteLoadItemsCommand();
            });

            // Clears the list but leaves PageNumber alone. The TrainerNavigation menu handlers
            // replace this command with LoadItemsCommand, which does not clear.
            PageOptions.LoadItemsCommand = new Command(async () =>
            {
                Participants.Clear();
                await ExecuteLoadItemsCommand();
            });
        }

        /// <summary>
        /// Each subscription here has an unsubscribe in UnsubscribeMessages. MessagingCenter keeps
        /// one handler per Subscribe call, so subscribing again without unsubscribing would run the
        /// handlers twice.
        /// </summary>
        public void SubscribeMessages()
        {
            MessagingCenter.Subscribe<Participant>(this, "DropParticipant", async (sender) =>
            {
                await PopupNavigation.PushAsync(new DropParticipant(sender));
            });

            MessagingCenter.Subscribe<Participant>(this, "RolloverParticipant", async (sender) =>
            {
                await PopupNavigation.PushAsync(new DropDownPopup(sender));
            });
            // Sent by DropDownPopup with the chosen challenge; the returned participant takes the
            // old one's place in the list.
            MessagingCenter.Subscribe<DropDownPopup, DropdownViewModel>(this, "RolloverParticipant", async (sender, dropdown) =>
            {
                var loadingPage = new LoadingPopupPage();
                try
                {
                    await PopupNavigation.PushAsync(loadingPage);
                    // A null result leaves the list and the rollover popup as they are; only the
                    // loading popup is removed.
                    var participant = await DataStore.RolloverParticipant(dropdown.Participant.ParticipantsId, dropdown.SelectedItem.Value);
                    if (participant != null)
                    {
                        // If the old participant is no longer in the list, IndexOf gives -1, the
                        // indexer throws, and the catch shows the error alert.
                        Participants[Participants.IndexOf(dropdown.Participant)] = participant;
                        await PopupNavigation.PopAllAsync();
                    }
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
                    // After a success PopAllAsync has closed it already.
                    await loadingPage.RemoveIfOpenAsync();
                }
            });

            MessagingCenter.Subscribe<Participant>(this, "DeleteParticipant", async (sender) =>
            {
                await PopupNavigation.PushAsync(new DeleteParticipant(sender));
                if (sender.IsDeleted == true)
                {
                    Participants.Remove(sender);
                }
            });
            // Sent by the DeleteParticipant popup after a successful delete.
            MessagingCenter.Subscribe<Participant>(this, "RemoveParticipant", async (sender) =>
            {
                Participants.Remove(sender);
            });
        }

        public void UnsubscribeMessages()
        {
            MessagingCenter.Unsubscribe<DropDownPopup, DropdownViewModel>(this, "RolloverParticipant");
            MessagingCenter.Unsubscribe<Participant>(this, "RolloverParticipant");
            MessagingCenter.Unsubscribe<Participant>(this, "DropParticipant");
            MessagingCenter.Unsubscribe<Participant>(this, "DeleteParticipant");
            MessagingCenter.Unsubscribe<Participant>(this, "RemoveParticipant");
        }

        async Task ExecuteLoadItemsCommand()
        {
            // A second call made while a load runs is ignored rather than queued, so the same page
            // is never fetched twice at once.
            if (IsBusy)
                return;

            IsBusy = true;

            if (PageOptions.PageNumber != 0)
            {
                IsLoadingInfinite = true;
            }
            try
            {
                // PageOptions supplies the page number and filters for this request.
                var list = await DataStore.GetParticipantsAsync(PageOptions, true);
                Participants.AddRange(list);

                if (PageOptions.SelectedChallenge == null)
                {
                    Title = PageOptions.All ? "All" : PageOptions.ForWeighInOnly ? "Weigh In" : "";
                }
                else
                {
                    Title = PageOptions.SelectedChallenge.Label;
                }

                // Advanced only after a successful load, so a failed page is requested again with
                // the same number: after page 0 loads, PageNumber becomes 1, and a failure on that
                // page keeps it at 1.
                PageOptions.PageNumber++;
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
                // Reset in finally, so a failed load does not leave IsBusy set and every later
                // load ignored.
                IsBusy = false;
                IsLoadingInfinite = false;
            }
        }
    }
}
