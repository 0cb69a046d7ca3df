/*
 * Bit flags that select metadata parts. Combine them with |; for example, Ti | Tag is 5.
 */
using System;
using SolvaRel.Json;
using SolvaRel.Service.Query;

namespace SolvaRel.Service.Protocol
{
    [Flags]
    public enum MetaInclude
    {
        None = 0,
        Ti = 1,
        Cp = 2,
        Tag = 4,
        St = 8,
        Act = 16,
        RC_Cp = 32
    }
}
