/*
 * An article within a category, with its documentation title, link and the questions about it.
 */
using System.Collections.Generic;

namespace LearnAzure204.Models
{
    public class Article : ContentBase
    {
        public string DocumentationTitle { get; set; }

        public string URL { get; set; }

        public List<Question> Questions { get; set; } = new List<Question>();
    }
}
