/*
 * Builds one traffic-stop questioning submenu per custom question group, each opened from an item
 * in the questioning menu and listing one item per question. A selection maps back to its question
 * by position only. The submenu's index in QuestioningSubmenus picks the group and the item index
 * picks the question, so menus and items must be added in the same order as QuestionGroups and
 * Questions.
 */
using System.Collections.Generic;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;

namespace PolicingRedefined.Interaction.Modules.TrafficStop;

internal static class TrafficStopQuestioningSubmenu
{
    internal static void SetupQuestioningSubmenus()
    {
        QuestionGroup[] questionGroups = CustomQuestions.TrafficStopQuestionsInstance.QuestionGroups;
        foreach (QuestionGroup questionGroup in questionGroups)
        {
            AuroraMenu menu = new(questionGroup.Name, string.Empty);
            AuroraItem menuItem = new(questionGroup.Name)
            {
                RightLabel = ">"
            };

            // Added in QuestionGroups order, which UIMenu_OnItemSelect relies on to find the
            // group.
            TrafficStopMenu.QuestioningSubmenus.Add(menu);
            TrafficStopMenu.QuestioningMenu.AddItem(menuItem);
            TrafficStopMenu.QuestioningMenu.BindMenuToItem(menu, menuItem);

            SetupMenuQuestions(questionGroup.Questions, menu);

            menu.OnItemSelect += UIMenu_OnItemSelect;
        }
    }

    private static void UIMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
    {
        // The answer is shown on a fiber, so the menu event returns at once.
        GameFiber.StartNew(() =>
        {
            // Finds the group by the submenu's position in the shared list.
            int subMenuIndex = TrafficStopMenu.QuestioningSubmenus.FindIndex(i => i.Equals(sender));
            Question question = CustomQuestions.TrafficStopQuestionsInstance.QuestionGroups[subMenuIndex].Questions[index];

            question.DisplayAnswer(TrafficStopMenu.SelectedSuspect.Ped, false);
        }, "TrafficStopQuestioningSubmenu.OnItemSelect");
    }

    private static void SetupMenuQuestions(Question[] questions, UIMenu menu)
    {
        foreach (Question question in questions)
        {
            AuroraItem questionItem = new(question.Text);
            menu.AddItem(questionItem);
        }
    }
}
