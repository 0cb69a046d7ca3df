/*
 * Lower-case string tokens for joining filter clauses, matching the member names of the Joint
 * enum.
 */
namespace SolvaRel.Service
{
    public static class FilterJoint
    {
        public const string And = "and";
        public const string Or = "or";
    }
}
