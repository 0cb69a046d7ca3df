/*
 * Static helpers for loaded scenes: finding a scene's root object named SceneRoot, and making a
 * scene active after checking that it is valid.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

namespace GarreLor
{
    public class SceneMgr
    {
        /// <summary>
        /// 加载的所有场景
        /// </summary>
        public static List<Scene> Scenes;
        /// <summary>
        /// 获取场景根目录
        /// </summary>
        /// <param name="scene">场景</param>
        /// <returns>场景根目录</returns>
        public static GameObject GetSceneRootObj(Scene scene)
        {
            // Returns the first root object named exactly SceneRoot, or null when the scene has no
            // such root or no roots at all.
            GameObject sceneRoot = null;
            for (int i = 0; i < scene.rootCount; i++)
            {
                GameObject go = scene.GetRootGameObjects()[i];
                if (go.name == "SceneRoot")
                {
                    sceneRoot = go;
                    break;
                }
            }
            return sceneRoot;
        }

        /// <summary>
        /// An invalid scene is logged and reported as false, and the active scene is left
        /// unchanged.
        /// </summary>
        public static bool SetSceneActive(Scene scene)
        {
            if (!scene.IsValid())
            {
                Debug.LogError("scene not IsValid !");
                return false;
            }

            //抛光场景创光结果放置
            SceneManager.SetActiveScene(scene);
            return true;
        }
    }

}
