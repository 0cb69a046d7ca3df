/*
 * Lower-case operator tokens for filter expressions: equality, pattern matching, set membership
 * and ordered comparisons. Because they are const, their values are inlined into calling code at
 * compile time.
 */
namespace SolvaRel.Service
{
    public static class FilterOperator
    {
        public const string EQ = "eq";
        public const string NE = "ne";
        public const string Match = "match";
        public const string Like = "like";
        public const string IN = "in";
        public const string NIN = "nin";
        public const string LT = "lt";
        public const string LE = "le";
        public const string GT = "gt";
        public const string GE = "ge";
    }
}
