/*
 * Loads a prefab synchronously with Resources.Load. The file path is cut down to the part after
 * its Resources folder, without the extension. ResLoaderFinish runs before LoadResource returns,
 * and GetLoaderData stores either the GameObject or an error message.
 */
using UnityEngine;
using UnityEngine.Networking;
using GarreLor;

namespace GarreLor
{
    class UnityGameObjectPrefabLoader : ResLoader
    {
        protected GameObject m_go;

        public UnityGameObjectPrefabLoader()
        {
            resLoaderData = new TABLoaderData<GameObject>();
        }

        public override LoaderResType GetResType()
        {
            return LoaderResType.Prefab;
        }

        protected override void GetLoaderData()
        {
            base.GetLoaderData();
            TABLoaderData<GameObject> goLoaderData = resLoaderData as TABLoaderData<GameObject>;
            if (goLoaderData != null)
            {
                if (m_go != null)
                {
                    goLoaderData.t = m_go;
                    resLoaderData.errorMsg = "";
                }
                else
                {
                    resLoaderData.errorMsg = "m_go is null";
                }
            }
        }

        public override void LoadResource(string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            string loadpath = RemoveResourcespath(path);
            m_go = Resources.Load<GameObject>(loadpath);
            ResLoaderFinish();
        }

        static string RemoveResourcespath(string sPath)
        {
            //获取取后缀名前的名称
            string rPath = sPath;
            // Takes the largest of the four first-match positions, then skips the 11 characters of
            // the separator, Resources, separator marker. For example,
            // Assets/Game/Resources/UI/Panel.prefab gives UI/Panel.prefab. With no match the whole
            // path is kept.
            int index1 = sPath.IndexOf(@"\Resources\");
            int index2 = sPath.IndexOf(@"\Resources/");
            int index3 = sPath.IndexOf(@"/Resources\");
            int index4 = sPath.IndexOf(@"/Resources/");
            int maxIndex = Mathf.Max(index1, index2, index3, index4);
            if (maxIndex >= 0)
            {
                rPath = sPath.Substring(maxIndex + 11);
            }

            string ext = GetFileExtension.GetExtensionName(rPath);
            // Resources.Load expects a path without an extension, so the trailing ext.Length
            // characters are removed.
            if (!string.IsNullOrEmpty(ext)) rPath = rPath.Substring(0, rPath.Length - ext.Length);
            return rPath;
        }
    }
}
