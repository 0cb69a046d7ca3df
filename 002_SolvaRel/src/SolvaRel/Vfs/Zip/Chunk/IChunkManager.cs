using System;
using System.Collections.Generic;

namespace SolvaRel.Vfs.Zip.Chunk
{
    /// <summary>
    /// 块管理
    /// </summary>
    public interface IChunkManager : IDisposable
    {
        /// <summary>
        /// 总字节容量
        /// </summary>
        long Size { get; }

        /// <summary>
        /// 已经使用的字节数
        /// </summary>
        long UsedSize { get; }

        /// <summary>
        /// 块数量
        /// </summary>
        int ChunkCount { get; }

        /// <summary>
        /// 块大小（字节数）
        /// </summary>
        int ChunkSize { get; }

        /// <summary>
        /// 是否在使用该文件区块
        /// </summary>
        bool IsChunkInUse(int chunk);

        /// <summary>
        /// 获取区块的地址
        /// chunk * ChunkSize
        /// </summary>
        /// <param name="chunk">区块号</param>
        /// <returns>地址</returns>
        long GetChunkAddress(int chunk);

        /// <summary>
        /// 分配特定大小的空间
        /// </summary>
        /// <param name="size">字节数</param>
        IEnumerable<int> AllocSpace(long size);

        /// <summary>
        /// 分配一定数量的块
        /// </summary>
        /// <param name="count">数量</param>
        IEnumerable<int> AllocChunks(int count);

        /// <summary>
        /// 分配指定的块
        /// </summary>
        /// <param name="chunks">块集合</param>
        void AllocChunks(IEnumerable<int> chunks);

        /// <summary>
        /// 释放指定的块集合
        /// </summary>
        /// <param name="chunks">块集合</param>
        void Free(IEnumerable<int> chunks);

        /// <summary>
        /// 释放指定的块
        /// </summary>
        /// <param name="chunk">块</param>
        void Free(int chunk);
    }
}
