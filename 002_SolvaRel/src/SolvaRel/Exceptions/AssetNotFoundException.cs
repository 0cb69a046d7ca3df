/*
 * An Exception subtype whose constructor only forwards its message to Exception.
 */
using System;

namespace SolvaRel.Exceptions
{
    public class AssetNotFoundException : Exception
    {
        public AssetNotFoundException(string message) : base(message) { }
    }
}
