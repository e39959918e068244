using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace LearnAzure204.Models
{
    public class IssueModel : LibraryItem
    {
        public string HeaderImageUrl { get; set; }
        public bool IsCommingSoon { get; set; }
        public bool IsQuizzPassed { get; set; }
        public int IssueNumber { get; set; }

        /// <summary>
        /// "MMMM yyyy", e.g. "April 2020".
        /// </summary>
        public string IssueDate { get; set; }

        public string Year => IssueDate?.Split(' ').Last();

        /// <summary>
        /// Not saved with the issue: the reviews are saved on their own and attached by IssueId.
        /// </summary>
        [JsonIgnore]
        public List<ReviewModel> Reviews { get; } = new List<ReviewModel>();
    }
}
