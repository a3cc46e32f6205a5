// Stand-in for RagePluginHook's Rage API: the local player and its character ped.
namespace Rage;

using System;

/// <summary>The local player. Every instance shares one character, made on first use (<c>new Player()</c> or <see cref="Local"/>).</summary>
public class Player
{
    private static Ped _character;
    private static Player _local;

    public static Player Local => _local ??= new Player();

    internal static Ped LocalCharacter => _character;

    public Ped Character
    {
        get
        {
            if (_character == null || !_character.IsValid())
                _character = new Ped(new Model("mp_m_freemode_01"), new Vector3(0f, 0f, 0f), 0f) { IsPersistent = true };
            return _character;
        }
    }

    /// <summary>The character's model; setting it swaps in a new character of that model at the same spot (as a model changer does).</summary>
    public Model Model
    {
        get => Character.Model;
        set
        {
            Ped old = Character;
            _character = new Ped(value, old.Position, old.Heading) { IsPersistent = true };
            old.Delete();
        }
    }

    public bool IsDead => Character.IsDead;

    /// <summary>Set by SET_RUN_SPRINT_MULTIPLIER_FOR_PLAYER (1 = normal sprint).</summary>
    public float RunSprintMultiplier { get; set; } = 1f;

    /// <summary>Entity the player aims at; set by the host or tests. Only counts while free aiming.</summary>
    public Entity FreeAimingTarget { get; set; }
    public bool IsFreeAiming { get; set; }
    public bool IsFreeAimingAtAnyEntity => IsFreeAiming && FreeAimingTarget != null && FreeAimingTarget.IsValid();

    public Entity GetFreeAimingTarget() => IsFreeAimingAtAnyEntity ? FreeAimingTarget : null;
}
