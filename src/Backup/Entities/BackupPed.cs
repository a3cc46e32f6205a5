using LSPD_First_Response.Mod.API;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using System.Drawing;
using Color = System.Drawing.Color;

namespace PolicingRedefined.Backup.Entities;

/// <summary>
/// Represents the base of a backup ped who is to assist the player during law enforcement related activities.
/// </summary>
internal abstract class BackupPed : ISpatial
{
    internal readonly int Id;
    internal readonly string Name;
    internal readonly BackupVehicleDivision Division;
    internal BackupUnit? CurrentUnit;

    private static int _idIndex = 1;

    internal Blip? Blip { get; private set; }
    internal Ped Entity { get; private protected set; }
    internal BackupTaskManager TaskManager { get; private set; } 
    public Vector3 Position { get => Entity.Position; set => Entity.Position = value; }
    internal Vehicle? CurrentVehicle => Entity.CurrentVehicle;

    private const string PRCopRelName = "PRCOP";
    internal static RelationshipGroup PRCopRel { get; private set; }


    /// <summary>
    /// Constructs the <see cref="BackupPed"/> whilst explicitly defining the values that are not already obtainable.
    /// </summary>
    private protected BackupPed(Ped ped, BackupUnit? backupUnit, string name,
        BackupVehicleDivision division)
    {
        Entity = ped;
        Id = _idIndex++;
        Name = name;
        CurrentUnit = backupUnit;
        Division = division;
    }


    /// <summary>
    /// Processes and manages the backup ped related activities and tasks.
    /// </summary>
    internal abstract void Process();


    /// <summary>
    /// Cleans up any objects created for the ped, such as the blip, and also deletes them from the game if specified.
    /// Must always call base implementation within derived classes to ensure proper cleanup.
    /// </summary>
    internal virtual void Dismiss(bool setAsNonPersistent = true)
    {
        BackupController.RemovePed(this);

        if (Blip.Exists())
            Blip!.Delete();

        if (setAsNonPersistent && Entity.Exists())
            Entity.SetPersistent(false);
    }


    public override string ToString()
    {
        return $"{Name} (Id: {Id})";
    }


    /// <summary>
    /// Logs a debug log entry that describes the current ped status and ped id. For example 'Sergeant John Smith
    /// (Id 1) Updated Status -> Arriving'.
    /// </summary>
    private protected void LogStatus(string status)
    {
        Logger.LogDebug(ToString() + $": Updated Status -> {status}.");
    }


    /// <summary>
    /// Contains assignments shared across all types of BackupPed.
    /// </summary>
    /// <param name="relationshipGroup">The relationship group to allocate to the ped.</param>
    private protected void FinalizeConstructor(RelationshipGroup relationshipGroup)
    {
        Entity.RelationshipGroup = relationshipGroup;
        SetCommonPedFlags();
        TaskManager = new(this);
        BackupController.AddPed(this);
    }


    /// <summary>
    /// Sets a standard sized radar blip to be attached to and follow the backup unit.
    /// </summary>
    /// <param name="color">The color of the blip.</param>
    /// <param name="scale">The scale level of the blip relative to the size of the unit's backup vehicle length.</param>
    private protected void SetBlip(Color color, float scale)
    {
        Blip = new Blip(Entity) { Color = color, Scale = scale, Order = 3 };
    }


    /// <summary>
    /// Sets a standard sized radar blip to be attached to and follow the backup unit.
    /// </summary>
    /// <param name="color">The color of the blip.</param>
    /// <param name="sprite">The custom sprite image to display.</param>
    private protected void SetBlip(Color color, BlipSprite sprite)
    {
        Blip = new Blip(Entity) { Sprite = sprite, Color = color, Order = 3 };
    }


    /// <summary>
    /// Sets general ped flags such as particular pathing and internal nature settings.
    /// </summary>
    private void SetCommonPedFlags()
    {
        Entity.SetPersistent();

        NativeFunctions.SetPedPathCanUseClimbovers(Entity, true);
        NativeFunctions.SetPedPathCanUseLadders(Entity, true);
        NativeFunctions.SetPedPathClimbCostModifier(Entity, 0.5f);
        NativeFunctions.SetPedPathCanDropFromHeight(Entity, true);
        NativeFunctions.SetPedPathMayEnterWater(Entity, true);
        NativeFunctions.SetPedPathPreferToAvoidWater(Entity, true);
        NativeFunctions.SetPedPathAvoidFire(Entity, true);
        NativeFunctions.SetPedDiesInWater(Entity, false);
        NativeFunctions.SetPedDiesInSinkingVehicle(Entity, false);
        NativeFunctions.SetPedMaxTimeInWater(Entity, 99999999f);
        NativeFunctions.SetDriverAbility(Entity, 1f); // 1f * 5f (in native) == 100%.
        NativeFunctions.SetDriverAggressiveness(Entity, 0.2f); // 0.2f * 5f (in native) == 1f (sort of).
        NativeFunctions.SetPedConfigFlag(Entity, 241, true);
        NativeFunctions.SetPedConfigFlag(Entity, 249, false);
        NativeFunctions.SetPedConfigFlag(Entity, 132, true);

        Functions.SetPedCanBePulledOver(Entity, false);
        Functions.SetPedCantBeArrestedByPlayer(Entity, true);
    }


    /// <summary>
    /// Sets up the relationship groups used between players and a variety of ped's.
    /// </summary>
    internal static void SetupRelationshipGroups()
    {
        if (RelationshipGroup.DoesRelationshipGroupExist(PRCopRelName))
            NativeFunctions.RemoveRelationshipGroup(Game.GetHashKey(PRCopRelName));

        PRCopRel = new RelationshipGroup(PRCopRelName);
        PRCopRel.SetRelationshipBetween(RelationshipGroup.Cop, Relationship.Companion);
        PRCopRel.SetRelationshipBetween(RelationshipGroup.Player, Relationship.Companion);
        PRCopRel.SetRelationshipBetween(RelationshipGroup.SecurityGuard, Relationship.Companion);
        RelationshipGroup.SecurityGuard.SetRelationshipBetween(RelationshipGroup.Player, Relationship.Companion);
        PRCopRel.SetRelationshipBetween(RelationshipGroup.Army, Relationship.Companion);
        PRCopRel.SetRelationshipBetween(RelationshipGroup.Fireman, Relationship.Companion);
        PRCopRel.SetRelationshipBetween(RelationshipGroup.Medic, Relationship.Companion);
    }


    // ==========================================
    // === INDIRECTLY ACCESSIBLE ENTITY FIELDS ===
    // ==========================================
    public static implicit operator Ped(BackupPed value)
    {
        return value.Entity;
    }
    public static implicit operator Vector3(BackupPed value)
    {
        return value.Entity.Position;
    }
    public float DistanceTo(Vector3 position)
    {
        return Entity.DistanceTo(position);
    }
    public float DistanceTo(ISpatial spatialObject)
    {
        return Entity.DistanceTo(spatialObject);
    }
    public float DistanceTo2D(Vector3 position)
    {
        return Entity.DistanceTo2D(position);
    }
    public float DistanceTo2D(ISpatial spatialObject)
    {
        return Entity.DistanceTo2D(spatialObject);
    }
    public float TravelDistanceTo(Vector3 position)
    {
        return Entity.TravelDistanceTo(position);
    }
    public float TravelDistanceTo(ISpatial spatialObject)
    {
        return Entity.TravelDistanceTo(spatialObject);
    }
}
