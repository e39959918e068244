/*
 * A category of articles that belongs to a section, with its cover image and whether its test has
 * been passed. Total and TotalString follow the article count, so 12 articles give "12 questions".
 */
using System.Collections.Generic;

namespace LearnAzure204.Models
{
    public class Category : ContentBase
    {
        public int Id { get; set; }

        public string CoverImage { get; set; }

        public List<Article> Articles { get; set; } = new List<Article>();

        /// <summary>
        /// A test asks one question per article.
        /// </summary>
        public int Total => Articles.Count;

        public string TotalString => Total + " questions";

        /// <summary>
        /// A plain auto-property that raises no notification on its own.
        /// </summary>
        public bool IsTestPassed { get; set; }

        /// <summary>
        /// Sends the change notice for IsTestPassed, so call this after setting the flag if bound
        /// views must update.
        /// </summary>
        public void RaiseTestPassed()
        {
            OnPropertyChanged(nameof(IsTestPassed));
        }

        public Section GetSection()
        {
            return LearnStorage.GetSection(this);
        }
    }
}
