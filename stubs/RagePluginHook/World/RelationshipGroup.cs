// Stand-in for RagePluginHook's Rage API: relationship groups and the relationships between them.
namespace Rage;

using System;
using System.Collections.Generic;

public class RelationshipGroup : IEquatable<RelationshipGroup>
{
    private static readonly Dictionary<uint, RelationshipGroup> Groups = new();
    private static readonly Dictionary<(uint, uint), Relationship> Relationships = new();

    public RelationshipGroup(string name) : this(Model.GetHash(name)) => Name = name;

    public RelationshipGroup(uint hash)
    {
        Hash = hash;
        lock (Groups)
        {
            if (Groups.TryGetValue(hash, out RelationshipGroup known)) Name = known.Name;
            else Groups[hash] = this;
        }
    }

    public uint Hash { get; }
    public string Name { get; }

    public static RelationshipGroup Player => new("PLAYER");
    public static RelationshipGroup Cop => new("COP");
    public static RelationshipGroup Medic => new("MEDIC");
    public static RelationshipGroup Fireman => new("FIREMAN");
    public static RelationshipGroup Army => new("ARMY");
    public static RelationshipGroup SecurityGuard => new("SECURITY_GUARD");

    public static bool DoesRelationshipGroupExist(string name)
    {
        // Only groups constructed in this process are known here, while RagePluginHook asks the
        // game, which defines groups such as COP itself.
        lock (Groups) return Groups.ContainsKey(Model.GetHash(name));
    }

    public void SetRelationshipWith(RelationshipGroup other, Relationship relationship)
    {
        lock (Relationships) Relationships[(Hash, other.Hash)] = relationship;
    }

    public Relationship GetRelationshipWith(RelationshipGroup other)
    {
        // A pair with no relationship set gives Companion for the same group and Neutral
        // otherwise, while RagePluginHook reads the game's relationships.
        lock (Relationships) return Relationships.TryGetValue((Hash, other.Hash), out Relationship r) ? r : other.Hash == Hash ? Relationship.Companion : Relationship.Neutral;
    }

    public static implicit operator RelationshipGroup(string name) => new(name);
    public static implicit operator RelationshipGroup(uint hash) => new(hash);
    public static bool operator ==(RelationshipGroup a, RelationshipGroup b) => a?.Hash == b?.Hash;
    public static bool operator !=(RelationshipGroup a, RelationshipGroup b) => !(a == b);
    public bool Equals(RelationshipGroup other) => other is not null && other.Hash == Hash;
    public override bool Equals(object obj) => obj is RelationshipGroup g && g.Hash == Hash;
    public override int GetHashCode() => (int)Hash;
    public override string ToString() => Name ?? $"0x{Hash:X8}";
}
