using LearnAzure204.ViewModels;

namespace LearnAzure204.Models
{
    /// <summary>
    /// Common part of the learning content read from data/AZ-204.json. FullNumber ("1", "1.2",
    /// "1.2.3") is unique over sections, categories and articles, and favourites are stored by it.
    /// </summary>
    public class ContentBase : ViewModelBase
    {
        public string FullNumber { get; set; }

        public string TitleAndNumber => FullNumber + " " + Title;

        public bool IsFavorite { get; set; }

        /// <summary>
        /// Not in the JSON: set on first LearnStorage.GetSection lookup.
        /// </summary>
        public ContentBase Parent { get; set; }
    }
}
