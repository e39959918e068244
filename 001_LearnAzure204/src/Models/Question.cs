namespace LearnAzure204.Models
{
    public class Question
    {
        public string QuestionText { get; set; }
        public string Answer1 { get; set; }
        public string Answer2 { get; set; }
        public string Answer3 { get; set; }
        public string Answer4 { get; set; }

        /// <summary>
        /// The number (1 to 4) of the correct answer, as text.
        /// </summary>
        public string CorrectAnswer { get; set; }
    }
}
