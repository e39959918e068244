/*
 * ReviewModel is one library item, a review whose markdown text and audio are reached by URL and
 * kept in a local cache. Every setter compares the new value with the stored one and raises change
 * notification only when it differs. The download methods pull text, audio and images into the
 * cache. DeleteReviewText and DeleteReviewAudio remove them again, and DeleteFromDownloads also
 * clears the matching flag and reports the new state to the API. The comma-separated Tags and
 * Categories strings are parsed on demand into lowercase lists, which are then cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using FFImageLoading;
using LearnAzure204.APIClient;
using LearnAzure204.Services;
using Newtonsoft.Json;

namespace LearnAzure204.Models
{
    public class ReviewModel : LibraryItem
    {
        private string _studyTitle = "";

        /// <summary>
        /// Author has no field of its own: it reads and writes the inherited SubTitle, and
        /// JsonIgnore keeps it out of JSON under the Author name.
        /// </summary>
        [JsonIgnore]
        public string Author
        {
            get => SubTitle;
            set
            {
                // The comparison is ordinal, so assigning the identical string returns without
                // notifying and bound views are not refreshed for nothing.
                if (string.Equals(Author, value, StringComparison.Ordinal))
                    return;

                SubTitle = value;
                OnPropertyChanged();
            }
        }


        public string StudyTitle
        {
            get => _studyTitle;
            set
            {
                if (string.Equals(_studyTitle, value, StringComparison.Ordinal))
                    return;

                _studyTitle = value;
                OnPropertyChanged();
            }
        }

        private int _issueId;

        public int IssueId
        {
            get => _issueId;
            set
            {
                if (_issueId == value)
                    return;

                _issueId = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// IssueNumber is recomputed on every read by looking the issue up through StorageLibrary.
        /// When the lookup yields null it is empty, so IssueTitle becomes "Issue " with nothing
        /// after the space.
        /// </summary>
        [JsonIgnore]
        public string IssueNumber => StorageLibrary.GetIssue(this)?.IssueNumber.ToString() ?? "";

        [JsonIgnore]
        public string IssueTitle => "Issue " + IssueNumber;

        private string _tags;

        /// <summary>
        /// With JsonRequired, Newtonsoft deserialization throws if the JSON object has no Tags
        /// property at all.
        /// </summary>
        [JsonRequired]
        public string Tags
        {
            get => _tags;
            set
            {
                if (string.Equals(_tags, value, StringComparison.Ordinal))
                    return;

                _tags = value;
                OnPropertyChanged();
            }
        }

        private string _coverAudioImageUrl;

        public string CoverAudioImageUrl
        {
            get => _coverAudioImageUrl;
            set
            {
                if (string.Equals(_coverAudioImageUrl, value, StringComparison.Ordinal))
                    return;

                _coverAudioImageUrl = value;
                OnPropertyChanged();
            }
        }

        private string _coverReadImageUrl;

        public string CoverReadImageUrl
        {
            get => _coverReadImageUrl;
            set
            {
                if (string.Equals(_coverReadImageUrl, value, StringComparison.Ordinal))
                    return;

                _coverReadImageUrl = value;
                OnPropertyChanged();
            }
        }

        private double _audioLength = 0.1;

        public double AudioLength
        {
            get => _audioLength;
            set
            {
                // This is exact double equality, so any differing value notifies, however small
                // the difference.
                if (_audioLength == value)
                    return;

                _audioLength = value;
                OnPropertyChanged();
            }
        }

        private bool _isLockedContent;

        public bool IsLockedContent
        {
            get => _isLockedContent;
            set
            {
                if (_isLockedContent == value)
                    return;

                _isLockedContent = value;
                OnPropertyChanged();
            }
        }

        private string _textUrl;

        public string TextUrl
        {
            get => _textUrl;
            set
            {
                if (string.Equals(_textUrl, value, StringComparison.Ordinal))
                    return;

                _textUrl = value;
                OnPropertyChanged();
            }
        }

        private string _audioUrl;

        public string AudioUrl
        {
            get => _audioUrl;
            set
            {
                if (string.Equals(_audioUrl, value, StringComparison.Ordinal))
                    return;

                _audioUrl = value;
                OnPropertyChanged();
            }
        }

        private int _number;

        public int Number
        {
            get => _number;
            set
            {
                if (_number == value)
                    return;

                _number = value;
                OnPropertyChanged();
            }
        }

        private ReviewModel _nextForYouReview;

        [JsonIgnore]
        public ReviewModel NextForYouReview
        {
            get => _nextForYouReview;
            set
            {
                // The static object.Equals treats two nulls as equal and null against non-null as
                // different, so clearing or setting the link from null works without a null check.
                if (Equals(_nextForYouReview, value))
                    return;
                _nextForYouReview = value;
                OnPropertyChanged();
            }
        }

        private ReviewModel _prevForYouReview;

        [JsonIgnore]
        public ReviewModel PrevForYouReview
        {
            get => _prevForYouReview;
            set
            {
                if (Equals(_prevForYouReview, value))
                    return;
                _prevForYouReview = value;
                OnPropertyChanged();
            }
        }

        public ReviewModel()
        {
        }

        /// <summary>
        /// Passing false gives the same empty state as the parameterless constructor. Passing true
        /// fills both visible strings with placeholder text.
        /// </summary>
        public ReviewModel(bool noData)
        {
            if (noData)
            {
                Author = "<No data>";
                StudyTitle = "<No data>";
            }
        }

        /// <summary>
        /// IssueId and IsLockedContent are assigned after Map, so whatever Map set for them is
        /// replaced by the arguments. A null issueId becomes 0.
        /// </summary>
        public ReviewModel(ReviewModel copy, int? issueId = null, bool isLockedContent = false)
        {
            this.Map(copy);
            IssueId = issueId ?? 0;
            IsLockedContent = isLockedContent;
        }

        /// <summary>
        /// There are three outcomes: null while the item is busy, an empty string when there is no
        /// TextUrl, and otherwise the markdown the cache engine returns. Callers can therefore tell
        /// "busy" apart from "no text".
        /// </summary>
        public string GetReviewText()
        {
            if (IsBusy)
                return null;

            if (TextUrl == null)
                return "";

            var mdText = CacheEngine.Instance.GetMdText(TextUrl);
            return mdText;
        }

        /// <summary>
        /// The current IsAudioDownloaded flag is passed through to the cache engine with the URL.
        /// </summary>
        public string GetAudioFile()
        {
            if (AudioUrl == null)
                return "";

            return CacheEngine.Instance.GetAudio(AudioUrl, IsAudioDownloaded);
        }


        /// <summary>
        /// The markdown is fetched first so its image links can be scanned after the text is marked
        /// as user-downloaded. localFile?.id passes null when no local file entry comes back.
        /// </summary>
        public void DownloadReviewText()
        {
            if (TextUrl != null)
            {
                var mdContent = CacheEngine.Instance.GetMdText(TextUrl);
                var localFile = CacheEngine.Instance.MarkAsDownloadedByUser(TextUrl, forceDownload: true);
                DownloadImagesFromText(mdContent, localFile?.id);
            }
        }

        /// <summary>
        /// The cover image is only pulled into the FFImageLoading cache, not displayed. The audio
        /// is then fetched with true and marked as downloaded by the user.
        /// </summary>
        [HandleExceptions]
        public void DownloadReviewAudio()
        {
            if (CoverAudioImageUrl != null)
            {
                ImageService.Instance.LoadUrl(CoverAudioImageUrl).DownloadOnly();
            }

            if (AudioUrl != null)
            {
                CacheEngine.Instance.GetAudio(AudioUrl, true);
                CacheEngine.Instance.MarkAsDownloadedByUser(AudioUrl, forceDownload: true);
            }
        }

        /// <summary>
        /// The local flag is cleared before the cache is touched and before the server call. The
        /// server receives false for the deleted kind and the current flag for the other kind. Any
        /// exception is logged by message only, and the flag stays false even if the API call
        /// fails.
        /// </summary>
        public override async void DeleteFromDownloads(bool isText)
        {
            try
            {
                if (isText)
                {
                    IsTextDownloaded = false;
                    DeleteReviewText();
                    await Api.Instance.UpdateReviewState(Id, IsFavorite, false, IsAudioDownloaded);
                }
                else
                {
                    IsAudioDownloaded = false;

                    DeleteReviewAudio();
                    await Api.Instance.UpdateReviewState(Id, IsFavorite, IsTextDownloaded, false);
                }
            }
            catch (Exception e)
            {
                Logger.Log(e.Message);
            }
        }

        [HandleExceptions]
        private void DownloadImagesFromText(string mdContent, int? relatedId)
        {
            var matches = Regex.Matches(mdContent,
                @"(http|ftp|https):\/\/([\w\-_]+(?:(?:\.[\w\-_]+)+))([\w\-\.,@?^=%&amp;:/~\+#]*[\w\-\@?^=%&amp;/~\+#])?");

            foreach (Match match in matches)
            {
                if (match.Value.EndsWith(".png"))
                {
                    ImageService.Instance.LoadUrl(match.Value).DownloadOnly();
                }
            }
        }

        /// <summary>
        /// Removing the text also removes the read cover, the item's base ImageUrl and the content
        /// the cache engine links to TextUrl.
        /// </summary>
        public void DeleteReviewText()
        {
            CacheEngine.Instance.DeletedByUser(CoverReadImageUrl);
            CacheEngine.Instance.DeletedByUser(ImageUrl);
            CacheEngine.Instance.DeletedByUser(TextUrl);
            CacheEngine.Instance.DeleteRelatedContent(TextUrl);
        }

        /// <summary>
        /// Only the audio cover and the audio file are removed. The base ImageUrl is left in place.
        /// </summary>
        public void DeleteReviewAudio()
        {
            CacheEngine.Instance.DeletedByUser(CoverAudioImageUrl);
            CacheEngine.Instance.DeletedByUser(AudioUrl);
        }
        
        private string _categoriesText;
        public string Categories
        {
            get => _categoriesText;
            set
            {
                if (string.Equals(_categoriesText, value, StringComparison.Ordinal))
                    return;

                _categoriesText = value;
                OnPropertyChanged();
            }
        }
        
        private List<string> _categories;
        
        /// <summary>
        /// With checkCache true, a list built earlier is returned unchanged. With false, Categories
        /// is parsed again. When Categories is empty, an existing cached list is returned rather
        /// than a fresh empty one. For example, "Web,,API" gives ["web", "api"], because empty
        /// entries are dropped.
        /// </summary>
        [Obsolete]
        public List<string> GetCategories(bool checkCache = true)
        {
            if (checkCache && _categories != null)
                return _categories;

            if (string.IsNullOrEmpty(Categories))
            {
                return _categories ?? (_categories = new List<string>());
            }
            _categories = Categories.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries)?.Select(c=>c.ToLower()).ToList();
            return _categories;
        }
        
        private List<string> _tagsList;
        /// <summary>
        /// Once built, the list is always returned from the cache, so later changes to Tags are not
        /// reflected. Unlike categories, entries are also trimmed: " Azure, Functions " gives
        /// ["azure", "functions"].
        /// </summary>
        public List<string> GetTagsList()
        {
            if (_tagsList != null)
                return _tagsList;

            if (string.IsNullOrEmpty(Tags))
                return _tagsList ?? (_tagsList = new List<string>());

            _tagsList = Tags.Split(new []{','}, StringSplitOptions.RemoveEmptyEntries)?.Select(c=>c.ToLower().Trim()).ToList();
            return _tagsList;
        }
    }
}
