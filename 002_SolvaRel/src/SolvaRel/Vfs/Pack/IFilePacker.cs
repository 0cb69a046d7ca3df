using Cysharp.Threading.Tasks;

namespace SolvaRel.Vfs.Pack
{
    /// <summary>
    /// 文件打包处理
    /// </summary>
    public interface IFilePacker
    {
        /// <summary>
        /// 是否启用打包，默认关闭
        /// off 跳过写入缓存文件，
        ///     直接返回原文件缓存路径
        /// </summary>
        bool EnablePack { get; set; }

        /// <summary>
        /// 指定解包后缀
        /// 1.加密文件会自动解密还原合并成文件缓存
        /// </summary>
        string UnPackFileExtensions { get; set; }

        /// <summary>
        /// 打包文件
        /// </summary>
        /// <param name="filePath">文件绝对路径</param>
        /// <param name="delete">打包成功后是否删除原文件</param>
        /// <returns>是否打包成功</returns>
        bool Pack(string filePath, bool delete = false);

        /// <summary>
        /// 打包文件
        /// </summary>
        /// <param name="filePath">文件绝对路径</param>
        ///  <param name="delete">打包成功后是否删除原文件</param>
        /// <returns>是否打包成功</returns>
        UniTask<bool> PackAsync(string filePath, bool delete = false);
    }
}
