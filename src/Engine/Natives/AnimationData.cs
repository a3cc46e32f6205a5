using System.Runtime.InteropServices;
using Rage;

namespace PolicingRedefined.Engine.Natives;

/// <summary>
///     Holds data that describes a ped animation.
///     Used to pass information to the natives invoker.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 374)]
internal struct AnimationData
{
    /// <summary>
    ///     Gets or sets the desired playback type.
    ///     Determines what numbered animation to play.
    /// </summary>
    [FieldOffset(0)]
    internal PlaybackType PlaybackType;

    /// <summary>
    ///     Gets or sets the name of the first animation dictionary.
    /// </summary>
    [FieldOffset(8)]
    internal string Dictionary0;

    /// <summary>
    ///     Gets or sets the name of the first animation clip.
    /// </summary>
    [FieldOffset(16)]
    internal string Anim0;

    /// <summary>
    ///     Gets or sets the starting phase of the first animation clip, 0 being the first frame and 1 being the last.
    /// </summary>
    [FieldOffset(24)]
    internal float Phase0;

    /// <summary>
    ///     Gets or sets the playback rate of the first animation clip, 1.0 being equal to real playback speed.
    /// </summary>
    [FieldOffset(32)]
    internal float Rate0;

    /// <summary>
    ///     Gets or sets the weighting of the first animation clip.
    /// </summary>
    [FieldOffset(40)]
    internal float Weight0;

    /// <summary>
    ///     Gets or sets the name of the second animation dictionary.
    /// </summary>
    [FieldOffset(48)]
    internal string Dictionary1;

    /// <summary>
    ///     Gets or sets the name of the second animation clip.
    /// </summary>
    [FieldOffset(56)]
    internal string Anim1;

    /// <summary>
    ///     Gets or sets the starting phase of the second animation clip, 0 being the first frame and 1 being the last.
    /// </summary>
    [FieldOffset(64)]
    internal float Phase1;

    /// <summary>
    ///     Gets or sets the playback rate of the second animation clip, 1.0 being equal to real playback speed.
    /// </summary>
    [FieldOffset(72)]
    internal float Rate1;

    /// <summary>
    ///     Gets or sets the weighting of the second animation clip.
    /// </summary>
    [FieldOffset(80)]
    internal float Weight1;

    /// <summary>
    ///     Gets or sets the name of the third animation dictionary.
    /// </summary>
    [FieldOffset(88)]
    internal string Dictionary2;

    /// <summary>
    ///     Gets or sets the name of the third animation clip.
    /// </summary>
    [FieldOffset(96)]
    internal string Anim2;

    /// <summary>
    ///     Gets or sets the starting phase of the third animation clip, 0 being the first frame and 1 being the last.
    /// </summary>
    [FieldOffset(104)]
    internal float Phase2;

    /// <summary>
    ///     Gets or sets the playback rate of the third animation clip, 1.0 being equal to real playback speed.
    /// </summary>
    [FieldOffset(112)]
    internal float Rate2;

    /// <summary>
    ///     Gets or sets the weighting of the third animation clip.
    /// </summary>
    [FieldOffset(120)]
    internal float Weight2;

    /// <summary>
    ///     Gets or sets the bone mask to apply, effectively prioritizing a certain collection of bones.
    /// </summary>
    [FieldOffset(128)]
    internal AnimationFilter Filter;

    /// <summary>
    ///     Gets or sets the blend-in delta value applied at the start of the animation.
    /// </summary>
    [FieldOffset(136)]
    internal float BlendIn;

    /// <summary>
    ///     Gets or sets the blend-out delta value applied at the end of the animation.
    /// </summary>
    [FieldOffset(144)]
    internal float BlendOut;

    /// <summary>
    ///     Gets or sets the amount of time to play the animation for, -1 to play the whole animation.
    /// </summary>
    [FieldOffset(152)]
    internal int TimeToPlay;

    /// <summary>
    ///     Gets or sets additional animation flags.
    /// </summary>
    [FieldOffset(160)]
    internal AnimationFlags AnimFlags;

    /// <summary>
    ///     Gets or sets additional IK flags.
    /// </summary>
    [FieldOffset(168)]
    internal IkControlFlags IkFlags;

    internal static AnimationData Empty;

    internal static AnimationData Create(
        PlaybackType playbackType = PlaybackType.SingleAnim,
        AnimationFilter filter = AnimationFilter.All,
        float blendIn = 0.125f,
        float blendOut = 0.125f,
        int timeToPlay = -1,
        AnimationFlags flags = AnimationFlags.None,
        IkControlFlags ikFlags = IkControlFlags.None) => new()
    {
        PlaybackType = playbackType,
        Filter = filter,
        BlendIn = blendIn,
        BlendOut = blendOut,
        TimeToPlay = timeToPlay,
        AnimFlags = flags,
        IkFlags = ikFlags
    };
}
