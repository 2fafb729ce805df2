/*
 * Plain container with the same fields as the VrmItemData table row, declared as public fields
 * instead of properties, along with a VrmGroup enum and an empty Dispose.
 */
using System;

namespace SELLEREN.VrmCC.Data
{
    public class VrmCCMeta : IDisposable
    {
        /// <summary>
        /// By declaration order RpgMaker is 0 and User is 1, so casting to and from the int Group
        /// field goes by these numbers.
        /// </summary>
        public enum VrmGroup
        {
            RpgMaker,
            User
        };
        public string Hash;
        public bool Valid;
        public int Group;
        public string Path;
        public string Title;
        public string Version;
        public string Author;
        public string Contact;
        public string Reference;
        public string Range;
        public int Violent;
        public int Sexual;
        public int Commercial;
        public string Other;
        public string Type;
        public string Detail;
        public byte[] Thumb;

        public void Dispose()
        {
            
        }
    }
}
