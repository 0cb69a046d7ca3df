/*
 * Holds process-wide tenant credentials and per-resource repository overrides in one lazily
 * created instance. SetTenantInfo can replace tenantInfo wholesale, or SetAKkeySKkey can fill its
 * credential fields from a preset repository. GetTenantInfo hands out the stored reference, so
 * later field writes are visible to every holder.
 */
using SolvaRel.Service;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarreLor
{
    internal class TenantInfoMgr
    {
        static TenantInfoMgr instance = null;
        internal static TenantInfoMgr Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TenantInfoMgr();
                }
                return instance;
            }
        }

        internal TenantInfoData tenantInfo = new TenantInfoData();

        /// <summary>
        /// Repositories set by ResFactory.SetResRepo, by resource id; the models take their tenant and
        /// container from here in place of the environment's.
        /// </summary>
        internal Dictionary<string, QUANONEXRepo> resRepos = new Dictionary<string, QUANONEXRepo>();

        /// <summary>
        /// The repository that ResFactory.SetResRepo set for this resource id, else null.
        /// </summary>
        internal QUANONEXRepo GetResRepo(string resourceId)
        {
            // The null check short-circuits before TryGetValue, which would throw on a null key.
            return resourceId != null && resRepos.TryGetValue(resourceId, out var repo) ? repo : null;
        }

        internal void SetTenantInfo(TenantInfoData data)
        {
            // The caller's object itself is stored, so a later SetMaterialRepo writes into that
            // same object.
            tenantInfo = data;
        }

        internal TenantInfoData GetTenantInfo()
        {
            return tenantInfo;
        }

        internal void SetAKkeySKkey(string AkSkKey)
        {
            // Only "2" and "1" pick a preset; any other value, such as "3" or "", leaves
            // tenantInfo unchanged and logs two errors. A null argument throws here, because
            // CompareTo is called on it.
            if (AkSkKey.CompareTo("2") == 0)
            {
                SetMaterialRepo(QUANONEXRepo.BetaMaterialRepo);
            }
            else if (AkSkKey.CompareTo("1") == 0)
            {
                SetMaterialRepo(QUANONEXRepo.ReleaseMaterialRepo);
            }
            else
            {
                MyDebug.Log("配置文件(ResManagerConfig)中的AkSkMark，“1”代表NDR的正式环境（海外环境）的AK_SK，“2”代表测试测试环境的AK_SK. 其他的值:" , LogType.Error);
                MyDebug.Log("请调用SetAKSK(string TenantID, string AK, string SK) 接口设置你自己的租户信息，AK/SK信息。" , LogType.Error);
            }
        }

        private void SetMaterialRepo(QUANONEXRepo materialRepo)
        {
            // Only the tenant id and the two key fields are overwritten; all other TenantInfoData
            // fields keep their earlier values.
            this.tenantInfo.tenant_id = materialRepo.Tenant;
            this.tenantInfo.AK_Key = materialRepo.AccessKey;
            this.tenantInfo.SK_Key = materialRepo.SecretKey;
        }
    }
}
