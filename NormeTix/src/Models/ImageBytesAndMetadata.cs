/*
 * Pairs raw image bytes with a string-keyed metadata dictionary; both start as null.
 */
namespace NormeTix.Models
{
    using System.Collections.Generic;

    public class ImageBytesAndMetadata
    {
        public byte[] Bytes { get; set; }

        public Dictionary<string, string> Metadata { get; set; }
    }
}
