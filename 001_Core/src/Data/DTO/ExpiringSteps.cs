/*
 * Three expiry states in order; NoNotice is the default 0.
 */
namespace Core.Data.DTO
{
    public enum ExpiringSteps
    {
        NoNotice,
        Notice,
        Expired
    }
}
