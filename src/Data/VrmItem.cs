/*
 * In-memory description of a VRM model. It holds usage fields typed as the VRM library's
 * UssageLicense, the thumbnail as a Texture2D, the file size, and an MD5 string that is hidden
 * while the item is invalid.
 */
using UnityEngine;
using VRM;

namespace SELLEREN.VrmCC.Data
{
    public class VrmItem
    {
        public enum VrmGroup
        {
            RpgMaker,
            User
        };
        public bool Valid;
        public int Group;
        public string Path;
        public string Title;
        public string Version;
        public string Author;
        public string Contact;
        public string Reference;
        public string Range;
        public UssageLicense Violent;
        public UssageLicense Sexual;
        public UssageLicense Commercial;
        public string Other;
        public string Type;
        public string Detail;
        public Texture2D Thumb;
        public long FileSize;
        private string _md5;

        public string GetMD5()
        {
            // Returns null while Valid is false, even if SetMD5 stored a value, so the stored
            // value reappears once Valid is set to true.
            if(!Valid)
            {
                return null;
            }
            return _md5;
        }

        public void SetMD5(string value)
        {
            _md5 = value;
        }
    }
}
