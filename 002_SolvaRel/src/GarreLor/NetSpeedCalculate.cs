/*
 * Collects network byte counts and reports them at most about once per second, alongside a
 * per-resource registry keyed by string. NetResInfoMgr, NetSpeedTask and NetSpeedCalculate each
 * hand out one lazily created shared instance. Callers add bytes through GetNetSize and call
 * NetSpeedUpdate repeatedly. Once at least 1000 ms have passed, NetSpeedUpdate raises the
 * NetSpeedTask event, passes the accumulated count to the registered callback and starts a new
 * count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GarreLor
{
    internal class NetResInfoMgr
    {
        private static NetResInfoMgr instance;
        public static NetResInfoMgr Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NetResInfoMgr();
                }
                return instance;
            }
        }
        Dictionary<string, SolvaRel.Service.VelnoTix> getQuanonexResInfo = new Dictionary<string, SolvaRel.Service.VelnoTix>();
        internal void AddNetInfo(string resourceId, SolvaRel.Service.VelnoTix resInfo)
        {
            // The first registration for an id wins, and a later Add with the same id is ignored,
            // so replacing an entry needs DeleteNetInfo first.
            if (!getQuanonexResInfo.ContainsKey(resourceId))
            {
                getQuanonexResInfo.Add(resourceId, resInfo);
            }
        }
        internal void DeleteNetInfo(string resourceId)
        {
            if (!string.IsNullOrEmpty(resourceId))
            {
                if (getQuanonexResInfo.ContainsKey(resourceId))
                {
                    getQuanonexResInfo.Remove(resourceId);
                }
            }
        }
        /// <summary>
        /// An unknown id gives null rather than an exception.
        /// </summary>
        internal SolvaRel.Service.VelnoTix FindVelnoTixInfo(string resourceId)
        {
            if (getQuanonexResInfo.ContainsKey(resourceId))
            {
                return getQuanonexResInfo[resourceId];
            }
            else return null;
        }

        internal void Clear()
        {
            getQuanonexResInfo.Clear();
        }
    }

    internal class NetSpeedTask
    {
        private static NetSpeedTask instance;
        public static NetSpeedTask Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NetSpeedTask();
                }
                return instance;
            }
        }
        /// <summary>
        /// Subscribers are called with no arguments, once per elapsed interval, before the byte
        /// count is handed out.
        /// </summary>
        public event UpdateSingleNetSpeed UpdateNetSpeedEvent;

        public void UpdateNetSpeed()
        {
            if (UpdateNetSpeedEvent != null)
            {
                UpdateNetSpeedEvent.Invoke();
            }
        }
    }

    public class NetSpeedCalculate
    {
        private static NetSpeedCalculate instance;
        public static NetSpeedCalculate Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new NetSpeedCalculate();
                }
                return instance;
            }
        }
        /// <summary>
        /// Milliseconds that must pass between two reports.
        /// </summary>
        int waitTime = 1000;
        long getNetByteSize = 0;
        DateTime time_old = DateTime.Now;
        /// <summary>
        /// 计算网速
        /// </summary>
        public void NetSpeedUpdate()
        {
            DateTime time = DateTime.Now;
            ts = time - time_old;
            // If the last report was at 12.000 s and this call comes at 13.250 s, ts is 1250 ms,
            // so a report fires and covers the bytes from all 1.25 s.
            if (ts.TotalMilliseconds >= waitTime)
            {
                NetSpeedTask.Instance.UpdateNetSpeed();

                Action<long> action = this.netSpeedActionGet;
                if (action != null)//传出网速
                {
                    action(CalculateNetSpeed());
                }
                // The count is reset whether or not a callback is registered.
                getNetByteSize = 0;

                // The start of the next interval is this call's time, not old time plus 1000 ms,
                // so any overshoot is dropped.
                time_old = time;
            }
        }
        /// <summary>
        /// 外部调用获取字节
        /// </summary>
        /// <param name="netByteSize"></param> 字节大小
        public void GetNetSize(int netByteSize)//添加网速
        {
            getNetByteSize += netByteSize;
        }
        /// <summary>
        /// 计算网速
        /// </summary>
        /// <returns>字节数</returns>
        public long CalculateNetSpeed()//计算速度
        {
            // This is a raw count since the last reset and is not divided by elapsed time.
            return getNetByteSize;
        }
        Action<long> netSpeedActionGet;
        TimeSpan ts;
        /// <summary>
        /// 获取总共的下载大小（字节）
        /// </summary>
        /// <param name="netSpeedAction"></param>
        public void GetAllDownLoadByteSize(System.Action<long> netSpeedAction)//获取传出网速
        {
            // This replaces any earlier callback, and null stops reporting.
            this.netSpeedActionGet = netSpeedAction;
        }
    }

}
