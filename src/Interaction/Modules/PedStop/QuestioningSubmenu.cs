/*
 * Builds one submenu per custom question group under the ped-stop questioning menu and shows the
 * answer to the question picked. The handler finds the group by the submenu's position in
 * PedStopMenu.QuestioningSubmenus and the question by item index, so both must keep the order they
 * were built in.
 */
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;

namespace PolicingRedefined.Interaction.Modules.PedStop
{
    internal static class QuestioningSubmenu
    {
        internal static void SetupQuestioningSubmenus()
        {
            // Setup the submenus for question groups
            CustomQuestions questions = CustomQuestions.Instance;

            foreach (QuestionGroup group in questions.QuestionGroups)
            {
                AuroraMenu uiSubmenu = new AuroraMenu(group.Name, string.Empty);
                AuroraItem submenuItem = new AuroraItem(group.Name) { RightLabel = ">" };
                PedStopMenu.QuestioningSubmenus.Add(uiSubmenu);
                PedStopMenu.QuestioningMenu.AddItem(submenuItem);
                PedStopMenu.QuestioningMenu.BindMenuToItem(uiSubmenu, submenuItem);

                // Setup questions in the corresponding submenu
                SetupMenuQuestions(group.Questions, uiSubmenu);
                // Subscribe to submenu events
                uiSubmenu.OnItemSelect += UIMenu_OnItemSelect;
            }
        }

        private static void UIMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
        {
            // The answer is shown on a new fiber rather than inside the menu event call.
            GameFiber.StartNew(delegate
            {
                int groupIndex = PedStopMenu.QuestioningSubmenus.IndexOf(sender);
                // Item index equals question index because SetupMenuQuestions adds exactly one
                // item per question, in array order.
                Question question = CustomQuestions.Instance.QuestionGroups[groupIndex].Questions[index];
                // Display the answer
                question.DisplayAnswer(PedStopMenu.Suspect.Ped, true);
            }, "QuestioningSubmenu.OnItemSelect");
        }

        private static void SetupMenuQuestions(Question[] questions, UIMenu menu)
        {
            // Add questions to submenu...
            foreach (Question question in questions)
            {
                AuroraItem questionItem = new AuroraItem(question.Text);
                menu.AddItem(questionItem);
            }
        }
    }
}
