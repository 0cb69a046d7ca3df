/*
 * Clause joining as an enum: And is 0 and Or is 1.
 */
namespace SolvaRel.Service
{
    public enum Joint
    {
        And = 0,
        Or = 1
    }
}
