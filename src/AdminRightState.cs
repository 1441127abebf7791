/*
 * Enumerates one admin state and two standard-user states.
 */
namespace DownloadManager
{
    public enum AdminRightState
    {
        ARS_ADMIN,
        ARS_STANDARD_USER,
        ARS_STANDARD_USER_NO_UAC
    }
}
