/*
 * Holds a file's path, name, whether it exists, its size, raw content and optional creation and
 * modification times as plain settable properties.
 */
using System;

namespace Weldelia.Mobile.MobileModels
{
    public class FileInfoModel
    {
        public string Path { get; set; }
        public string Name { get; set; }
        public bool Exists { get; set; }
        public long Size { get; set; }
        public byte[] Content { get; set; }
        public DateTime? DateCreate { get; set; }
        public DateTime? DateMofify { get; set; }
    }
}
