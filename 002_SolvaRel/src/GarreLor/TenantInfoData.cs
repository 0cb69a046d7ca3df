namespace GarreLor
{
    /// <summary>
    /// Tenant identity together with the key pair used for server authentication.
    /// </summary>
    internal class TenantInfoData
    {
        /// <summary>
        /// 租户ID
        /// </summary>
        internal string tenant_id;
        /// <summary>
        /// 验证服务器分配的spacename
        /// </summary>
        internal string AK_Key;
        /// <summary>
        /// 验证服务器分配的username
        /// </summary>
        internal string SK_Key;

        /// <summary>
        /// 默认
        /// </summary>
        internal TenantInfoData()
        {

        }

        /// <summary>
        /// 初始化
        /// </summary>
        internal TenantInfoData(string tenantId,string AKkey,string SKkey)
        {
            tenant_id = tenantId;
            AK_Key = AKkey;
            SK_Key = SKkey;
        }
    }
}
