/*
 * Contract for models that carry a settable Chance value.
 */
namespace PolicingRedefined.Backup.Customization.Models
{
    internal interface IRandomizable
    {
        int Chance { get; set; }
    }
}
