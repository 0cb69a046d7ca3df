/*
 * Each status is one bit, so states combine by bitwise OR. ALL is 127, the sum 1 + 2 + 4 + 8 + 16
 * + 32 + 64 of all seven bits.
 */
using System;
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    /// <summary>
    /// 资源库资源生命周期状态列表
    /// </summary>
    [Flags]
    [Preserve]
    public enum ResLifeCycleStatus
    {
        AUDIT_WAITING = 1,
        FIRST_AUDIT_PASS = 2,
        FIRST_AUDIT_REJECT = 4,
        SECOND_AUDIT_PASS = 8,
        SECOND_AUDIT_REJECT = 16,
        ONLINE = 32,
        OFFLINE = 64,
        ALL = 127
    }
}
