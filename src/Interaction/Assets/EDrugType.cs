using System;
using PolicingRedefined.Engine.Utility.Helpers;

namespace PolicingRedefined.Interaction.Assets;

/// <summary>
///     Drugs a ped can be on or a drug item can hold; several can be combined.
/// </summary>
[Flags]
public enum EDrugType
{
    None = 0,

    // Opioids
    Morphine = 1 << 0,
    Heroin = 1 << 1,
    Codeine = 1 << 2,
    Oxycodone = 1 << 3,
    Hydrocodone = 1 << 4,
    Fentanyl = 1 << 5,

    // Hallucinogens
    PCP = 1 << 6,
    LSD = 1 << 7,
    Mescaline = 1 << 8,
    Psilocybin = 1 << 9,
    Cannabis = 1 << 10,

    // Amphetamines
    Adderall = 1 << 11,
    Concerta = 1 << 12,
    Ritalin = 1 << 13,
    Methamphetamine = 1 << 14,
    Vyvanse = 1 << 15,
    Cocaine = 1 << 16,

    // Antipsychotics
    Risperdal = 1 << 17,
    Seroquel = 1 << 18,
    Abilify = 1 << 19,
    Clozapine = 1 << 20
}

internal static class EDrugTypeExtensions
{
    /// <summary>
    ///     The single drugs set in <paramref name="drugType"/>.
    /// </summary>
    internal static EDrugType[] GetFlags(this EDrugType drugType, bool includeZeroFlag = false) =>
        EnumHelper.GetFlags(drugType, includeZeroFlag);
}
