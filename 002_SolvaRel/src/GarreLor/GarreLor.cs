/*
 * Declares the shared vocabulary of a resource download, cache and load layer: callback delegates
 * that report the results of asynchronous work, small interfaces for tasks and loaders, and enums
 * for styles, sizes, statuses and error codes. No member here holds logic or state. Every type
 * only fixes signatures and numeric values that other code passes around. Several delegates take
 * an errMsg string beside the result, so a caller gets the outcome and the failure text in one
 * call.
 */
using System;
using System.Collections.Generic;

namespace GarreLor
{
    #region 枚举，类，回调声明定义

    public delegate void ImportResFinish(List<BasicModel> listModels, string errMsg);

    public delegate void ImportCacheFinish(List<string> listGuids, string errMsg);

    public delegate void GetListFilesFinished(bool infos);

    public delegate void GetFileFinished(DownloadData info);

    public delegate void GetFilesFinished(List<DownloadData> infos);

    public delegate void GetDataFinished(ContinueDatas dataInfo);

    public delegate void GetFileBytesFinished(FilesByteSize fileBytes);

    public delegate void GetLogoFinished(DownLoadLogoData infodata);

    public delegate void GetLogosFinished(List<DownLoadLogoData> infodatas);

    public delegate void GetProgressIsSuccess(bool bSuccess);

    public delegate void ExportCacheFinish(List<string> listGuids, string errMsg);

    public delegate void ExportCacheFinishs(List<BasicModel> listGuids, string errMsg);

    public delegate void GetInfoFinish(DataInfo data);

    public delegate void AddLocalResourcesFinish(Dictionary<string, string> dicFiles, string errMsg);

    public delegate void AddLocalResourcesFinishs(Dictionary<string, BasicModel> dicFiles, string errMsg);

    public delegate void CheckResExistFinish(bool bExist);

    public delegate void CheckResNeedUpdateFinish(bool bNeedt);

    public delegate void DelegateLoadFinished(ResLoaderData baseResLoaderFinish);

    public delegate void LocalResourcesInfoAddFinishs(List<LocalResInfo> listLocalResInfo, string errMsg);

    internal delegate void GetCheckedFilesFinish(List<LocalResInfo> dicHasFils, List<LocalResInfo> dicTaskFiles,
        string errMsg);

    internal delegate void CopyCallBack(CopyFileParam param);

    internal delegate void GetMd5Finish(string md5code);

    /// <summary>
    /// Unlike the other delegates, DownloadProgress, DownloadSpeed and LoadProgress return a value,
    /// so they work as pollable getters: a holder calls them to read the current progress or speed
    /// instead of being notified.
    /// </summary>
    public delegate double DownloadProgress();

    public delegate void UpdateSingleNetSpeed();

    public delegate long DownloadSpeed();

    public delegate void LoadAssetsFinish(List<ResLoaderData> datas);

    public delegate float LoadProgress();

    public interface IEditorTask
    {
        void DoTask();
    }

    /// <summary>
    /// IResLoader pairs a type tag with a loader. GetResType lets a caller choose the loader for a
    /// LoaderResType, and LoadResource reports through DelegateLoadFinished instead of returning a
    /// value.
    /// </summary>
    internal interface IResLoader
    {
        LoaderResType GetResType();

        void LoadResource(string path, DelegateLoadFinished dgLoadFinished);
    }

    /// <summary>
    /// A plain value type holding two host strings; each copy is independent, and in a default
    /// instance both fields are null.
    /// </summary>
    public struct AddressHost
    {
        public string ndrhost;
        public string cshost;
    }

    /// <summary>
    /// None takes 0, so each LOD level is its index plus one; for example, LOD3 casts to 4.
    /// </summary>
    public enum LODValue
    {
        None = 0,
        LOD0 = 1,
        LOD1 = 2,
        LOD2 = 3,
        LOD3 = 4,
        LOD4 = 5
    }

    /// <summary>
    /// Values run explicitly from 0 to 17. ResourceStyle uses the same numbering by position, so a
    /// cast between the two keeps the member name for every value up to 17.
    /// </summary>
    public enum ResStyle
    {
        NONE = 0,
        TwiceElement = 1,
        Pixar = 2,
        InkPaintingStyle = 3,
        Poto = 4,
        Realistic = 5,
        Realistic2019 = 6,
        Caricature = 7,
        WaterColour = 8,
        OilPainting = 9,
        Sketch = 10,
        BlackAndWhitePrints = 11,
        Inkpainting = 12,
        AmericanNostalgia = 13,
        QHandDrawn = 14,
        RealisticLOD0 = 15,
        NewTwiceElement = 16,
        NewPixar = 17
    }

    public enum ImageSize
    {
        None = 0,
        Size80 = 1,
        Size120 = 2,
        Size160 = 3,
        Size240 = 4,
        Size320 = 5,
        Size480 = 6,
        Size640 = 7,
        Size960 = 8,
        Size1080 = 9,
        Size1200 = 10
    }

    public enum ResDownloadStatus
    {
        UnKnow = 0,
        Request = 1,
        Stop = 2,
        Pause = 3,
        Continue = 4,
        Success = 5,
        Failded = 6
    }

    public enum CameraPos
    {
        NONE = 0,
        Camera0 = 1,
        Camera1 = 2,
        Camera2 = 3
    }

    public enum LoaderResType
    {
        None = 0,
        Texture2D = 1,
        Texture2DAB = 2, //添加texture2d AssetBundle
        GameObject = 3, //模型
        Font = 4, //字库
        Shader = 5, //shader
        AudioClip = 6,
        Animation = 7, //动画
        PPT = 8, //ppt预览
        /// <summary>
        /// From here on, members take implicit values that count on from PPT = 8: Movie is 9,
        /// UnityScene is 10 and TextureList ends at 18. Inserting a member above shifts every later
        /// value.
        /// </summary>
        Movie, //视频
        UnityScene,
        Buffer, //buffer资源 通用加载
        Text, //文本资源
        ScriptableObject, //ScriptableObject
        VoxTerrain,
        SkinMateria,
        AnimationArray,
        Prefab,
        TextureList
    }

    public enum LogoType
    {
        PartResPreview = 0,
        Thumb = 1,
        Preview = 2,
        /// <summary>
        /// GIF gets the implicit value 3, one past Preview.
        /// </summary>
        GIF
    }

    internal enum InterFaceType
    {
        BatchDownLoad = 0,
        SingleDownLoad = 1,
        PreDownLoadOne = 2,
        PreDownLoad = 3
    }

    internal enum ResType
    {
        PreFile = 0,
        FILE = 1,
        LOGO = 2,
        URL = 3
    }

    public enum LogoSize
    {
        NONE = 0,
        /// <summary>
        /// Size0 starts at 1 because NONE holds 0, so SizeN equals N plus one.
        /// </summary>
        Size0,
        Size1,
        Size2,
        Size3,
        Size4
    }

    internal enum FileType
    {
        Resource = 0,
        Logo = 1,
        Plugin = 2,
        UnKnow = 3
    }

    internal enum Platform
    {
        NONE = 0,
        WINDOWS = 1,
        ANDROID = 2,
        IOS = 3,
        WEB = 4,
        PS4 = 5,
        CROSS = 6
    }

    public enum FileCategory
    {
        NONE = 0,
        /// <summary>
        /// PLATFORM_FILE is 1 and the rest count on from it, so SOURCE_FILE is 4.
        /// </summary>
        PLATFORM_FILE,
        UNITY_PACKAGE,
        CONFIG_FILE,
        SOURCE_FILE
    }

    public enum CachePath
    {
        NONE = 0,
        File = 1,
        LocalFile = 2,
        LoGo = 3,
        Other = 4,
        Plugin = 5,
        Temp = 6
    }

    /// <summary>
    /// These names echo ResDownloadStatus but use different numbers: Success is 2 here and 5 there,
    /// so casting between the two enums changes the meaning.
    /// </summary>
    internal enum CopyStatus
    {
        Waiting = 0,
        Copying = 1,
        Success = 2,
        Failded = 3,
        Stop = 4
    }

    public enum LoadStatus
    {
        Waiting = 0,
        Loading = 1,
        Finished = 2
    }

    /// <summary>
    ///     错误码
    /// </summary>
    public enum ResFactoryErrorCode
    {
        /// <summary>
        ///     无错误
        /// </summary>
        NONE = 0,

        /// <summary>
        ///     参数错误
        /// </summary>
        ParameterError = 801,

        /// <summary>
        ///     找不到对应资源
        /// </summary>
        ResourceNotFound = 804,

        /// <summary>
        ///     资源下载错误
        /// </summary>
        DownLoadError = 806,

        /// <summary>
        ///     网络错误 404
        /// </summary>
        NetError = 404
    }

    /// <summary>
    /// Levels rise with severity: None is 0, Warning is 1 and Error is 2.
    /// </summary>
    internal enum LogType
    {
        None = 0,
        Warning = 1,
        Error = 2
    }

    #endregion
}
