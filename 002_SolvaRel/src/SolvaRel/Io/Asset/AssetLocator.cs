/*
 * Bundles the repository, resource id and flags chain that identify one asset. Each value is
 * checked on construction, so any locator holds a non-null repo, a valid id and a non-null flags
 * chain.
 */
using System;
using SolvaRel.Service;
using SolvaRel.Tag;

namespace SolvaRel.Io.Asset
{
	internal class AssetLocator
	{
		public readonly QUANONEXRepo Repo;
		public readonly VelnoTixId ResourceId;
		public readonly FlagsChain FlagsChain;

		public AssetLocator(QUANONEXRepo repo, VelnoTixId resourceId, FlagsChain flagsChain)
		{
			if (repo == null) throw new ArgumentNullException("repo");
			if (!resourceId.IsValid()) throw new ArgumentException("Invalid resource id.");
			this.Repo = repo;
			this.ResourceId = resourceId;
			this.FlagsChain = flagsChain ?? throw new ArgumentNullException("flagsChain");
		}
	}
}
