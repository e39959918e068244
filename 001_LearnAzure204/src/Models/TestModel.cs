/*
 * Bindable quiz model whose setters raise change notifications only when the new value differs,
 * plus plain result and question records.
 */
using LearnAzure204.DAL;
using Xamarin.Forms;

using System;
using System.Collections.Generic;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using LearnAzure204.Views;
using Xamarin.Forms.Xaml;
using LearnAzure204.ViewModels;
using LearnAzure204.APIClient;

namespace LearnAzure204.Models
{
  public class TestModel : ViewModelBase
  {
    Category _cateogry = new Category();
    List<TestQuestion> _questions = new List<TestQuestion>();
    List<TestResult> _result = new List<TestResult>();
    DateTime? _lastPassDate = null;
    public Category Cateogry {
      get { return _cateogry; }
      set {
        // Equals on a Category or a List compares references here, so changing a list's contents
        // in place raises no notification.
        if (Equals(_cateogry, value))
        {
          return;
        }

        _cateogry = value;
        OnPropertyChanged(nameof(Cateogry));
      }
    }
    public List<TestQuestion> Questions
    {
      get { return _questions; }
      set
      {
        if (Equals(_questions, value))
        {
          return;
        }
        _questions = value;
        // TotalQuestions and CorrectAnswers are computed from Questions, so they are announced
        // whenever the list is replaced.
        OnPropertyChanged(nameof(TotalQuestions));
        OnPropertyChanged(nameof(CorrectAnswers));
        OnPropertyChanged(nameof(Questions));
      }
    }
    public int TotalQuestions {
      get => Questions.Count;
    }
    public int CorrectAnswers {
      // A question with no user answer never matches, because a null UserAnswer is never equal to
      // an int.
      get => Questions.Where(q => q.UserAnswer == q.CorrectAnswer).Count();
    }
    public List<TestResult> Results
    {
      get
      {
        return _result;
      }
      set
      {
        if (Equals(_result, value))
        {
          return;
        }

        _result = value;
        OnPropertyChanged(nameof(Results));
      }
    }
    public DateTime? LastPassDate {
      get => _lastPassDate;
      set {
        if (Equals(_lastPassDate, value))
        {
          return;
        }

        _lastPassDate = value;
        OnPropertyChanged(nameof(LastPassDate));
      }
    }
  }
  public class TestResult {
    public int QuizzCorerctAnswers { get; set; }
    public TestModel Test { get; set; } = new TestModel();
    public bool IsQuizzPassed
    {
      // A quiz passes only when every question was answered correctly; a null Test makes the
      // comparison false.
      get => QuizzCorerctAnswers == Test?.Questions.Count;
    }
    public MainRepository.LocalUserProfile User { get; set; } = new MainRepository.LocalUserProfile();
  }
  public class TestQuestion {
    public int Id { get; set; }
    public int Number { get; set; }
    public string DocumentationTitle { get; set; }
    public string ArticleUrl { get; set; }
    public string Question { get; set; }
    public List<string> Answers { get; set; } = new List<string>();
    /// <summary>
    /// Answers are one-based; StorageQuizzes maps 1 to "a".
    /// </summary>
    public int CorrectAnswer { get; set; }
    public int? UserAnswer { get; set; }
  }
}
