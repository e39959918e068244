/*
 * Loads a study catalogue of sections, categories, articles and questions from a JSON resource
 * embedded in the assembly into static lists, and keeps per-user state (passed tests and
 * favourites) in a local database through MainRepository. Load must run before the other lookups,
 * since they search the flattened Categories and Articles lists, and it also flags categories
 * whose tests were already passed. Favourites are matched to content by FullNumber. CreateTest
 * builds a quiz with one randomly picked question per article of a category.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using LearnAzure204.DAL;
using Newtonsoft.Json;

namespace LearnAzure204.Models
{
    public class LearnStorage
    {
        public LearnStorage()
        {
        }
        /// <summary>
        /// These static lists are shared by the whole process, and Load replaces each of them
        /// outright.
        /// </summary>
        public static List<Section> Sections { get; private set; } = new List<Section>();
        public static List<Category> Categories { get; private set; } = new List<Category>();
        public static List<Article> Articles { get; private set; } = new List<Article>();
        public static List<Question> Questions { get; private set; } = new List<Question>();
        public static bool IsLoaded { get; set; }

        public static void Load()
        {
            var resourceName = "LearnAzure204.data.AZ-204.json";

            // Returns null when no resource with exactly this name is embedded, which the check
            // below turns into an exception.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
            if (stream == null)
            {
                throw new FileNotFoundException("Cannot find mappings file.", resourceName);
            }

            using (StreamReader sr = new StreamReader(stream))
            {
                Sections = JsonConvert.DeserializeObject<List<Section>>(sr.ReadToEnd());
                // Flattens level by level, so two sections with three categories each give six
                // categories in JSON order; Articles and Questions are built the same way from the
                // level above.
                Categories = Sections.SelectMany(s => s.Categories).ToList();
                Articles = Categories.SelectMany(s => s.Articles).ToList();
                Questions = Articles.SelectMany(s => s.Questions).ToList();
            }

            // Must follow the flattening, because saved ids are matched against Categories.
            LoadTestsPassed();

            IsLoaded = true;
        }

        private static void LoadTestsPassed()
        {
            foreach (var tp in MainRepository.LocalTestsPassed.ToList())
            {
                // Saved ids with no matching category are skipped.
                var category = Categories.FirstOrDefault(c => c.Id == tp.category_id);
                if (category != null)
                    category.IsTestPassed = true;
            }
        }

        [HandleExceptionsAlert]
        internal static void SaveTestPassed(Category category)
        {
            // The date is stored as text in local time using the yyyyMMdd HHmmss pattern.
            MainRepository.LocalTestPassed localTestPassed = new MainRepository.LocalTestPassed()
            {
                category_id = category.Id,
                category_full_number = category.FullNumber,
                passed_date = DateTime.Now.ToString("yyyyMMdd HHmmss")
            };

            // Each pass inserts a new row, so a category can have several rows; LoadTestsPassed
            // only sets a flag, so duplicates do no harm.
            MainRepository._DB.Insert(localTestPassed);
        }

        public static Section GetSection(Category category)
        {
            // A cached parent is cast straight to Section.
            if (category.Parent != null)
                return (Section)category.Parent;

            foreach (var section in Sections)
            {
                var categoryFound = section.Categories.FirstOrDefault(c => c == category);
                if (categoryFound != null)
                {
                    // Caches the match so later calls return through Parent without scanning.
                    categoryFound.Parent = section;

                    return section;
                }
            }

            // Null when no section holds this category instance; the comparison is by reference.
            return null;
        }

        internal static (List<Category> categories, List<Article> articles) GetFavoriteCategories()
        {
            var favoriteNumbers = MainRepository.LocalFavorites.ToList().Select(f => f.content_full_number);
            // One list of numbers serves both categories and articles, matched by FullNumber.
            var categoryItems = Categories.Where(c => favoriteNumbers.Contains(c.FullNumber)).ToList();
            var articleItems = LearnStorage.Articles.Where(a => favoriteNumbers.Contains(a.FullNumber)).ToList();

            return (categories: categoryItems, articles: articleItems);
        }

        [HandleExceptionsAlert]
        public static void AddFavoriteItem(ContentBase favoriteItem)
        {
            // Skips the insert when the item is already a favourite.
            if (MainRepository.LocalFavorites.Any(c => c.content_full_number == favoriteItem.FullNumber))
                return;

            MainRepository._DB.Insert(new MainRepository.LocalFavoriteItem()
            {
                content_full_number = favoriteItem.FullNumber
            });
        }

        [HandleExceptionsAlert]
        public static void RemoveFromFavorites(ContentBase favoriteItem)
        {
            var existing = MainRepository.LocalFavorites.FirstOrDefault(c => c.content_full_number == favoriteItem.FullNumber);
            // Only the first matching row is deleted.
            if (existing != null)
                MainRepository._DB.Delete(existing);
        }

        internal static TestModel CreateTest(Category cateogry)
        {
            var testQuestions = new List<TestQuestion>();
            var test = new TestModel()
            {
                Cateogry = cateogry,
                Questions = testQuestions,
                LastPassDate = DateTime.Now
            };

            var questionCounter = 0;
            Random r = new Random((int)DateTime.Now.Ticks);
            foreach (var article in cateogry.Articles)
            {
                var testQuestion = new TestQuestion()
                {
                    Number = ++questionCounter,
                    DocumentationTitle = article.DocumentationTitle,
                    ArticleUrl = article.URL
                };

                // The upper bound is exclusive, so the index stays in range; an article with no
                // questions makes Next return 0 and the indexing throws.
                var question = article.Questions[r.Next(0, article.Questions.Count)];
                testQuestion.Question = question.QuestionText;
                testQuestion.Answers.Add(question.Answer1);
                testQuestion.Answers.Add(question.Answer2);

                // The third and fourth answers are optional, so a question has two to four
                // answers.
                if (!string.IsNullOrEmpty(question.Answer3))
                    testQuestion.Answers.Add(question.Answer3);

                if (!string.IsNullOrEmpty(question.Answer4))
                    testQuestion.Answers.Add(question.Answer4);

                // CorrectAnswer is stored as text; when it does not parse, the property keeps its
                // default value.
                if (int.TryParse(question.CorrectAnswer, out int correctAnswer))
                    testQuestion.CorrectAnswer = correctAnswer;

                testQuestions.Add(testQuestion);
            }

            return test;
        }
    }
}
