/*
 * Loads question groups from Questions.xml and TrafficStopQuestions.xml and shows a ped's answer
 * to a question as a subtitle. Each answer is tagged by mood, drunkenness and being high.
 * DisplayAnswer matches these tags against the ped's runtime data and caches the chosen answer per
 * question, so asking again repeats it.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Settings;
using Rage;
using System;
using System.Linq;
using System.Xml.Serialization;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    [XmlRoot("CustomQuestions", IsNullable = false)]
    public class CustomQuestions
    {
        internal static CustomQuestions Instance { get; private set; }
        internal static CustomQuestions TrafficStopQuestionsInstance;

        public QuestionGroup[] QuestionGroups;

        internal CustomQuestions() { }

        internal static void DeserializeQuestions()
        {
            XMLParser<CustomQuestions> deserializer = new("plugins/LSPDFR/PolicingRedefined/Questions.xml");
            Instance = deserializer.DeserializeXML();

            // The same parser variable is reused for the second file, whose groups go to a
            // separate instance.
            deserializer = new XMLParser<CustomQuestions>("plugins/LSPDFR/PolicingRedefined/TrafficStopQuestions.xml");
            TrafficStopQuestionsInstance = deserializer.DeserializeXML();
        }
    }

    public sealed class QuestionGroup
    {
        [XmlAttribute("Name")] public string Name;

        public Question[] Questions;

        internal QuestionGroup() { }
    }

    public sealed class Question
    {
        [XmlAttribute("Question")] public string Text;

        public Answer[] Answers;

        internal Question() { }

        internal void DisplayAnswer(Ped ped, bool playGesture)
        {
            PedRuntimeData data = ped.GetPedRuntimeData();

            string text;

            // A cached answer is reused as is, so a ped answers the same question the same way for
            // as long as its runtime data lives.
            if (data.CachedAnswers.TryGetValue(this, out Answer cachedAnswer))
            {
                text = cachedAnswer.Text;
            }
            else
            {
                // Get matching answers
                Answer[] acceptedAnswers = Answers.Where(i => i.PedMood == data.PedMood
                                                              && i.IsDrunk == data.IsDrunk
                                                              && i.IsHigh == data.IsHigh).ToArray();

                Answer answer;

                // Matching is exact. For example, a drunk Mad ped only gets answers marked PedMood
                // Mad and IsDrunk true, and IsHigh false unless it is also high.
                if (acceptedAnswers.Length == 0)
                {
                    Logger.LogDebug(
                        $"No answers found for current question. Question: '{Text}'. Peds current status - Mood: {data.PedMood}, IsHigh: {data.IsHigh}, IsDrunk: {data.IsDrunk}");

                    // With no answers at all, a red notice is shown and nothing is cached, so
                    // every later ask shows the notice again.
                    if (Answers.Length == 0)
                    {
                        BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.Questioning}", PRSettingsHolder.LSettings.NoQuestions, true);
                        return;
                    }

                    // Warn only once about noresponses missing for a given ped.
                    if (!data.WarnedOfInvalidAnswer)
                    {
                        BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.Questioning}", PRSettingsHolder.LSettings.NoQuestions, true);
                        data.WarnedOfInvalidAnswer = true;
                    }

                    // This falls back to any answer of the question, ignoring the ped's state, and
                    // caches it like a matched one.
                    answer = Answers.Random();
                }
                else
                {
                    answer = acceptedAnswers.Random();
                }

                text = answer.Text;
                data.CachedAnswers.Add(this, answer);
            }

            // GameFiber.Wait pauses the calling fiber for 500 ms, so this must run inside a game
            // fiber.
            GameFiber.Wait(500);
            Game.DisplaySubtitle(text);

            if (playGesture && ped.IsAvailable())
                MoodHelper.GestureAnim(ped);
        }
    }

    public sealed class Answer
    {
        [XmlText] public string Text;
        [XmlAttribute("IsDrunk")] public bool IsDrunk;
        [XmlAttribute("IsHigh")] public bool IsHigh;
        /// <summary>
        /// Missing attributes default to Neutral mood, not drunk and not high.
        /// </summary>
        [XmlAttribute("PedMood")] public EPedMood PedMood = EPedMood.Neutral;

        internal Answer() { }
    }
}
