/*
 * Shared UI helpers for review content: a download menu that offers only the formats not yet
 * stored, and a download routine that fetches text and audio in the background, reports the new
 * state to the API, refreshes the caller's view and saves the local library. Favorite and
 * clipboard helpers are also here. Internet checks gate the menu, the favorite callback and the
 * server sync, and errors in the API call, favorite callback and clipboard are logged rather than
 * thrown.
 */
using FFImageLoading.Forms;
using LearnAzure204.APIClient;
using LearnAzure204.Models;
using LearnAzure204.Services;
using LearnAzure204.Views;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace LearnAzure204
{
    public static class SharedRoutines
    {
        /// <summary>
        /// Returns (null, null) when offline or when the user cancels; otherwise the chosen flags
        /// are true and the other stays null, e.g. picking "Audio only" gives (null, true).
        /// </summary>
        public static async Task<(bool? Text, bool? Audio)> ShowDownloadMenu(LibraryItem libraryItem)
        {
            bool? isWrittenOnly = null;
            bool? isAudioOnly = null;

            if (OfflinePopup.CheckInternet())
            {
                var buttons = new List<string>();

                if(!libraryItem.IsTextDownloaded) buttons.Add("Written only");
                if(!libraryItem.IsAudioDownloaded) buttons.Add("Audio only");
                // "Both" is offered only when neither format is stored; with text already
                // downloaded, only "Audio only" appears.
                if(!libraryItem.IsAudioDownloaded && !libraryItem.IsTextDownloaded) buttons.Add("Both");

                var selected = await Application.Current.MainPage.DisplayActionSheet("Download", "Cancel", null, buttons.ToArray());

                if (selected == "Written only")
                    isWrittenOnly = true;
                else if (selected == "Audio only")
                    isAudioOnly = true;
                else if (selected == "Both")
                    (isWrittenOnly, isAudioOnly) = (true, true);
            }

            return (isWrittenOnly, isAudioOnly);
        }

        private static async void InThread(Action Do)
        {
            await Task.Run(() => { Do(); });
        }

        public static async Task DownloadReview(ReviewModel reviewModel, Action<ReviewModel> UpdateUI, bool showMenu, bool isText = false, bool isAudio = false)
        {
            if (showMenu)
            {
                var fileformat = await ShowDownloadMenu(reviewModel);

                // Both null means the menu was cancelled or there was no connection, so nothing is
                // started and no alert is shown.
                if (fileformat.Text != null || fileformat.Audio != null)
                {
                    isText = fileformat.Text == true;
                    isAudio = fileformat.Audio == true;
                }
                else
                    return;
            }

            App.AlertAsync("Download started. You can read or listen to reviews while you wait.", "Information", "OK");

            if(isText)
            {
                await Task.Run(() =>
                {
                    reviewModel.DownloadReviewText();
                    // The flag is set only after the download call returns, so an exception leaves
                    // it false.
                    reviewModel.IsTextDownloaded = true;
                });
            }

            if(isAudio)
            {
                await Task.Run(() =>
                {
                    reviewModel.DownloadReviewAudio();
                    reviewModel.IsAudioDownloaded = true;
                });
            }

            // The server is updated after both downloads so it receives the final flags; the UI
            // refresh and local save follow.
            await UpdateDownloadReviewState(reviewModel);

            UpdateUI(reviewModel);

            StorageLibrary.UpdateJsonLibraryInDB();
        }

        public static async Task MarkFavorite(ContentBase favoriteItem, Action<ContentBase> UpdateUI)
        {
            try
            {
                // The callback runs only when online, and the loading popup is hidden in every
                // case.
                if (OfflinePopup.CheckInternet())
                    UpdateUI(favoriteItem);
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
            finally
            {
                LoadingContentPopup.Hide();
            }
        }

        public static async Task UpdateDownloadReviewState(ReviewModel reviewModel)
        {
            if(OfflinePopup.CheckInternet())
            {
                try
                {
                    Api api = Api.Instance;

                    await api.UpdateReviewState(reviewModel.Id, reviewModel.IsFavorite, reviewModel.IsTextDownloaded, reviewModel.IsAudioDownloaded);
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }
        }

        public static async Task CopyToClipboard(string text)
        {
            try
            {
                await Clipboard.SetTextAsync(text);

                // Reads the clipboard back so the alert shows what was actually stored.
                var finalText = await Clipboard.GetTextAsync();

                App.Alert(finalText, "Copied to clipboard", "OK");
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
