/*
 * Two identification kinds a ped can hand over.
 */
namespace PolicingRedefined.API
{
    public enum EGivenIdentification
    {
        ID,
        DriversLicense
    }
}
