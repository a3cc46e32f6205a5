// Stand-in for LSPDFR's API: world zones and their counties, the zone being the nearest of a few known zone centres.
using Rage;

namespace LSPD_First_Response.Engine.Scripting;

public enum EWorldZoneCounty
{
    LosSantos,
    LosSantosCounty,
    BlaineCounty,
    NorthYankton,
    CayoPerico,
    Zancudo,
}

public sealed class WorldZone
{
    // Game name, real name, rough centre and county of some of the game's zones.
    private static readonly (string GameName, string RealAreaName, float X, float Y, EWorldZoneCounty County)[] Zones =
    {
        ("DOWNT", "Downtown", 200f, -800f, EWorldZoneCounty.LosSantos),
        ("VINE", "Vinewood", 300f, 200f, EWorldZoneCounty.LosSantos),
        ("ROCKF", "Rockford Hills", -800f, -150f, EWorldZoneCounty.LosSantos),
        ("VESP", "Vespucci", -1100f, -1300f, EWorldZoneCounty.LosSantos),
        ("DAVIS", "Davis", 100f, -1700f, EWorldZoneCounty.LosSantos),
        ("MIRR", "Mirror Park", 1100f, -550f, EWorldZoneCounty.LosSantos),
        ("AIRP", "Los Santos International Airport", -1050f, -2700f, EWorldZoneCounty.LosSantos),
        ("CHU", "Chumash", -3200f, 1000f, EWorldZoneCounty.LosSantosCounty),
        ("TONGVAH", "Tongva Hills", -1800f, 1800f, EWorldZoneCounty.LosSantosCounty),
        ("PALHIGH", "Palomino Highlands", 2200f, -800f, EWorldZoneCounty.LosSantosCounty),
        ("HARMO", "Harmony", 600f, 2700f, EWorldZoneCounty.BlaineCounty),
        ("SANDY", "Sandy Shores", 1800f, 3700f, EWorldZoneCounty.BlaineCounty),
        ("GRAPES", "Grapeseed", 1800f, 4800f, EWorldZoneCounty.BlaineCounty),
        ("MTCHIL", "Mount Chiliad", 500f, 5600f, EWorldZoneCounty.BlaineCounty),
        ("PALETO", "Paleto Bay", -200f, 6400f, EWorldZoneCounty.BlaineCounty),
        ("ARMYB", "Fort Zancudo", -2300f, 3100f, EWorldZoneCounty.Zancudo),
        ("PROL", "North Yankton", 3400f, -4800f, EWorldZoneCounty.NorthYankton),
        ("ISHEIST", "Cayo Perico", 4900f, -5200f, EWorldZoneCounty.CayoPerico),
    };

    private WorldZone(string gameName, string realAreaName, EWorldZoneCounty county)
    {
        GameName = gameName;
        RealAreaName = realAreaName;
        County = county;
    }

    public string GameName { get; }
    public string RealAreaName { get; }
    public EWorldZoneCounty County { get; }

    /// <summary>
    /// In this stub the zone is the nearest listed centre by X and Y alone, so any position, even
    /// far from all of them, gets one of these zones; LSPDFR uses the game's own zone at the
    /// position.
    /// </summary>
    public static WorldZone FromPosition(Vector3 position)
    {
        var nearest = Zones[0];
        float best = float.MaxValue;
        foreach (var zone in Zones)
        {
            float dx = zone.X - position.X, dy = zone.Y - position.Y;
            float distance = dx * dx + dy * dy;
            if (distance < best)
            {
                best = distance;
                nearest = zone;
            }
        }
        return new WorldZone(nearest.GameName, nearest.RealAreaName, nearest.County);
    }

    public override string ToString() => RealAreaName;
}
