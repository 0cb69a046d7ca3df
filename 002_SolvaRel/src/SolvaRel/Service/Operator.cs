/*
 * Match kinds: Equal is 0 and Like is 1.
 */
namespace SolvaRel.Service
{
    public enum Operator
    {
        Equal = 0,
        Like = 1
    }
}
