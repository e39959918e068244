/*
 * Supplies hard-coded sample content as two public static fields: a list of two Review records and
 * a dictionary that maps an issue label to a list of twelve quiz questions. Both fields are built
 * by the type initializer the first time the class is touched, and they stay shared for the life
 * of the process. A question points to its review by repeating the study title and author as text,
 * not by an id, so the strings on both sides must match character for character. No answer list
 * marks which entry is correct; only the order of the strings is kept.
 */
using System.Collections.Generic;

namespace LearnAzure204.DAL
{
    /// <summary>
    /// Static holder, so the data exists once per process and every caller sees the same List and
    /// Dictionary instances.
    /// </summary>
    public static class AppInitialData
    {
        /// <summary>
        /// Both entries carry Category "knee" and IssueId 27, and ImagePath is a bare file name
        /// with no directory. The field is public and not readonly, so any caller can add, remove
        /// or replace entries, and later readers see that change.
        /// </summary>
        public static List<Review> Reviews =
            new List<Review>
            {
                new Review() { Title = "Exercise for Patellofemoral Pain", StudyTitle = "Patellofemoral pain: One year results of a randomized trial comparing hip exercise, knee exercise, or free activity", ImagePath = "for_you1.png", Author = "Paul Whitford", Category = "knee", IssueId = 27},
                new Review() { Title = "Predicting Long-term Improvements in Pain + Function", StudyTitle = "Are within and/or between session improvements in pain and function prognostic of medium and long-term improvements in musculoskeletal problems? A systematic review", ImagePath = "for_you2.png", Author = "Dr Nora Ellis", Category = "knee", IssueId = 27}
            };

        /// <summary>
        /// The key is the text "Issue 27", while Review uses the integer 27 in IssueId, so a lookup
        /// from a review has to build this string form. Reading a key that is not present through
        /// the indexer throws KeyNotFoundException; TryGetValue returns false instead. Only the
        /// first two questions repeat a StudyTitle and Author that appear in Reviews; the other ten
        /// name studies that have no Review entry here.
        /// </summary>
        public static Dictionary<string, List<Quesion>> QuizQuestions =
            new Dictionary<string, List<Quesion>>
            {
                {
                    "Issue 27", new List<Quesion>
                    {
                        new Quesion() {
                             // The text must stay identical to the matching Review.StudyTitle (and
                             // ReviewAuthor to Author) for a string-equality match between the two
                             // collections to find it.
                             ReviewTitle = "Patellofemoral pain: One year results of a randomized trial comparing hip exercise, knee exercise, or free activity",
                             ReviewAuthor = "Paul Whitford",
                             Question = "According to this study, which type of exercise is best for patellofemoral pain?",
                             Answers = {"Knee exercise", "Hip exercise and knee exercise", "Hip exercise, knee exercise and free activity show no difference"}
                        },
                        new Quesion() {
                             ReviewTitle = "Are within and/or between session improvements in pain and function prognostic of medium and long-term improvements in musculoskeletal problems? A systematic review",
                             ReviewAuthor = "Dr Nora Ellis",
                             Question = "True or False: Initial changes in pain predict long-term outcome",
                             Answers = {"True", "False"}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Nonsteroidal anti-inflammatory drugs (NSAIDs) and their effect on musculoskeletal soft-tissue healing: a scoping review",
                            ReviewAuthor = "Mark Benson",
                            Question = "True or False: Non-selective NSAIDs have less side-effects than selective NSAIDs.",
                            Answers = {"True", "False"}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Arthroscopic rotator cuff repair: a systematic review of overlapping meta-analyses",
                            ReviewAuthor = "Owen Parker",
                            Question = "Which of the following statements is correct according to this paper?",
                            Answers = {
                                "Early post-operative mobilisation leads to improved functional outcomes compared to delayed post-operative mobilisation.",
                                "There is no difference in re-tear rates when PRP is added to the repair procedure.",
                                "Early post-operative mobilisation, PRP and double-row repairs do not lead to improved function outcomes compared to delayed mobilisation, no PRP and single-row repairs."}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Manual therapy and quality of life in people with headache: systematic review and meta-analysis of randomized controlled trials",
                            ReviewAuthor = "Priya Menon",
                            Question = "Which of the following is an example of a secondary headache?",
                            Answers = {
                                "Tension-type headache",
                                "Cervicogenic headache",
                                "Migraine headache",
                                "All of the above"}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Quadriceps muscle activity during commonly used strength training exercises shortly after total knee arthroplasty: implications for home-based exercise selection",
                             ReviewAuthor = "Luca Moretti",
                             Question = "True or False: Machine-based exercises appear to be superior to simpler forms of exercises using body weight and elastic bands for eliciting peak voluntary quadriceps muscle activity in the early post-operative phase following total knee arthroplasty.",
                             Answers = {"True", "False"}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "What is usual care for low back pain? A systematic review of healthcare provided to patients with low back pain in family practice and emergency departments",
                            ReviewAuthor = "Dr Sean Bradley",
                            Question = "True or False: This study demonstrates that primary care and ED physicians are effective at implementing the most up-to-date evidence-based management strategies for low back pain into usual patient care.",
                             Answers = {"True", "False"}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Adverse childhood experiences in mothers with chronic pain and intergenerational impact on children",
                            ReviewAuthor = "Kelly Frost",
                            Question = "True or False: Children aged 8-12 years old can be impacted by their mother’s depressive tendencies.",
                             Answers = {"True", "False"}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Editorial – Nocebo effects and negative suggestions in daily clinical practice - forms, impact, and approaches to avoid them",
                            ReviewAuthor = "Tom Reyes",
                            Question = "Which of the following scenarios is most likely to create a nocebo effect:",
                            Answers = {
                                "A patient reports having a bad back and the therapist responds with assurance about the patient having issues with their back in the past and that they can work to improve it with treatment.",
                                "A therapist is reviewing a patient’s recent X-ray of their lumbar spine and notifies the patient that the patient has degenerative disc disease and that it has a high frequency in their age category and is not necessarily concerning.",
                                "While a therapist assesses a patient reporting shoulder pain, the therapist states the patient has a very unstable shoulder while going through passive range of motion assessment.",
                                "During an evaluation, a patient states that they always have knee pain and the therapist asks the patient if there are ever times when their knee doesn’t hurt."}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Knee sliced open by skate blade: a complete patellar tendon rupture in an elite long track speed skater",
                            ReviewAuthor = "Dr Ryan Cole",
                            Question = "True or False: During the rehabilitation of a tendon repair, or tendinopathy, patients should be instructed to avoid exercise that causes any pain.",
                            Answers = {"True", "False"}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Diagnosis and treatment of sciatica – a clinical update",
                            ReviewAuthor = "Dr Claire Walsh",
                            Question = "True or False: Sciatica shows similar outcomes after non-pharmacological approaches (e.g. education and exercise) and surgery.",
                            Answers = {"True", "False"}
                        },
                        new Quesion()
                        {
                            ReviewTitle = "Long-term follow-up of exercise interventions aimed at preventing falls in older people living in the community: a systematic review and meta-analysis",
                            ReviewAuthor = "Elena Ruiz",
                            Question = "According to this paper, individuals that participated in an exercise intervention for longer than 12 months had ___% lower rates of falls.",
                            Answers = {"21%", "33%", "36%", "None of the above; program length did not matter."}
                        }
                    }
                }
            };

        /// <summary>
        /// Card-level record for a review: a short display Title, the full StudyTitle of the paper,
        /// and the issue and category it belongs to.
        /// </summary>
        public class Review
        {
            public string Title { get; set; }
            /// <summary>
            /// The only property with an initializer, so a new Review has "" here while Title,
            /// Author, ImagePath and Category start as null and IssueId as 0.
            /// </summary>
            public string StudyTitle { get; set; } = "";
            public string Author { get; set; }
            public int IssueId { get; set; }
            public string ImagePath { get; set; }
            public string Category { get; set; }
        }

        /// <summary>
        /// One multiple-choice or true/false item, with plain public fields rather than properties.
        /// </summary>
        public class Quesion
        {
            public string Question;
            public string ReviewTitle;
            public string ReviewAuthor;
            /// <summary>
            /// Created at construction so the `Answers = { ... }` collection initializers above can
            /// call Add on it. The list is therefore never null unless a caller assigns null.
            /// Entries keep the order in which they are written.
            /// </summary>
            public List<string> Answers = new List<string>();
        }
    }


}
