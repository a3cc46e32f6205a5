// Stand-in for LSPDFR's API: the gender of a persona.
namespace LSPD_First_Response;

public enum Gender
{
    Male,
    Female,
}
