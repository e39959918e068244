/*
 * Builds a static sample library once: one issue whose reviews are made from
 * AppInitialData.Reviews, numbered in their order. It also hands out new lists of reviews built
 * from those stored ones.
 */
using System.Collections.Generic;
using System.Linq;
using LearnAzure204.DAL;

namespace LearnAzure204.Models
{
    /// <summary>
    /// The sample library: issue 27 with the sample reviews of AppInitialData.
    /// </summary>
    public static class DummyStorageLibrary
    {
        /// <summary>
        /// Filled by CreateIssues the first time the class is used, then reused for every read.
        /// </summary>
        public static List<IssueModel> Issues { get; } = CreateIssues();

        private static List<IssueModel> CreateIssues()
        {
            var issue = new IssueModel { Id = 27, IssueNumber = 27, Title = "Issue 27" };
            // The initializer runs Id = ++number before Number = number, so the first review gets
            // Id 1 and Number 1, the second 2 and 2, and so on. AddRange enumerates the Select
            // once, so each review is numbered only once.
            var number = 0;
            issue.Reviews.AddRange(AppInitialData.Reviews.Select(r => new ReviewModel
            {
                Id = ++number,
                Number = number,
                Title = r.Title,
                StudyTitle = r.StudyTitle,
                Author = r.Author,
                ImageUrl = r.ImagePath,
                Categories = r.Category,
                Tags = r.Category,
                IssueId = r.IssueId
            }));
            return new List<IssueModel> { issue };
        }

        public static List<ReviewModel> GetDummyReviewsCopy()
        {
            // Builds a new ReviewModel from each stored review, passing its IssueId, and returns a
            // new list on every call.
            return Issues.SelectMany(i => i.Reviews).Select(r => new ReviewModel(r, r.IssueId)).ToList();
        }
    }
}
