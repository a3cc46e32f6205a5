// Stand-in for RAGENativeUI: the ids of instructional key icons used in help and menu texts.
using System.Windows.Forms;
using Rage;

namespace RAGENativeUI;

public enum InstructionalKey
{
    Loading,
}

public static class InstructionalKeyExtensions
{
    /// <summary>The text-token id of an icon, written into texts as <c>~id~</c>.</summary>
    public static string GetId(this InstructionalKey key) => "b_" + key;

    public static string GetInstructionalId(this Keys key) => "t_" + key;

    public static string GetInstructionalId(this ControllerButtons button) => "b_" + button;
}
