// Stand-in for LSPDFR's API: the persona (identity) LSPDFR keeps for each ped.
using System;
using Rage;

namespace LSPD_First_Response.Engine.Scripting.Entities;

public class Persona
{
    private static readonly string[] MaleNames = { "James", "Michael", "Robert", "David", "Carlos", "Tyrone", "Kevin", "Brian", "Luis", "Steven", "Marcus", "Daniel" };
    private static readonly string[] FemaleNames = { "Mary", "Jennifer", "Linda", "Maria", "Ashley", "Tanisha", "Karen", "Emily", "Rosa", "Megan", "Nicole", "Sarah" };
    private static readonly string[] Surnames = { "Smith", "Johnson", "Williams", "Garcia", "Brown", "Miller", "Davis", "Rodriguez", "Wilson", "Martinez", "Anderson", "Taylor", "Thomas", "Moore", "Jackson", "Lee" };

    public Persona(string forename, string surname, Gender gender, DateTime birthday)
    {
        Forename = forename;
        Surname = surname;
        Gender = gender;
        Birthday = birthday;
    }

    public string Forename { get; set; }
    public string Surname { get; set; }
    public string FullName => Forename + " " + Surname;
    public Gender Gender { get; set; }
    public DateTime Birthday { get; set; }
    public int Age => (int)((DateTime.Today - Birthday).TotalDays / 365.25);
    public bool Wanted { get; set; }

    // Made from a Random seeded with the ped's handle; CommonDataFramework's stand-in draws the same names the
    // same way, so both records of one ped agree.
    public static Persona FromPed(Ped ped)
    {
        var rnd = new Random((int)(uint)ped.Handle);
        bool male = ped.IsMale;
        string forename = male ? MaleNames[rnd.Next(MaleNames.Length)] : FemaleNames[rnd.Next(FemaleNames.Length)];
        string surname = Surnames[rnd.Next(Surnames.Length)];
        DateTime birthday = DateTime.Today.AddDays(-rnd.Next(18 * 365, 75 * 365));
        return new Persona(forename, surname, male ? Gender.Male : Gender.Female, birthday) { Wanted = rnd.Next(100) < 5 };
    }

    public override string ToString() => FullName;
}
