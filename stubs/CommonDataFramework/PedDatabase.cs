// Stand-in for CommonDataFramework: one ped record per ped, made when first asked for and then kept.
using System;
using System.Collections.Generic;
using System.Linq;
using CommonDataFramework.API;
using Rage;

namespace CommonDataFramework.Modules.PedDatabase;

public enum EGender
{
    Male,
    Female,
}

public enum EWeaponPermitType
{
    None,
    CCW,
    FFL,
}

public class Permit
{
    public EDocumentStatus Status { get; set; }
    public DateTime ExpirationDate { get; set; }
}

public class WeaponPermit : Permit
{
    public EWeaponPermitType PermitType { get; set; }
}

public class PedRuntimeInfo
{
    public bool IsCop { get; set; }
}

public class PedData
{
    private static readonly string[] MaleNames = { "James", "Michael", "Robert", "David", "Carlos", "Tyrone", "Kevin", "Brian", "Luis", "Steven", "Marcus", "Daniel" };
    private static readonly string[] FemaleNames = { "Mary", "Jennifer", "Linda", "Maria", "Ashley", "Tanisha", "Karen", "Emily", "Rosa", "Megan", "Nicole", "Sarah" };
    private static readonly string[] Surnames = { "Smith", "Johnson", "Williams", "Garcia", "Brown", "Miller", "Davis", "Rodriguez", "Wilson", "Martinez", "Anderson", "Taylor", "Thomas", "Moore", "Jackson", "Lee" };
    private static readonly string[] Streets = { "Grove Street", "Forum Drive", "Vespucci Boulevard", "Alta Street", "Mirror Park Boulevard", "Paleto Boulevard", "Algonquin Boulevard", "Joshua Road", "Innocence Boulevard", "Hawick Avenue" };
    private static readonly string[] Advisories = { "Subject is known to resist arrest.", "Subject may be armed.", "Subject has prior drug offences." };

    // A record for a ped of the world: the same Random seed and first draws as LSPDFR's persona, so names agree.
    public PedData(Ped holder)
        : this(holder, new Random((int)(uint)holder.Handle), holder.IsMale)
    {
        string model = (holder.Model.Name ?? "").ToLowerInvariant();
        RuntimeInfo.IsCop = model.Contains("cop") || model.Contains("sheriff") || model.Contains("swat") || model.Contains("ranger");
    }

    internal PedData(Ped holder, Random rnd, bool male)
    {
        Holder = holder;
        Firstname = male ? MaleNames[rnd.Next(MaleNames.Length)] : FemaleNames[rnd.Next(FemaleNames.Length)];
        Lastname = Surnames[rnd.Next(Surnames.Length)];
        Birthday = DateTime.Today.AddDays(-rnd.Next(18 * 365, 75 * 365));
        Wanted = rnd.Next(100) < 5;
        Gender = male ? EGender.Male : EGender.Female;
        Address = $"{rnd.Next(100, 9999)} {Streets[rnd.Next(Streets.Length)]}";

        int roll = rnd.Next(100);
        DriversLicenseState = roll < 75 ? ELicenseState.Valid : roll < 83 ? ELicenseState.Expired :
            roll < 90 ? ELicenseState.Suspended : roll < 93 ? ELicenseState.Revoked : ELicenseState.None;
        DriversLicenseExpiration = DriversLicenseState switch
        {
            ELicenseState.None => DateTime.MinValue,
            ELicenseState.Expired => DateTime.Today.AddDays(-rnd.Next(1, 700)),
            _ => DateTime.Today.AddDays(rnd.Next(30, 1800)),
        };

        Citations = rnd.Next(100) < 30 ? rnd.Next(1, 5) : 0;
        TimesStopped = Citations + (rnd.Next(100) < 40 ? rnd.Next(1, 4) : 0);
        IsOnParole = rnd.Next(100) < 4;
        IsOnProbation = !IsOnParole && rnd.Next(100) < 6;
        AdvisoryText = rnd.Next(100) < 5 ? Advisories[rnd.Next(Advisories.Length)] : null;

        FillPermit(WeaponPermit, rnd, 15);
        if (WeaponPermit.Status != EDocumentStatus.None)
            WeaponPermit.PermitType = rnd.Next(100) < 80 ? EWeaponPermitType.CCW : EWeaponPermitType.FFL;
        FillPermit(HuntingPermit, rnd, 10);
        FillPermit(FishingPermit, rnd, 15);
    }

    private static void FillPermit(Permit permit, Random rnd, int chance)
    {
        if (rnd.Next(100) >= chance) return;
        int roll = rnd.Next(100);
        permit.Status = roll < 80 ? EDocumentStatus.Valid : roll < 92 ? EDocumentStatus.Expired : EDocumentStatus.Revoked;
        permit.ExpirationDate = permit.Status == EDocumentStatus.Expired
            ? DateTime.Today.AddDays(-rnd.Next(1, 500))
            : DateTime.Today.AddDays(rnd.Next(30, 1100));
    }

    public Ped Holder { get; }
    public string Firstname { get; set; }
    public string Lastname { get; set; }
    public string FullName => Firstname + " " + Lastname;
    public DateTime Birthday { get; set; }
    public int Age => (int)((DateTime.Today - Birthday).TotalDays / 365.25);
    public EGender Gender { get; set; }
    public string Address { get; set; }
    public ELicenseState DriversLicenseState { get; set; }
    public DateTime DriversLicenseExpiration { get; set; }
    public int Citations { get; set; }
    public int TimesStopped { get; set; }
    public bool Wanted { get; set; }
    public string AdvisoryText { get; set; }
    public bool IsOnParole { get; set; }
    public bool IsOnProbation { get; set; }
    public WeaponPermit WeaponPermit { get; } = new();
    public Permit HuntingPermit { get; } = new();
    public Permit FishingPermit { get; } = new();
    public PedRuntimeInfo RuntimeInfo { get; } = new();

    public override string ToString() => FullName;
}

public static class PedDataController
{
    private static readonly Dictionary<Ped, PedData> Records = new();

    // The record of a ped (made on first request); null for a ped that doesn't exist.
    public static PedData GetPedData(this Ped ped)
    {
        RemoveStaleRecords();
        if (ped is null || !ped.Exists()) return null;
        if (!Records.TryGetValue(ped, out PedData data))
            Records[ped] = data = new PedData(ped);
        return data;
    }

    // Drops the records of peds that no longer exist, raising CDFEvents.OnPedDataRemoved for each.
    private static void RemoveStaleRecords()
    {
        foreach (KeyValuePair<Ped, PedData> stale in Records.Where(r => r.Key is null || !r.Key.Exists()).ToList())
        {
            Records.Remove(stale.Key);
            CDFEvents.RaisePedDataRemoved(stale.Key, stale.Value);
        }
    }
}
