/*
 * Maps one cached resource file to a row of FileCacheTable through ObnoBex Table and Column
 * attributes. LOD and style are stored as text, next to path, version, md5, creation time and the
 * logo and local flags.
 */
using System;
using ObnoBex;

namespace GarreLor
{
    /// <summary>
    /// 资源缓存数据
    /// </summary>
    [Table("FileCacheTable")]
    class FileCacheData
    {
        /// <summary>
        /// Unlike every other member, invalid carries no Column attribute.
        /// </summary>
        public bool invalid;
        [Column("id")]
        public string Id { get; set; }

        [Column("resource_id")]
        public string ResourceId { get; set; }

        [Column("lod")]
        public string LodValue { get; set; }

        [Column("res_style")]
        public string StyleValue { get; set; }

        [Column("category")]
        public string Category { get; set; }

        [Column("platform")]
        public string Platform { get; set; }

        [Column("file_path")]
        public string FilePath { get; set; }

        [Column("version")]
        public string Version { get; set; }

        [Column("create_time")]
        public DateTime CreateTime { get; set; }

        [Column("md5")]
        public string Md5Code { get; set; }

        [Column("islogo")]
        public bool IsLogo { get; set; }

        [Column("isLocal")]
        public bool IsLocal { get; set; }
    }
}
