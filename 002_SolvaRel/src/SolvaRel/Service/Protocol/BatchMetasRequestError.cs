/*
 * One failed id from a batch detail reply, with its error text.
 */
using System;

namespace SolvaRel.Service.Protocol
{
    [Serializable]
    class BatchMetasRequestError
    {
        public string error = string.Empty;
        public string resource_id = string.Empty;
    }
}
