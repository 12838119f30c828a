/*
 * Eight damage positions numbered from 1, so 0 matches no member.
 */
namespace Core.Data.DTO
{
    public enum DamageMarkers
    {
        Front = 1,
        FrontBumper = 2,
        StartUpper = 3,
        StartLower = 4,
        Back = 5,
        BackBumper = 6,
        EndUpper = 7,
        EndLower = 8
    }
}
