/*
 * Defines the SQLite table row that stores one VRM item's metadata: a hash, a validity flag, a
 * group number, descriptive text fields, three usage fields kept as plain integers, and the
 * thumbnail as raw bytes.
 */
using SQLite;

namespace SELLEREN.VrmCC.Data.DataModel
{
    public class VrmItemData
    {
        /// <summary>
        /// SQLite assigns Id on insert, so new rows need not set it.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Hash { get; set; }
        public bool Valid { get; set; }
        public int Group { get; set; }
        public string Path { get; set; }
        public string Title { get; set; }
        public string Version { get; set; }
        public string Author { get; set; }
        public string Contact { get; set; }
        public string Reference { get; set; }
        public string Range { get; set; }
        public int Violent { get; set; }
        public int Sexual { get; set; }
        public int Commercial { get; set; }
        public string Other { get; set; }
        public string Type { get; set; }
        public string Detail { get; set; }
        public byte[] Thumb { get; set; }
    }
}
