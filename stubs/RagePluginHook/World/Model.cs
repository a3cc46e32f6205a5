// Stand-in for RagePluginHook's Rage API: models, identified by name and GTA's joaat hash, with kind and size.
namespace Rage;

using System;
using System.Collections.Generic;
using System.Linq;

public readonly struct Model : IEquatable<Model>
{
    private static readonly Dictionary<uint, string> KnownNames = new();

    private static readonly HashSet<string> PoliceVehicles = new(StringComparer.OrdinalIgnoreCase)
    {
        "police", "police2", "police3", "police4", "police5", "policeb", "policet", "policeold1", "policeold2", "sheriff", "sheriff2",
        "fbi", "fbi2", "pranger", "polmav", "riot", "riot2", "pbus", "predator", "lguard", "fibh",
    };

    private static readonly HashSet<string> EmergencyVehicles = new(StringComparer.OrdinalIgnoreCase) { "ambulance", "firetruk", "lguard" };
    private static readonly HashSet<string> Helicopters = new(StringComparer.OrdinalIgnoreCase)
    {
        "polmav", "buzzard", "buzzard2", "maverick", "frogger", "annihilator", "swift", "supervolito", "cargobob", "fibh",
    };
    private static readonly HashSet<string> Planes = new(StringComparer.OrdinalIgnoreCase) { "lazer", "cuban800", "duster", "velum", "shamal", "luxor", "titan" };
    private static readonly HashSet<string> Boats = new(StringComparer.OrdinalIgnoreCase) { "predator", "dinghy", "jetmax", "seashark", "seashark2", "squalo", "tropic", "marquis", "suntrap" };
    private static readonly HashSet<string> Jetskis = new(StringComparer.OrdinalIgnoreCase) { "seashark", "seashark2", "seashark3" };
    private static readonly HashSet<string> Bikes = new(StringComparer.OrdinalIgnoreCase) { "policeb", "sanchez", "bati", "akuma", "pcj", "faggio", "hexer", "daemon", "double", "ruffian", "vader" };
    private static readonly HashSet<string> Bicycles = new(StringComparer.OrdinalIgnoreCase) { "bmx", "cruiser", "fixter", "scorcher", "tribike", "tribike2", "tribike3" };
    private static readonly HashSet<string> QuadBikes = new(StringComparer.OrdinalIgnoreCase) { "blazer", "blazer2", "blazer3", "blazer4" };
    private static readonly HashSet<string> Trains = new(StringComparer.OrdinalIgnoreCase) { "freight", "metrotrain", "freightcar", "tankercar" };
    private static readonly HashSet<string> BigVehicles = new(StringComparer.OrdinalIgnoreCase)
    {
        "pbus", "bus", "coach", "riot", "riot2", "firetruk", "policet", "towtruck", "towtruck2", "flatbed", "mule", "benson", "packer", "phantom", "ambulance",
    };
    private static readonly string[] PedPrefixes = { "a_", "s_", "g_", "u_", "cs_", "csb_", "ig_", "mp_", "hc_", "player_" };
    private static readonly string[] ObjectPrefixes = { "prop_", "p_", "ba_prop", "w_", "hei_", "v_", "ch_", "xm_", "h4_", "bkr_", "ex_", "gr_", "sm_", "xs_", "ng_", "apa_", "imp_" };

    private readonly string _name;

    public Model(string name)
    {
        _name = name ?? "";
        Hash = GetHash(_name);
        lock (KnownNames) KnownNames[Hash] = _name.ToLowerInvariant();
    }

    public Model(uint hash)
    {
        Hash = hash;
        lock (KnownNames) _name = KnownNames.TryGetValue(hash, out string n) ? n : null;
    }

    /// <summary>GTA's one-at-a-time (joaat) hash of the lowercase name.</summary>
    internal static uint GetHash(string text)
    {
        uint h = 0;
        foreach (char c in text.ToLowerInvariant())
        {
            h += c;
            h += h << 10;
            h ^= h >> 6;
        }
        h += h << 3;
        h ^= h >> 11;
        h += h << 15;
        return h;
    }

    public uint Hash { get; }
    public string Name => _name ?? $"0x{Hash:X8}";
    private string Lower => (_name ?? "").ToLowerInvariant();

    /// <summary>
    /// This stub counts a model as valid only when its name is known, so a model made from a hash
    /// whose name was never seen gives false, while RagePluginHook asks whether the model exists in
    /// the game's files.
    /// </summary>
    public bool IsValid => Hash != 0 && !string.IsNullOrEmpty(_name);
    /// <summary>
    /// This simply equals IsValid here, while RagePluginHook reports whether the model is actually
    /// loaded in memory.
    /// </summary>
    public bool IsLoaded => IsValid;
    private bool IsPed { get { string n = Lower; return PedPrefixes.Any(n.StartsWith); } }
    private bool IsObject { get { string n = Lower; return ObjectPrefixes.Any(n.StartsWith); } }
    private bool IsVehicle => IsValid && !IsPed && !IsObject && !Lower.StartsWith("weapon_");
    public bool IsHelicopter => Helicopters.Contains(Lower);
    public bool IsPlane => Planes.Contains(Lower);
    public bool IsBoat => Boats.Contains(Lower);
    public bool IsJetski => Jetskis.Contains(Lower);
    public bool IsSubmarine => Lower.StartsWith("submersible");
    public bool IsBike => Bikes.Contains(Lower);
    public bool IsBicycle => Bicycles.Contains(Lower);
    public bool IsQuadBike => QuadBikes.Contains(Lower);
    public bool IsTrain => Trains.Contains(Lower);
    public bool IsBigVehicle => BigVehicles.Contains(Lower);
    public bool IsBus => Lower is "bus" or "pbus" or "coach" or "airbus" or "tourbus" or "rentalbus";
    public bool IsCar => IsVehicle && !IsHelicopter && !IsPlane && !IsBoat && !IsBike && !IsBicycle && !IsQuadBike && !IsTrain;
    public bool IsLawEnforcementVehicle => PoliceVehicles.Contains(Lower);
    public bool IsPoliceVehicle => IsLawEnforcementVehicle;
    public bool IsEmergencyVehicle => IsLawEnforcementVehicle || EmergencyVehicles.Contains(Lower);

    /// <summary>
    /// The seat counts here are fixed by kind (2 for bike-like models, 10 for buses, 4 otherwise),
    /// while RagePluginHook reads the seat count from the game.
    /// </summary>
    public int NumberOfSeats => !IsVehicle ? 0 : IsBike || IsBicycle || IsQuadBike || IsJetski ? 2 : IsBus ? 10 : 4;

    internal VehicleClass VehicleClass =>
        IsEmergencyVehicle ? VehicleClass.Emergency
        : IsHelicopter ? VehicleClass.Helicopter
        : IsPlane ? VehicleClass.Plane
        : IsBoat ? VehicleClass.Boat
        : IsBicycle ? VehicleClass.Cycle
        : IsBike ? VehicleClass.Motorcycle
        : IsTrain ? VehicleClass.Train
        : VehicleClass.Sedan;

    /// <summary>Size in metres: X width, Y length, Z height.</summary>
    public Vector3 Dimensions =>
        IsPed ? (Lower.StartsWith("a_c_") ? new Vector3(0.4f, 1.0f, 0.7f) : new Vector3(0.6f, 0.5f, 1.8f))
        : IsObject || !IsValid ? new Vector3(0.4f, 0.4f, 0.4f)
        : IsHelicopter || IsPlane ? new Vector3(3f, 12f, 4f)
        : IsBigVehicle ? new Vector3(2.6f, 10f, 3.5f)
        : IsBoat ? new Vector3(2.5f, 8f, 2f)
        : IsBike || IsBicycle || IsJetski ? new Vector3(0.8f, 2.2f, 1.2f)
        : new Vector3(2.0f, 4.8f, 1.5f);

    /// <summary>
    /// This returns at once and loads nothing, while RagePluginHook requests the model and waits
    /// until the game has loaded it.
    /// </summary>
    public void LoadAndWait()
    {
    }

    public static implicit operator Model(string name) => new(name);
    public static implicit operator Model(uint hash) => new(hash);
    public static bool operator ==(Model a, Model b) => a.Hash == b.Hash;
    public static bool operator !=(Model a, Model b) => a.Hash != b.Hash;
    public bool Equals(Model other) => Hash == other.Hash;
    public override bool Equals(object obj) => obj is Model m && m.Hash == Hash;
    public override int GetHashCode() => (int)Hash;
    public override string ToString() => Name;
}
