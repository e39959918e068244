/*
 * Console entry point that prints a greeting, then requests reviews and issues from the shared Api
 * instance.
 */
using System;

using static LearnAzure204.APIClient.Api;

namespace LearnAzure204
{
    class Program
    {
        static void Main(string[] args)
        {
            System.Console.WriteLine("Hello World!");
            Instance.GetReviews(DummyUIBridge.Instance);
            Instance.GetIssues(DummyUIBridge.Instance);

        }
    }
}
