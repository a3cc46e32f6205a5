// Stand-in for LSPDFR's API: duty, pull-overs, pursuits, stops, arrests, personas and scanner audio, with real state.
using System;
using System.Collections.Generic;
using System.Linq;
using LSPD_First_Response.Engine.Scripting;
using LSPD_First_Response.Engine.Scripting.Entities;
using LSPD_First_Response.Mod.Menus;
using Rage;

namespace LSPD_First_Response.Mod.API;

public static class Functions
{
    private sealed class Pullover
    {
        public LHandle Handle;
        public Vehicle Vehicle;
        public Ped Suspect;
        public List<Ped> Peds;
    }

    private sealed class Pursuit
    {
        public LHandle Handle;
        public readonly List<Ped> Suspects = new();
        public readonly List<Ped> Cops = new();
        public bool ActiveForPlayer, Tracking, CopsCanJoin = true, Running = true;
    }

    private const float ApproachDistance = 4f;

    private static bool _onDuty;
    private static Pullover _pullover;
    private static readonly List<Pursuit> Pursuits = new();
    private static readonly Dictionary<Ped, Persona> Personas = new();
    private static readonly Dictionary<Ped, PedPursuitAttributes> PursuitAttributes = new();
    private static readonly HashSet<Ped> StoppedPeds = new(), ArrestedPeds = new(), CuffedPeds = new(), IdentifiedPeds = new();
    private static readonly HashSet<Ped> Cops = new(), NotPullable = new(), NotArrestableByPlayer = new();
    private static readonly Dictionary<Ped, Ped> ArrestingOfficers = new();
    private static readonly HashSet<Ped> GettingArrested = new();
    private static uint _scannerBusyUntil;
    private static readonly EPoliceRadioAction RadioAction = EPoliceRadioAction.Chest;

    public static event OnDutyStateChangedEventHandler OnOnDutyStateChanged;

    private static Ped Player => Game.LocalPlayer.Character;

    private static bool Alive(Ped ped) => ped is not null && ped.Exists() && !ped.IsDead;

    // --- Duty ---

    public static bool IsPlayerOnDuty() => _onDuty;

    // Stand-in hook for the host program (not in LSPDFR): go on or off duty, raising OnOnDutyStateChanged on a change.
    public static void StandInSetOnDuty(bool onDuty)
    {
        if (_onDuty == onDuty) return;
        _onDuty = onDuty;
        if (!onDuty)
        {
            if (_pullover != null) ForceEndCurrentPullover();
            foreach (Pursuit pursuit in Pursuits.ToList()) EndPursuit(pursuit);
        }
        OnOnDutyStateChanged?.Invoke(onDuty);
    }

    // --- Pull-overs ---

    // Stand-in hook for the host program (not in LSPDFR): pull over a vehicle with a driver. Returns null when
    // another pull-over runs, the vehicle has no driver, or its driver can't be pulled over.
    public static LHandle StandInStartPullover(Vehicle vehicle)
    {
        if (_pullover != null || vehicle is null || !vehicle.Exists()) return null;
        Ped driver = vehicle.Driver;
        if (!Alive(driver) || NotPullable.Contains(driver) || IsPedInPursuit(driver)) return null;

        var pullover = new Pullover
        {
            Handle = new LHandle(),
            Vehicle = vehicle,
            Suspect = driver,
            Peds = vehicle.Occupants.Where(o => o is not null && o.Exists()).ToList(),
        };
        _pullover = pullover;
        Events.RaisePulloverStarted(pullover.Handle);
        GameFiber.StartNew(() => WatchPullover(pullover), "LSPDFR.Pullover");
        return pullover.Handle;
    }

    private static void WatchPullover(Pullover pullover)
    {
        bool approached = false;
        while (_pullover == pullover)
        {
            GameFiber.Yield();
            if (_pullover != pullover) return;
            if (!pullover.Vehicle.Exists() || !pullover.Suspect.Exists())
            {
                EndPullover(false);
                return;
            }

            Ped player = Player;
            if (!approached && player is not null && player.Exists() && !player.IsInAnyVehicle(false) &&
                player.DistanceTo(pullover.Vehicle.Position) <= ApproachDistance)
            {
                approached = true;
                Events.RaisePulloverOfficerApproachDriver(pullover.Handle);
            }
        }
    }

    private static void EndPullover(bool normalEnding)
    {
        Pullover pullover = _pullover;
        if (pullover == null) return;
        _pullover = null;
        Events.RaisePulloverEnded(pullover.Handle, normalEnding);
    }

    public static LHandle GetCurrentPullover() => _pullover?.Handle;

    public static bool IsPlayerPerformingPullover() => _pullover != null;

    public static Ped GetPulloverSuspect(LHandle handle) =>
        _pullover != null && _pullover.Handle == handle ? _pullover.Suspect : null;

    public static Vehicle GetPulloverVehicle(LHandle handle) =>
        _pullover != null && _pullover.Handle == handle ? _pullover.Vehicle : null;

    public static void ForceEndCurrentPullover() => EndPullover(false);

    public static void RemovePedFromPullover(LHandle handle, Ped ped, bool clearTasks)
    {
        if (_pullover == null || _pullover.Handle != handle || ped is null) return;
        _pullover.Peds.Remove(ped);
        if (clearTasks && ped.Exists()) ped.Tasks.Clear();
    }

    public static void SetPedCanBePulledOver(Ped ped, bool canBePulledOver)
    {
        if (canBePulledOver) NotPullable.Remove(ped);
        else NotPullable.Add(ped);
    }

    // The driver parks; the callback reports whether it could (alive and still driving) once it has.
    public static void StartTaskParkVehicle(Ped driver, int timeout, TaskParkVehicleCallback callback)
    {
        object task = new object();
        // This stub gives the driver no task and only waits at most 1.5 s, so the vehicle is never
        // parked, unlike LSPDFR, which tasks the driver to park; the timed-out flag is true only
        // when the check fails and the timeout was 1500 ms or less.
        GameFiber.StartNew(() =>
        {
            int parkTime = Math.Min(1500, Math.Max(0, timeout));
            GameFiber.Wait(parkTime);
            bool successful = Alive(driver) && driver.IsInAnyVehicle(false);
            callback?.Invoke(task, driver, successful, !successful && parkTime >= timeout);
        }, "LSPDFR.ParkVehicle");
    }

    // --- Pursuits ---

    public static LHandle CreatePursuit()
    {
        var pursuit = new Pursuit { Handle = new LHandle() };
        Pursuits.Add(pursuit);
        Console.WriteLine("[pursuit] started");
        Events.RaisePursuitStarted(pursuit.Handle);
        // This stub runs no chase AI: the pursuit only keeps its lists, and its fiber ends it once
        // every suspect is dead, gone or arrested, whereas LSPDFR's pursuits also drive the cops
        // and suspects.
        GameFiber.StartNew(() => WatchPursuit(pursuit), "LSPDFR.Pursuit");
        return pursuit.Handle;
    }

    private static void WatchPursuit(Pursuit pursuit)
    {
        while (pursuit.Running)
        {
            GameFiber.Yield();
            pursuit.Suspects.RemoveAll(p => !Alive(p) || ArrestedPeds.Contains(p));
            if (pursuit.Suspects.Count == 0) EndPursuit(pursuit);
        }
    }

    private static void EndPursuit(Pursuit pursuit)
    {
        if (!pursuit.Running) return;
        pursuit.Running = false;
        Pursuits.Remove(pursuit);
        Console.WriteLine("[pursuit] ended");
        Events.RaisePursuitEnded(pursuit.Handle);
    }

    private static Pursuit Find(LHandle handle) => Pursuits.FirstOrDefault(p => p.Handle == handle);

    public static void AddPedToPursuit(LHandle handle, Ped ped)
    {
        Pursuit pursuit = Find(handle);
        if (pursuit == null || ped is null || pursuit.Suspects.Contains(ped)) return;
        pursuit.Suspects.Add(ped);
        Console.WriteLine($"[pursuit] suspect {ped}");
        StoppedPeds.Remove(ped);
    }

    public static void AddCopToPursuit(LHandle handle, Ped cop)
    {
        Pursuit pursuit = Find(handle);
        if (pursuit != null && cop is not null && !pursuit.Cops.Contains(cop)) pursuit.Cops.Add(cop);
    }

    public static bool IsPursuitStillRunning(LHandle handle) => Find(handle) != null;

    public static void SetPursuitIsActiveForPlayer(LHandle handle, bool active)
    {
        Pursuit pursuit = Find(handle);
        if (pursuit != null) pursuit.ActiveForPlayer = active;
    }

    public static LHandle GetActivePursuit() => Pursuits.FirstOrDefault(p => p.ActiveForPlayer)?.Handle;

    public static Ped[] GetPursuitPeds(LHandle handle) => Find(handle)?.Suspects.Where(p => p.Exists()).ToArray() ?? new Ped[0];

    public static bool IsPedInPursuit(Ped ped) => ped is not null && Pursuits.Any(p => p.Suspects.Contains(ped));

    public static void SetPursuitTrackingModeEnabled(LHandle handle, bool enabled)
    {
        Pursuit pursuit = Find(handle);
        if (pursuit != null) pursuit.Tracking = enabled;
    }

    public static void SetPursuitCopsCanJoin(LHandle handle, bool canJoin)
    {
        Pursuit pursuit = Find(handle);
        if (pursuit != null) pursuit.CopsCanJoin = canJoin;
    }

    public static PedPursuitAttributes GetPedPursuitAttributes(Ped ped)
    {
        if (!PursuitAttributes.TryGetValue(ped, out PedPursuitAttributes attributes))
            PursuitAttributes[ped] = attributes = new PedPursuitAttributes();
        return attributes;
    }

    // --- Stopped, identified and arrested peds; cops ---

    public static bool IsPedStoppedByPlayer(Ped ped) => ped is not null && StoppedPeds.Contains(ped);

    public static void SetPedAsStopped(Ped ped, bool stopped)
    {
        if (ped is null) return;
        if (!stopped)
        {
            StoppedPeds.Remove(ped);
            return;
        }
        if (StoppedPeds.Add(ped)) Events.RaisePedStopped(ped);
    }

    public static bool HasPedBeenIdentified(Ped ped) => ped is not null && IdentifiedPeds.Contains(ped);

    public static void SetPedAsIdentified(Ped ped, bool identified)
    {
        if (ped is null) return;
        if (identified) IdentifiedPeds.Add(ped);
        else IdentifiedPeds.Remove(ped);
    }

    public static bool IsPedArrested(Ped ped) => ped is not null && ArrestedPeds.Contains(ped);

    public static bool IsPedGettingArrested(Ped ped) => ped is not null && GettingArrested.Contains(ped);

    public static Ped GetPedArrestingOfficer(Ped ped) =>
        ped is not null && ArrestingOfficers.TryGetValue(ped, out Ped officer) ? officer : null;

    public static void SetPedAsArrested(Ped ped, bool arrested)
    {
        if (ped is null) return;
        if (!arrested)
        {
            ArrestedPeds.Remove(ped);
            return;
        }
        if (!ArrestedPeds.Add(ped)) return;
        ArrestingOfficers[ped] = Player;
        Events.RaisePedArrested(ped, Player);
    }

    // The officer arrests the suspect: OnPedArrested is raised as the arrest starts; the suspect counts as
    // getting arrested while being cuffed, then as arrested.
    public static void StartPedArrestPed(Ped officer, Ped suspect, bool grab)
    {
        if (!Alive(suspect) || ArrestedPeds.Contains(suspect) || !GettingArrested.Add(suspect)) return;
        ArrestingOfficers[suspect] = officer;
        Events.RaisePedArrested(suspect, officer);
        // This stub ignores grab and plays no arrest animation: after a 3 s wait the suspect is
        // just marked arrested and cuffed, while LSPDFR has the officer go to the suspect and cuff
        // them.
        GameFiber.StartNew(() =>
        {
            GameFiber.Wait(3000);
            GettingArrested.Remove(suspect);
            if (suspect.Exists())
            {
                ArrestedPeds.Add(suspect);
                CuffedPeds.Add(suspect);
            }
        }, "LSPDFR.Arrest");
    }

    public static void SetPedCuffedTask(Ped ped, bool cuffed)
    {
        if (ped is null) return;
        if (cuffed) CuffedPeds.Add(ped);
        else CuffedPeds.Remove(ped);
    }

    public static bool IsPedCuffed(Ped ped) => ped is not null && CuffedPeds.Contains(ped);

    public static void SetPedCantBeArrestedByPlayer(Ped ped, bool cantBeArrested)
    {
        if (ped is null) return;
        if (cantBeArrested) NotArrestableByPlayer.Add(ped);
        else NotArrestableByPlayer.Remove(ped);
    }

    public static bool CanPedBeArrestedByPlayer(Ped ped) => ped is not null && !NotArrestableByPlayer.Contains(ped);

    public static void SetPedAsCop(Ped ped)
    {
        if (ped is not null) Cops.Add(ped);
    }

    // A ped made a cop, or one of the game's police models.
    public static bool IsPedACop(Ped ped)
    {
        if (ped is null || !ped.Exists()) return false;
        if (Cops.Contains(ped)) return true;
        string model = (ped.Model.Name ?? "").ToLowerInvariant();
        return model.Contains("cop") || model.Contains("sheriff") || model.Contains("swat") || model.Contains("ranger");
    }

    // --- Personas ---

    public static Persona GetPersonaForPed(Ped ped)
    {
        if (ped is null) return null;
        if (!Personas.TryGetValue(ped, out Persona persona))
            Personas[ped] = persona = Persona.FromPed(ped);
        return persona;
    }

    public static void SetPersonaForPed(Ped ped, Persona persona)
    {
        if (ped is not null) Personas[ped] = persona;
    }

    // --- World ---

    public static WorldZone GetZoneAtPosition(Vector3 position) => WorldZone.FromPosition(position);

    // --- Audio and radio ---

    public static void PlayScannerAudio(string audio)
    {
        // This stub plays no sound and only prints the line, unlike LSPDFR, which plays it over
        // the police scanner.
        Console.WriteLine("[scanner] " + audio);
        MarkScannerBusy(audio);
    }

    public static void PlayScannerAudioUsingPosition(string audio, Vector3 position)
    {
        Console.WriteLine($"[scanner] {audio} (at {position.X:0.#}, {position.Y:0.#}, {position.Z:0.#})");
        MarkScannerBusy(audio);
    }

    // The scanner speaks each sound file of the line for about 400 ms.
    private static void MarkScannerBusy(string audio)
    {
        int parts = (audio ?? "").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Length;
        _scannerBusyUntil = Game.GameTime + (uint)(400 * parts);
    }

    /// <summary>
    /// Busy here is only the time estimated from the last line's word count, not whether LSPDFR's
    /// scanner is actually playing.
    /// </summary>
    public static bool GetIsAudioEngineBusy() => Game.GameTime < _scannerBusyUntil;

    public static EPoliceRadioAction GetPlayerRadioAction() => RadioAction;

    public static void PlayPlayerRadioAction(EPoliceRadioAction action, int duration)
    {
        // This stub only prints and plays no animation, unlike LSPDFR, which plays the player's
        // radio animation.
        Console.WriteLine($"[radio] {action} ({duration} ms)");
    }
}
