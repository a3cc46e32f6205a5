/*
 * Makes a suspect turn on the officer. It first runs an optional ignore stall, then releases the
 * suspect from menus and stops. It moves the suspect into a fresh relationship group hostile to
 * cops, the officer and the player, and arms it. A 40 % roll picks firearm-only weapons and aiming
 * or shooting; otherwise the suspect fights on foot or only aims from a vehicle. The fiber then
 * idles until combat ends, a ped becomes unavailable, the player dies or the suspect is arrested.
 * Finally it dismisses the suspect and aborts its own fiber.
 */
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Modules.PedStop;
using Rage;

namespace PolicingRedefined.Interaction.Modules.Resistance.ResistanceActions;

internal sealed class ResistanceActionAttack : ResistanceAction
{
    /// <summary>
    /// The current time in milliseconds goes into the name, so groups created at different times
    /// get distinct names and the hostility from SetupRelGroups stays with this suspect.
    /// </summary>
    private readonly RelationshipGroup _relGroup = new($"PRPedResistance_Attack_{Helper.CurrentMillis()}");

    internal ResistanceActionAttack(Ped suspect, Ped officer) : base(suspect, officer)
    {
    }

    internal override EResistanceAction GetEnum() => EResistanceAction.Attack;

    private protected override void Action(bool skipIgnorance = false)
    {
        // Abandoned if the suspect was already patted down, the ignore stall gives up (skipped
        // when skipIgnorance is true), or the suspect is arrested or being arrested. The stall
        // runs before the arrest checks, so an arrest during the stall still cancels the attack.
        if (SuspectRuntimeData.HasBeenPatDown ||
            !skipIgnorance && !TrySuspectIgnoringOfficer() ||
            PedStopController.IsPedArrested(Suspect) ||
            PedStopController.IsPedGettingArrested(Suspect))
        {
            return;
        }

        HandleSuspectInMenus();
        HandleSuspectInControllers();

        Suspect.SetPersistent(true, true);
        Suspect.CanAttackFriendlies = true;
        Suspect.RelationshipGroup = _relGroup;
        SetupRelGroups();

        // One flag drives two choices: firearms only in GetSuspectWeapon, and aim/shoot instead of
        // melee fighting.
        bool shoot = Helper.GetRandomChance(40);

        GetSuspectWeapon(shoot, out uint suspectWeapon, out short suspectWeaponAmmo, out bool newWeapon);

        if (Suspect.IsInAnyVehicle(true))
        {
            // Burnout for 6000 ms while the weapon is prepared.
            Suspect.Tasks.PerformDrivingManeuver(Suspect.CurrentVehicle, VehicleManeuver.BurnOut, 6000);

            if (Suspect.CurrentVehicle.IsCar)
            {
                // In a car the suspect plays an upper-body search animation for a short random
                // wait, as if reaching for the weapon.
                Suspect.TaskPlayAnim(new AnimationDictionary("anim@gangops@facility@servers@bodysearch@"),
                                    "player_search",
                                    8,
                                    8,
                                    AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask,
                                    0);

                GameFiber.Wait(Helper.Rndm.Next(1, 3) * 1000);

                // The fiber waited, so the suspect may have gone in the meantime.
                if (!Suspect.IsAvailable())
                {
                    return;
                }

                Suspect.Tasks.ClearSecondary();
            }

            GiveWeaponToSuspect(suspectWeapon, suspectWeaponAmmo, newWeapon);

            Suspect.CurrentVehicle.RollDownWindowBasedOfPlayerSide();

            NativeFunctions.TaskVehicleAimAtPed(Suspect, Officer);

            if (shoot)
            {
                // Aims for 1.5 s before firing starts.
                GameFiber.Wait(1500);
                NativeFunctions.TaskVehicleShootAtPed(Suspect, Officer, 20f);
            }
        }
        else
        {
            Suspect.Tasks.Clear();
            NativeFunctions.TaskTurnToFaceEntity(Suspect, Officer, 1500);

            GameFiber.Wait(1000);

            GiveWeaponToSuspect(suspectWeapon, suspectWeaponAmmo, newWeapon);

            if (shoot)
            {
                // A -1 duration keeps aiming with no time limit.
                Suspect.Tasks.AimWeaponAt(Officer, -1);
            }
            else
            {
                Suspect.Tasks.FightAgainst(Officer);
            }
        }

        // Yields each frame until any of these stop conditions is met.
        while (Suspect.IsAvailable() && Officer.IsAvailable() && !Helper.IsMainPlayerDead &&
               Suspect.IsInCombat && !LSPD_First_Response.Mod.API.Functions.IsPedArrested(Suspect))
        {
            GameFiber.Yield();
        }

        if (Suspect.Exists())
        {
            Suspect.Dismiss();
        }

        // Ends its own fiber; Execute catches the resulting abort quietly.
        ExecutingFiber.AbortSafe();
    }

    /// <summary>
    /// Picks the weapon in three tiers: the weapon in hand; else a random pat-down item (firearms
    /// only when excludeMeleeWeapons); else a random name from the controller pools. The in-hand
    /// and pool weapons are added as search items, while pat-down picks already are items.
    /// newWeapon tells GiveWeaponToSuspect whether the weapon must be granted or only equipped.
    /// </summary>
    private void GetSuspectWeapon(bool excludeMeleeWeapons, out uint weapon, out short ammo, out bool newWeapon)
    {
        ammo = (short)Helper.Rndm.Next(30, 128);
        newWeapon = false;

        // An already held weapon is kept and recorded as a search item, with no new weapon given.
        if (Suspect.Inventory.EquippedWeaponObject != null)
        {
            weapon = Suspect.Inventory.EquippedWeaponObject.Asset.Hash;
            SearchItem item = !WeaponHelper.IsMeleeWeapon(weapon)
                                  ? FirearmItem.FromGameFirearm(Suspect, weapon, true)
                                  : WeaponItem.FromGameWeapon(Suspect, weapon);
            SuspectRuntimeData.AddPedSearchItem(item);
            return;
        }

        List<uint> assets = GetFirearmsOfPed();

        if (!excludeMeleeWeapons)
        {
            assets.AddRange(GetWeaponsOfPed());
        }

        if (assets.Count != 0)
        {
            weapon = assets.Random();

            // A pat-down item need not exist in the game inventory, so it is granted when the ped
            // lacks it.
            if (!NativeFunctions.HasPedGotWeapon(Suspect, weapon))
            {
                newWeapon = true;
            }
            return;
        }

        newWeapon = true;

        // With excludeMeleeWeapons the pool holds firearms only, so a shooting suspect never draws
        // a melee weapon here.
        List<string> pool = excludeMeleeWeapons ? ResistanceController.ValidFirearms : ResistanceController.AllValidWeapons;
        weapon = Game.GetHashKey(pool.Random()!);

        // WEAPON_UNARMED is in the melee pool. In a vehicle it is redrawn from the full list until
        // something else comes up, yielding each pass.
        if (Suspect.IsInAnyVehicle(true))
        {
            while (weapon == (uint)WeaponHash.Unarmed)
            {
                weapon = Game.GetHashKey(ResistanceController.AllValidWeapons.Random()!);
                GameFiber.Yield();
            }
        }

        SearchItem weaponItem = !WeaponHelper.IsMeleeWeapon(weapon)
                               ? FirearmItem.FromGameFirearm(Suspect, weapon, false)
                               : WeaponItem.FromGameWeapon(Suspect, weapon);
        SuspectRuntimeData.AddPedSearchItem(weaponItem);
    }

    /// <summary>
    /// New weapons are granted with the drawn ammo and equipped. Owned weapons are equipped with
    /// that ammo unless already in hand.
    /// </summary>
    private void GiveWeaponToSuspect(uint weapon, short ammo, bool newWeapon)
    {
        if (newWeapon)
        {
            Suspect.Inventory.GiveNewWeapon(weapon, ammo, true);
            return;
        }

        if (Suspect.Inventory.EquippedWeaponObject?.Asset.Hash == weapon)
        {
            return;
        }

        Suspect.Inventory.EquippedWeapon = new WeaponDescriptor(weapon)
        {
            Ammo = ammo
        };
    }

    /// <summary>
    /// Hate toward the cop group, the officer's group and the main player's group.
    /// </summary>
    private void SetupRelGroups()
    {
        Game.SetRelationshipBetweenRelationshipGroups(_relGroup, RelationshipGroup.Cop, Relationship.Hate);
        Game.SetRelationshipBetweenRelationshipGroups(_relGroup, Officer.RelationshipGroup, Relationship.Hate);
        Game.SetRelationshipBetweenRelationshipGroups(_relGroup, Helper.MainPlayer.RelationshipGroup,
                                                      Relationship.Hate);
    }

    /// <summary>
    /// Model hashes of firearm items found in the suspect's pat-down items.
    /// </summary>
    private List<uint> GetFirearmsOfPed() =>
        SuspectRuntimeData.PedPatDownItems
                          .Where(w => w is FirearmItem)
                          .Select(w => ((FirearmItem)w).WeaponModelHash)
                          .ToList();

    private List<uint> GetWeaponsOfPed() =>
        SuspectRuntimeData.PedPatDownItems
                          .Where(w => w is WeaponItem)
                          .Select(w => ((WeaponItem)w).WeaponModelHash)
                          .ToList();
}
