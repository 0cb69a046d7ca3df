/*
 * Holds one cached asset entry: a weak reference, an optional strong reference, the last visit
 * time and the resolved full path.
 */
using System;

namespace GarreLor
{
    public class CacheDataInfo
    {
        public WeakReference objWeakRef;    //弱引用
        public System.Object objStrongRef;  //保存一个强引用
        public float lastVisitTime;
        //加载完成后文件所在完整路径
        public string strFullPath;
    }
}
