/*
 * Bindable fields for an item's id, subtitle, image, publication date, favourite mark and text and
 * audio download state. Every setter goes through SetProperty, so bindings are notified only when
 * a value really changes. DeleteFromDownloads clears one download flag, and derived types may
 * override it to do more.
 */
using System;
using LearnAzure204.ViewModels;

namespace LearnAzure204.Models
{
    /// <summary>
    /// Common part of the library's issues and reviews.
    /// </summary>
    public class LibraryItem : ViewModelBase
    {
        private int _id;
        private string _subTitle;
        private string _imageUrl;
        private DateTime? _publishedDate;
        private bool _isFavorite;
        private bool _isTextDownloaded;
        private bool _isAudioDownloaded;

        public int Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string SubTitle
        {
            get => _subTitle;
            set => SetProperty(ref _subTitle, value);
        }

        public string ImageUrl
        {
            get => _imageUrl;
            set => SetProperty(ref _imageUrl, value);
        }

        /// <summary>
        /// Nullable, so an item can have no publication date.
        /// </summary>
        public DateTime? PublishedDate
        {
            get => _publishedDate;
            set => SetProperty(ref _publishedDate, value);
        }

        public bool IsFavorite
        {
            get => _isFavorite;
            set => SetProperty(ref _isFavorite, value);
        }

        public bool IsTextDownloaded
        {
            get => _isTextDownloaded;
            set => SetProperty(ref _isTextDownloaded, value);
        }

        public bool IsAudioDownloaded
        {
            get => _isAudioDownloaded;
            set => SetProperty(ref _isAudioDownloaded, value);
        }

        /// <summary>
        /// True clears only the text flag and false clears only the audio flag. The other flag
        /// keeps its value, and each cleared flag raises its own notification.
        /// </summary>
        public virtual void DeleteFromDownloads(bool isText)
        {
            if (isText)
                IsTextDownloaded = false;
            else
                IsAudioDownloaded = false;
        }
    }
}
