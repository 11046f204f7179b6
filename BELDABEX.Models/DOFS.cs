/*
 * Holds six double components as one value-type record with value equality.
 */
namespace BELDABEX.Models
{
    public record struct DOFS(double U1, double U2, double U3, double R1, double R2, double R3);
}
