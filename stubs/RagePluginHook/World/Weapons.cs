// Stand-in for RagePluginHook's Rage API: weapons, ped inventories and the weapon a ped holds.
namespace Rage;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public readonly struct WeaponAsset : IEquatable<WeaponAsset>
{
    public WeaponAsset(uint hash) => Hash = hash;

    private static readonly Dictionary<uint, string> Names = new();

    public WeaponAsset(string name)
    {
        Hash = Model.GetHash(name);
        lock (Names) Names[Hash] = name.ToUpperInvariant();
    }

    public uint Hash { get; }
    public bool IsValid => Hash != 0;
    public static implicit operator WeaponAsset(string name) => new(name);
    public static implicit operator WeaponAsset(uint hash) => new(hash);
    public static implicit operator WeaponAsset(WeaponHash hash) => new((uint)hash);
    public static bool operator ==(WeaponAsset a, WeaponAsset b) => a.Hash == b.Hash;
    public static bool operator !=(WeaponAsset a, WeaponAsset b) => a.Hash != b.Hash;
    public bool Equals(WeaponAsset other) => Hash == other.Hash;
    public override bool Equals(object obj) => obj is WeaponAsset w && w.Hash == Hash;
    public override int GetHashCode() => (int)Hash;
    public override string ToString()
    {
        lock (Names) return Names.TryGetValue(Hash, out string name) ? name : $"0x{Hash:X8}";
    }
}

public class WeaponDescriptor
{
    public WeaponDescriptor(WeaponAsset asset) => Asset = asset;

    public WeaponAsset Asset { get; }
    public WeaponHash Hash => (WeaponHash)Asset.Hash;
    public short Ammo { get; set; }
    public List<string> Components { get; } = new();

    public static implicit operator WeaponDescriptor(WeaponHash hash) => new(hash);
}

public class WeaponDescriptorCollection : IEnumerable<WeaponDescriptor>
{
    private readonly List<WeaponDescriptor> _weapons = new();
    private readonly PedInventory _inventory;

    internal WeaponDescriptorCollection(PedInventory inventory) => _inventory = inventory;

    public int Count => _weapons.Count;
    public WeaponDescriptor this[int index] => _weapons[index];
    public WeaponDescriptor this[WeaponAsset asset] => _weapons.Find(w => w.Asset == asset);

    public bool Contains(WeaponAsset asset) => _weapons.Exists(w => w.Asset == asset);

    internal void Add(WeaponDescriptor weapon) => _weapons.Add(weapon);

    public void Remove(WeaponAsset asset)
    {
        _weapons.RemoveAll(w => w.Asset == asset);
        if (_inventory.EquippedWeapon?.Asset == asset) _inventory.EquippedWeapon = null;
    }

    public void Clear()
    {
        _weapons.Clear();
        _inventory.EquippedWeapon = null;
    }

    public IEnumerator<WeaponDescriptor> GetEnumerator() => _weapons.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}

/// <summary>The weapon entity a ped holds in its hand.</summary>
public class Weapon : Object
{
    internal Weapon(WeaponAsset asset, Ped holder) : base(new Model(asset.Hash), holder.Position, holder.Heading)
    {
        Asset = asset;
        // The weapon is pinned at a fixed offset from the holder, whereas in the game it is held
        // in the ped's hand.
        AttachTo(holder, 0, new Vector3(0.25f, 0.2f, 0f), default);
    }

    public WeaponAsset Asset { get; }
}

public class PedInventory
{
    private static readonly uint Unarmed = Model.GetHash("weapon_unarmed");
    private readonly Ped _ped;
    private WeaponDescriptor _equipped;
    private Weapon _equippedObject;

    internal PedInventory(Ped ped)
    {
        _ped = ped;
        Weapons = new WeaponDescriptorCollection(this);
    }

    public WeaponDescriptorCollection Weapons { get; }

    /// <summary>The weapon in hand; null when unarmed. Setting one the ped lacks gives it first.</summary>
    public WeaponDescriptor EquippedWeapon
    {
        get => _equipped;
        set
        {
            if (value == null || value.Asset.Hash == Unarmed)
            {
                _equipped = null;
            }
            else
            {
                if (!Weapons.Contains(value.Asset)) Weapons.Add(value);
                _equipped = Weapons[value.Asset];
            }
            if (_equippedObject != null && (_equipped == null || _equippedObject.Asset != _equipped.Asset))
            {
                _equippedObject.Delete();
                _equippedObject = null;
            }
        }
    }

    public Weapon EquippedWeaponObject
    {
        get
        {
            if (_equipped == null || !_ped.IsValid()) return null;
            if (_equippedObject == null || !_equippedObject.IsValid()) _equippedObject = new Weapon(_equipped.Asset, _ped);
            return _equippedObject;
        }
    }

    public WeaponDescriptor GiveNewWeapon(WeaponAsset asset, short ammo, bool equipNow)
    {
        WeaponDescriptor weapon = null;
        if (asset.Hash != Unarmed)
        {
            weapon = Weapons[asset];
            if (weapon == null)
            {
                weapon = new WeaponDescriptor(asset);
                Weapons.Add(weapon);
            }
            weapon.Ammo = ammo < 0 ? short.MaxValue : (short)Math.Min(short.MaxValue, weapon.Ammo + ammo);
        }
        if (equipNow) EquippedWeapon = weapon;
        return weapon;
    }

    public void AddComponentToWeapon(WeaponAsset asset, string componentName) => Weapons[asset]?.Components.Add(componentName);
}
