/*
 * Holds the speed, driving flags and siren state used for a response, with one shared, immutable
 * preset per response code that GetBasedOnCode selects.
 */
using PolicingRedefined.Engine.Utility.Extensions;
using static Rage.MathHelper;

namespace PolicingRedefined.Backup.Entities.BackupTasks;

internal readonly struct RespondToData
{
    internal const int Code1DrivingFlags = 36178091;
    internal const int Code2DrivingFlags = 36440124;
    internal const int Code3DrivingFlags = 36440892;
    internal readonly float Speed;
    internal readonly int Flags;
    internal readonly ESirenState SirenState;
    

    private RespondToData(float speed, int flags, ESirenState sirenState)
    {
        Speed = speed;
        Flags = flags;
        SirenState = sirenState;
    }

    /// <summary>
    /// Only Code2 and Code3 have their own arms; Code1 and any other value fall back to the Code1
    /// preset.
    /// </summary>
    internal static RespondToData GetBasedOnCode(EBackupResponseCode responseCode) => responseCode switch
    {
        EBackupResponseCode.Code2 => Code2Response,
        EBackupResponseCode.Code3 => Code3Response,
        _ => Code1Response,
    };

    /// <summary>
    /// Speed is stored in metres per second: 40 mph becomes about 17.9 m/s here and in Code2, and
    /// Code3's 60 mph becomes about 26.8 m/s.
    /// </summary>
    internal static readonly RespondToData Code1Response = new(
        ConvertMilesPerHourToMetersPerSecond(40f)
        , Code1DrivingFlags
        , ESirenState.Off
    );
    internal static readonly RespondToData Code2Response = new(
        ConvertMilesPerHourToMetersPerSecond(40f)
        , Code2DrivingFlags
        , ESirenState.OnlyLights
    );
    internal static readonly RespondToData Code3Response = new(
        ConvertMilesPerHourToMetersPerSecond(60f)
        , Code3DrivingFlags
        , ESirenState.On
    );
}
