/*
 * Builds the answer payload for a finished quiz, one entry per question, with the one-based user
 * answer turned into a letter (1 becomes "a", 2 becomes "b") and a flag for whether it matches the
 * correct answer.
 */
using LearnAzure204.APIClient;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace LearnAzure204.Models {
  public static class StorageQuizzes
  {
    public static List<TestModel> Quizzes { get; set; } = new List<TestModel> { };

    private static UserQuizAnswersBody CreateQuizResultPayload(TestModel quiz)
    {
      var answers = new UserQuizAnswersBody();
      foreach (TestQuestion question in quiz.Questions)
      {
        var answer = new UserQuizAnswersBody.UserAnswer
        {
          question_id = question.Id,
          answer_id = ((char)((int?)question.UserAnswer - 1 + 97)).ToString(),
          answer_status = (question.CorrectAnswer == question.UserAnswer)
        };
        answers.user_answers.Add(answer);
      }
      return answers;
    }
  }
}
