/*
 * Wraps one native synchronized scene for a single ped. The constructor creates the scene and
 * stores the ped. Play then loads the stored dictionary, rewinds the scene and tasks the ped, and
 * can block until the clip ends. Dispose sets a flag that makes later Play calls do nothing.
 */
using PolicingRedefined.Engine.Tasks.Animations;
using Rage;

namespace PolicingRedefined.Engine.Natives;

internal sealed class SynchronizedScene
{
    private readonly int _handle;
    private readonly Ped _ped;
    private string _animDict;
    private string _animName;
    private bool _disposed;

    /// <summary>
    /// Places the scene at the origin with zero rotation, then records the clip to play.
    /// </summary>
    internal SynchronizedScene(Ped ped, string animDict, string animName) : this(ped, Vector3.Zero, Vector3.Zero) =>
        SetAnim(animDict, animName);

    internal SynchronizedScene(Ped ped, Vector3 position, Vector3 rotation)
    {
        _ped = ped;
        _handle = NativeFunctions.CreateSynchronizedScene(position, rotation, 2);
    }

    internal void AttachEntity(Entity entity, int boneIndex) =>
        NativeFunctions.AttachSynchronizedSceneToEntity(_handle, entity, boneIndex);

    internal void SetAnim(string animDict, string animName)
    {
        _animDict = animDict;
        _animName = animName;
    }

    internal void Play(
        float blendIn,
        float blendOut,
        int playbackFlags = 0,
        int ragdollBlockingFlags = 0,
        float moverBlendIn = 1000.0f,
        IkControlFlags ikFlags = IkControlFlags.None,
        bool waitForCompletion = false)
    {
        // Returns early after Dispose or once the ped is gone.
        if (_disposed || !_ped.Exists())
        {
            return;
        }

        // Loads the dictionary first so the clip is available when the ped is tasked.
        GeneralAnimations.LoadDictionary(_animDict, 5000);

        // Rewinds to phase 0 so a replayed scene starts from the beginning.
        NativeFunctions.SetSynchronizedScenePhase(_handle, 0.0f);
        NativeFunctions.TaskSynchronizedScene(_ped, _handle, _animDict, _animName, blendIn, blendOut, playbackFlags,
            ragdollBlockingFlags, moverBlendIn, ikFlags);

        if (!waitForCompletion)
        {
            return;
        }

        // Waits for phase 0.99 rather than 1.0, then clears the ped's tasks so it leaves the
        // scene.
        GameFiber.WaitUntil(() => NativeFunctions.GetSynchronizedScenePhase(_handle) >= 0.99f);
        _ped.Tasks.Clear();
    }

    internal void Dispose()
    {
        _disposed = true;
        NativeFunctions.DetachSynchronizedScene(_handle);
    }
}
