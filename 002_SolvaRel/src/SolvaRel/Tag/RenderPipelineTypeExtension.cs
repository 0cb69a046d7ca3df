/*
 * Turns a render pipeline type into a Flag named after its enum member, and gives null for None.
 */
namespace SolvaRel.Tag
{
    internal static class RenderPipelineTypeExtension
    {
        public static Flag GetFlag(this RenderPipelineType type)
        {
            if(type == RenderPipelineType.None) return null;
            var name = EnumNameCache.Get(type.GetType(), (int)type);
            return Flag.Create(name);
        }
    }
}
