/*
 * Row type for LogoCacheTable; each property maps to a column through the Table and Column
 * attributes.
 */
using System;
using ObnoBex;

namespace GarreLor
{
    [Table("LogoCacheTable")]
    internal class LogoCacheData
    {
        [Column("id")]
        public string Id { get; set; }
        [Column("resource_id")]
        public string ResourceId { get; set; }
        [Column("logo_path")]
        public string LogoPath { get; set; }
        [Column("logo_type")]
        public string LogoType { get; set; }
        [Column("camera_pos")]
        public string CameraPos { get; set; }
        [Column("lod")]
        public string LodValue { get; set; }
        [Column("create_time")]
        public DateTime CreateTime { get; set; }
        [Column("size_value")]
        public string ImageSizeValue { get; set; }
        /// <summary>
        /// 资产包版本
        /// </summary>
        [Column("version")]
        public string Version { get; set; }
        /// <summary>
        /// Unlike the properties above, this has no Column attribute and is a field rather than a
        /// property.
        /// </summary>
        public bool invalid = false;
    }
}
