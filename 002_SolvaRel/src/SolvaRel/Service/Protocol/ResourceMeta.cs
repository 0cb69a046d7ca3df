/*
 * A ResourceInfoData under its own name, adding no members.
 */
using SolvaRel.Service.ResponseBody;
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    [Preserve]
    public class ResourceMeta : ResourceInfoData
    {
    }
}
