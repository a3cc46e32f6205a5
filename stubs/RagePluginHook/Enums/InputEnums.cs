// Stand-in for RagePluginHook's Rage API: controller buttons (XInput button bits) and GTA game controls.
using System;

namespace Rage;

/// <summary>Gamepad buttons; read by name from the plug-in's settings, so every button is here.</summary>
[Flags]
public enum ControllerButtons
{
    None = 0,
    DPadUp = 0x0001,
    DPadDown = 0x0002,
    DPadLeft = 0x0004,
    DPadRight = 0x0008,
    Start = 0x0010,
    Back = 0x0020,
    LeftThumb = 0x0040,
    RightThumb = 0x0080,
    LeftShoulder = 0x0100,
    RightShoulder = 0x0200,
    A = 0x1000,
    B = 0x2000,
    X = 0x4000,
    Y = 0x8000,
}

/// <summary>GTA control actions, valued as the game's control indices.</summary>
public enum GameControl
{
    MoveDownOnly = 33,
    MoveLeftOnly = 34,
    MoveRightOnly = 35,
}
