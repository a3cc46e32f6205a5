// Stand-in for RagePluginHook's Rage API: ped tasks and animations that bring the ped to their end state over game time.
namespace Rage;

using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>A ped task: active from its start until its end time (or until its condition holds), then its end state is applied.</summary>
public class Task
{
    private readonly Action<float> _finish;
    private readonly Func<bool> _doneWhen;
    private readonly uint _startTime;
    private readonly uint _endTime;
    private bool _active = true;

    internal Task(Ped ped, string kind, int durationMs, Action<float> finish = null, Func<bool> doneWhen = null)
    {
        Ped = ped;
        Kind = kind;
        _finish = finish;
        _doneWhen = doneWhen;
        _startTime = Game.GameTime;
        _endTime = durationMs < 0 ? uint.MaxValue : _startTime + (uint)durationMs;
    }

    /// <summary>GTA's task index of a vehicle pull-over, for natives that ask whether a task is active.</summary>
    public const int PULL_OVER_VEHICLE = 58;

    /// <summary>The task a native (e.g. "TASK_COMBAT_PED") started on the ped: the one it just started, else a new current task that lasts a second.</summary>
    public static Task GetTask(Ped ped, string nativeName) => ped.Tasks.StartNative(nativeName);

    public Ped Ped { get; }
    internal string Kind { get; }
    internal Vehicle TargetVehicle { get; set; }

    protected uint Elapsed => Game.GameTime - _startTime;
    internal uint StartFrame { get; } = Rage.StandIn.GameLoop.FrameCount;

    public bool IsActive
    {
        get
        {
            Update();
            return _active;
        }
    }

    internal void Update()
    {
        if (!_active) return;
        if (!Ped.IsValid() || Ped.IsDead)
        {
            _active = false;
            return;
        }
        if ((_doneWhen == null || !_doneWhen()) && Game.GameTime < _endTime) return;
        _active = false;
        uint span = _endTime - _startTime;
        _finish?.Invoke(span == 0 || _endTime == uint.MaxValue ? 1f : Math.Min(1f, (float)Elapsed / span));
    }

    /// <summary>Movement tasks that are stopped early leave the ped part of the way.</summary>
    internal bool StopsPartWay { get; set; }

    /// <summary>Stops the task where it stands, without its end state.</summary>
    internal void Abort()
    {
        if (!_active) return;
        _active = false;
        if (StopsPartWay && _endTime != uint.MaxValue && _endTime > _startTime)
            _finish?.Invoke(Math.Min(1f, (float)Elapsed / (_endTime - _startTime)));
    }

    public void WaitForCompletion() => WaitForCompletion(-1);

    public void WaitForCompletion(int timeout)
    {
        uint start = Game.GameTime;
        while (IsActive && (timeout < 0 || Game.GameTime - start < timeout))
            GameFiber.Yield();
    }
}

public class AnimationTask : Task
{
    private readonly int _lengthMs;

    internal AnimationTask(Ped ped, AnimationDictionary dictionary, string name, int durationMs, int lengthMs)
        : base(ped, "Animation", durationMs)
    {
        Dictionary = dictionary;
        Name = name;
        _lengthMs = lengthMs;
    }

    public AnimationDictionary Dictionary { get; }
    public string Name { get; }
    public bool IsPlaying => IsActive;

    /// <summary>Seconds into the animation.</summary>
    public float CurrentTime => (Elapsed % (uint)_lengthMs) / 1000f;

    private float _ratioShift;

    public float CurrentTimeRatio
    {
        get => IsActive ? ((Elapsed % (uint)_lengthMs) / (float)_lengthMs + _ratioShift % 1f + 1f) % 1f : 1f;
        set => _ratioShift += value - CurrentTimeRatio;
    }
}

/// <summary>What <c>ped.Tasks</c> gives: starts tasks on the ped, one primary task and one secondary (upper-body) animation at a time.</summary>
public class TaskInvoker
{
    internal const int DefaultAnimationLengthMs = 2500;
    private readonly Ped _ped;
    private bool _updating;

    internal TaskInvoker(Ped ped) => _ped = ped;

    public Task CurrentTask { get; private set; }
    public Task CurrentSecondaryTask { get; private set; }

    internal void Update()
    {
        if (_updating) return;
        _updating = true;
        try
        {
            CurrentTask?.Update();
            CurrentSecondaryTask?.Update();
        }
        finally
        {
            _updating = false;
        }
    }

    private T Start<T>(T task, bool secondary = false) where T : Task
    {
        if (secondary)
        {
            CurrentSecondaryTask?.Abort();
            CurrentSecondaryTask = task;
        }
        else
        {
            CurrentTask?.Abort();
            CurrentTask = task;
        }
        return task;
    }

    internal Task StartNative(string nativeName) =>
        CurrentTask is { Kind: var kind } task && kind == nativeName && task.StartFrame == Rage.StandIn.GameLoop.FrameCount ? task : Start(nativeName, 1000);

    private Task Start(string kind, int durationMs, Action<float> finish = null, Func<bool> doneWhen = null) =>
        Start(new Task(_ped, kind, durationMs, finish, doneWhen));

    // TASK_START_SCENARIO_AT_POSITION: the ped walks to the spot (or is put there), then stays in the scenario
    // for the duration (0 or less: until another task).
    internal Task StartScenario(string name, Vector3 position, float heading, int durationMs, bool teleport) =>
        Start("Scenario>" + name, teleport ? 0 : TravelTime((position - _ped.Position).Length(), 1f, -1), _ =>
        {
            _ped.Position = position;
            _ped.Heading = heading;
            Start("Scenario:" + name, durationMs > 0 ? durationMs : -1);
        });

    /// <summary>"Scenario>NAME" while going to a scenario, "Scenario:NAME" while in it, else null.</summary>
    internal string ScenarioKind
    {
        get
        {
            Update();
            return CurrentTask is { IsActive: true } t && t.Kind.StartsWith("Scenario") ? t.Kind : null;
        }
    }

    /// <summary>Walking time in ms at a move speed (1 walk, 2 run, 3 sprint), never beyond the timeout.</summary>
    private static int TravelTime(float distance, float speed, int timeout)
    {
        float metresPerSecond = Math.Max(0.5f, speed) * 1.5f;
        int ms = (int)(distance / metresPerSecond * 1000f);
        return timeout >= 0 ? Math.Min(ms, timeout) : ms;
    }

    private Task MoveTo(string kind, Vector3 position, float heading, float speed, float distanceThreshold, int timeout)
    {
        Vector3 from = _ped.Position;
        float distance = Math.Max(0f, (position - from).Length() - Math.Max(0f, distanceThreshold));
        int full = TravelTime(distance, speed, -1);
        int duration = timeout >= 0 ? Math.Min(full, timeout) : full;
        float reached = full == 0 ? 1f : duration / (float)full;
        Task task = Start(kind, duration, ratio =>
        {
            float f = Math.Min(1f, ratio * reached);
            Entity mover = _ped.CurrentVehicle != null && _ped.SeatIndex == -1 ? _ped.CurrentVehicle : _ped;
            if (_ped.CurrentVehicle != null && mover == _ped) _ped.LeaveVehicleNow(true);
            mover.Position = from + (position - from) * f;
            if (f >= 1f && heading >= 0f) mover.Heading = heading;
            else _ped.Face(position);
        });
        task.StopsPartWay = true;
        return task;
    }

    public Task FollowNavigationMeshToPosition(Vector3 position, float heading, float speed) =>
        MoveTo("FollowNavigationMesh", position, heading, speed, 0f, -1);

    public Task FollowNavigationMeshToPosition(Vector3 position, float heading, float speed, float distanceThreshold) =>
        MoveTo("FollowNavigationMesh", position, heading, speed, distanceThreshold, -1);

    public Task FollowNavigationMeshToPosition(Vector3 position, float heading, float speed, float distanceThreshold, int timeout) =>
        MoveTo("FollowNavigationMesh", position, heading, speed, distanceThreshold, timeout);

    /// <summary>TASK_GO_TO_ENTITY: walks to where the target stands until within the radius of it.</summary>
    internal Task GoToEntity(Entity target, float radius, float speed) =>
        MoveTo("TASK_GO_TO_ENTITY", target.Position, -1f, speed, Math.Max(0f, radius - 0.25f), -1);

    public Task GoStraightToPosition(Vector3 position, float speed, float heading, float distanceThreshold, int timeout) =>
        MoveTo("GoStraight", position, heading, speed, distanceThreshold, timeout);

    public Task GoToWhileAiming(Vector3 position, Vector3 target) => MoveTo("GoToWhileAiming", position, -1f, 1f, 0f, -1);

    public Task FollowPointRoute(IEnumerable<Vector3> points, float speed)
    {
        Vector3[] route = points.ToArray();
        if (route.Length == 0) return Start("FollowPointRoute", 0);
        float distance = 0f;
        Vector3 last = _ped.Position;
        foreach (Vector3 p in route)
        {
            distance += (p - last).Length();
            last = p;
        }
        return Start("FollowPointRoute", TravelTime(distance, Math.Max(1f, speed), -1), _ => _ped.Position = route[route.Length - 1]);
    }

    public Task EnterVehicle(Vehicle vehicle, int seatIndex, EnterVehicleFlags flags) => EnterVehicle(vehicle, -1, seatIndex, 1f, flags);

    public Task EnterVehicle(Vehicle vehicle, int timeout, int seatIndex, EnterVehicleFlags flags) => EnterVehicle(vehicle, timeout, seatIndex, 1f, flags);

    public Task EnterVehicle(Vehicle vehicle, int timeout, int seatIndex, float speed, EnterVehicleFlags flags)
    {
        bool warp = (flags & (EnterVehicleFlags.WarpIn | EnterVehicleFlags.WarpToSeat)) != 0;
        int duration = warp ? 0 : TravelTime(_ped.DistanceTo(vehicle), speed, -1) + 1500;
        if (timeout >= 0 && duration > timeout) duration = timeout;
        bool justOpenDoor = ((int)flags & 0x80000) != 0; // GTA's ECF_JUST_OPEN_DOOR: the ped opens the seat's door and stays out
        Task task = Start("EnterVehicle", duration, ratio =>
        {
            if (ratio < 1f || !vehicle.IsValid()) return;
            if (justOpenDoor)
            {
                if (seatIndex + 1 >= 0 && seatIndex + 1 < vehicle.GetDoors().Length) vehicle.GetDoors()[seatIndex + 1].Open(false);
                return;
            }
            int seat = seatIndex;
            if (seat < -1 || !vehicle.IsSeatFree(seat))
                seat = Enumerable.Range(-1, vehicle.PassengerCapacity + 1).Where(vehicle.IsSeatFree).DefaultIfEmpty(seat).First();
            if (seat >= -1) _ped.WarpIntoVehicle(vehicle, seat);
        });
        task.TargetVehicle = vehicle;
        return task;
    }

    public Task LeaveVehicle(LeaveVehicleFlags flags) => LeaveVehicle(_ped.CurrentVehicle, flags);

    public Task LeaveVehicle(Vehicle vehicle, LeaveVehicleFlags flags)
    {
        bool warp = (flags & LeaveVehicleFlags.WarpOut) != 0;
        return Start("LeaveVehicle", warp || _ped.CurrentVehicle == null ? 0 : 1500, _ =>
        {
            if (vehicle == null || _ped.CurrentVehicle == vehicle) _ped.LeaveVehicleNow(false);
        });
    }

    public Task StandStill(int timeout = -1) => Start("StandStill", timeout, _ => _ped.Velocity = default);

    /// <summary>Walks about; a seated ped leaves its vehicle first.</summary>
    public Task Wander()
    {
        _ped.LeaveVehicleNow(false);
        return Start("Wander", -1);
    }

    public Task PutHandsUp(int timeout, Entity facing)
    {
        if (facing != null && facing.IsValid()) _ped.Face(facing);
        return Start("PutHandsUp", timeout);
    }

    public Task AimWeaponAt(Entity target, int timeout)
    {
        if (target != null && target.IsValid()) _ped.Face(target);
        _ped.IsAiming = true;
        return Start("AimWeaponAt", timeout, _ => _ped.IsAiming = false);
    }

    public Task FireWeaponAt(Entity target, int timeout, FiringPattern firingPattern)
    {
        if (target != null && target.IsValid()) _ped.Face(target);
        _ped.IsShooting = true;
        uint start = Game.GameTime;
        WeaponAsset extinguisher = new("WEAPON_FIREEXTINGUISHER");
        return Start("FireWeaponAt", timeout, _ => _ped.IsShooting = false, () =>
        {
            if (target == null || !target.IsValid()) return true;
            // Three seconds of a fire extinguisher's spray put out what burns where it is aimed.
            if (Game.GameTime - start >= 3000 && _ped.Inventory.EquippedWeapon?.Asset == extinguisher)
            {
                foreach (Entity burning in World.GetAllEntities().Where(e => e.IsOnFire && e.DistanceTo(target) < 2f)) burning.IsOnFire = false;
            }
            return false;
        });
    }

    /// <summary>Fights until the target is dead or gone.</summary>
    public Task FightAgainst(Ped target)
    {
        _ped.CombatTarget = target;
        if (target != null && target.IsValid()) _ped.Face(target);
        return Start("FightAgainst", -1, _ => _ped.CombatTarget = null, () => target == null || !target.IsValid() || target.IsDead);
    }

    public Task AchieveHeading(float heading, int timeout = -1) =>
        Start("AchieveHeading", timeout >= 0 ? Math.Min(500, timeout) : 500, _ => _ped.Heading = heading);

    public Task PerformDrivingManeuver(VehicleManeuver maneuver) => PerformDrivingManeuver(_ped.CurrentVehicle, maneuver, -1);

    public Task PerformDrivingManeuver(Vehicle vehicle, VehicleManeuver maneuver, int duration)
    {
        if (vehicle != null && maneuver is VehicleManeuver.Wait or VehicleManeuver.Brake or VehicleManeuver.EmergencyBrake) vehicle.Velocity = default;
        return Start("PerformDrivingManeuver", duration < 0 ? 2000 : duration);
    }

    public Task CruiseWithVehicle(float speed) => CruiseWithVehicle(speed, VehicleDrivingFlags.None);

    /// <summary>Drives on at the speed until the ped leaves the vehicle or the task is replaced.</summary>
    public Task CruiseWithVehicle(float speed, VehicleDrivingFlags flags)
    {
        Vehicle vehicle = _ped.CurrentVehicle;
        if (vehicle != null) vehicle.Speed = speed;
        return Start("CruiseWithVehicle", -1, _ => { }, () => _ped.CurrentVehicle != vehicle);
    }

    /// <summary>TASK_VEHICLE_FOLLOW: whenever updated, the vehicle closes up to the distance behind the target, until the task is replaced or the ped leaves the vehicle.</summary>
    internal Task FollowInVehicle(Vehicle vehicle, Entity target, float distance) =>
        Start("VehicleFollow", -1, _ => { }, () =>
        {
            if (_ped.CurrentVehicle != vehicle || target == null || !target.IsValid()) return true;
            Vector3 from = vehicle.Position, to = target.Position;
            float gap = (to - from).Length();
            if (gap > distance)
            {
                vehicle.Position = to + (from - to) * (distance / gap);
                vehicle.Heading = (to - from).ToHeading();
            }
            return false;
        });

    /// <summary>TASK_FOLLOW_TO_OFFSET_OF_ENTITY: whenever updated, the ped walks at the speed towards the offset from the target
    /// until within the range of it, until the task is replaced or cleared.</summary>
    internal Task FollowToOffset(Entity target, Vector3 offset, float speed, float range) =>
        Chase("TASK_FOLLOW_TO_OFFSET_OF_ENTITY", target, offset, speed, range, () => false, _ => { });

    /// <summary>TASK_COMBAT_PED: a seated ped leaves its vehicle, then runs at the target and stays within reach of it,
    /// until the target is dead or gone or the ped's tasks are cleared.</summary>
    internal Task Combat(Ped target)
    {
        _ped.LeaveVehicleNow(false);
        _ped.CombatTarget = target;
        return Chase("TASK_COMBAT_PED", target, Vector3.Zero, 3f, 0.25f, () => target.IsDead, _ => _ped.CombatTarget = null);
    }

    private Task Chase(string kind, Entity target, Vector3 offset, float speed, float range, Func<bool> over, Action<float> finish)
    {
        uint last = Game.GameTime;
        return Start(kind, -1, finish, () =>
        {
            if (target == null || !target.IsValid() || over()) return true;
            Vector3 to = target.GetOffsetPosition(offset), way = to - _ped.Position;
            float step = Math.Min(way.Length() - range, Math.Max(0.5f, speed) * 1.5f * (Game.GameTime - last) / 1000f);
            last = Game.GameTime;
            if (step > 0f)
            {
                _ped.Position += way * (step / way.Length());
                _ped.Face(to);
            }
            return false;
        });
    }

    /// <summary>Drives the ped's vehicle straight at the speed (at least 5 m/s) to the position, stopping the distance short of it.</summary>
    internal Task DriveTo(string kind, Vector3 position, float speed, float stopDistance)
    {
        Vehicle vehicle = _ped.CurrentVehicle;
        if (vehicle == null) return Start(kind, 0);
        Vector3 from = vehicle.Position, way = position - from;
        float length = way.Length(), distance = Math.Max(0f, length - Math.Max(0f, stopDistance));
        if (length > 0f) vehicle.Heading = way.ToHeading();
        Vector3 step = length > 0f ? way * (distance / length) : way;
        uint start = Game.GameTime;
        int duration = (int)(distance / Math.Max(5f, speed) * 1000f);
        vehicle.Speed = distance > 0f ? Math.Max(5f, speed) : 0f;
        Task task = Start(kind, duration, f =>
        {
            vehicle.Position = from + step * f;
            if (f >= 1f) vehicle.Velocity = default;
        }, () =>
        {
            vehicle.Position = from + step * Math.Min(1f, duration == 0 ? 1f : (Game.GameTime - start) / (float)duration);
            return _ped.CurrentVehicle != vehicle;
        });
        task.StopsPartWay = true;
        return task;
    }

    public AnimationTask PlayAnimation(AnimationDictionary dictionary, string animationName, float blendInSpeed, AnimationFlags flags) =>
        PlayAnimation(dictionary, animationName, -1, blendInSpeed, -1f, 0f, flags);

    /// <summary>Plays one animation: a looped one until cleared or the timeout ends, another for its length (2.5 s).</summary>
    public AnimationTask PlayAnimation(AnimationDictionary dictionary, string animationName, int timeout, float blendInSpeed, float blendOutSpeed, float startPosition, AnimationFlags flags)
    {
        bool loop = (flags & (AnimationFlags.Loop | AnimationFlags.StayInEndFrame)) != 0;
        int length = AnimationLengthsMs.TryGetValue(dictionary.Name + "/" + animationName, out int known) ? known : DefaultAnimationLengthMs;
        int duration = timeout >= 0 ? timeout : loop ? -1 : length;
        bool secondary = (flags & (AnimationFlags.SecondaryTask | AnimationFlags.UpperBodyOnly)) != 0;
        return Start(new AnimationTask(_ped, dictionary, animationName, duration, length), secondary);
    }

    // The game's animations that last longer than 2.5 s and whose time the plug-in waits for past that.
    private static readonly Dictionary<string, int> AnimationLengthsMs = new(StringComparer.OrdinalIgnoreCase)
    {
        ["mp_arresting/a_uncuff"] = 5800,
        ["anim@mp_player_intveh@plane@luxor2@rear_back@smoke@/cigar_c"] = 8000,
        ["amb@world_human_picnic@male@enter/enter"] = 4000,
    };

    /// <summary>Stops the ped's tasks where the ped stands.</summary>
    public void Clear()
    {
        CurrentTask?.Abort();
        CurrentSecondaryTask?.Abort();
        _ped.IsAiming = _ped.IsShooting = false;
        _ped.CombatTarget = null;
    }

    public void ClearSecondary() => CurrentSecondaryTask?.Abort();

    /// <summary>Like <see cref="Clear"/>, and a living ped is taken out of its vehicle at once.</summary>
    public void ClearImmediately()
    {
        Clear();
        if (_ped.IsAlive) _ped.LeaveVehicleNow(false);
    }
}

public class AnimationDictionary
{
    public AnimationDictionary(string name) => Name = name;

    public string Name { get; }

    /// <summary>Every dictionary is available at once in the stand-in.</summary>
    public void LoadAndWait()
    {
    }

    public static implicit operator AnimationDictionary(string name) => new(name);
    public override string ToString() => Name;
}

public class AnimationSet
{
    public AnimationSet(string name) => Name = name;

    public string Name { get; }

    /// <summary>Every clip set is available at once in the stand-in.</summary>
    public void LoadAndWait()
    {
    }

    public static implicit operator AnimationSet(string name) => new(name);
    public override string ToString() => Name;
}
