/*
 * A section of content that groups its categories.
 */
using System.Collections.Generic;

namespace LearnAzure204.Models
{
    public class Section : ContentBase
    {
        public List<Category> Categories { get; set; } = new List<Category>();
    }
}
