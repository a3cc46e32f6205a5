// Stand-in for CommonDataFramework: the states of documents and driver's licences.
namespace CommonDataFramework.Modules;

public enum EDocumentStatus
{
    None,
    NotValid = None,
    Valid,
    Expired,
    Revoked,
}

public enum ELicenseState
{
    None,
    Unlicensed,
    Valid,
    Expired,
    Suspended,
    Revoked,
}
