// Stand-in for RagePluginHook's Rage API: props (Rage.Object).
namespace Rage;

public class Object : Entity
{
    public Object(Model model, Vector3 position, float heading) : base(model, position, heading)
    {
    }
}
