using System;
using System.IO;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace SELLEREN.VrmCC.Tests
{
    // Makes the VRM files a test needs from the bundled placeholder: same model, other meta.
    public static class VrmFiles
    {
        public static string Placeholder => Path.Combine(Application.streamingAssetsPath, "VRM", "actor02.vrm");

        // Copies the placeholder to path with the given meta fields (e.g. "title", "Hero") patched
        // into the GLB's JSON chunk, and its thumbnail image replaced by a PNG if one is given; returns path.
        public static string Make(string path, params string[] meta) => Make(path, null, meta);

        public static string Make(string path, byte[] thumbnail, params string[] meta) => Write(path, json =>
        {
            for (var i = 0; i + 1 < meta.Length; i += 2)
            {
                json["extensions"]["VRM"]["meta"][meta[i]] = meta[i + 1];
            }
            if (thumbnail != null)
            {
                json["images"][0] = new JObject { ["uri"] = "data:image/png;base64," + Convert.ToBase64String(thumbnail) };
            }
        });

        // Copies the placeholder to path without its VRM extension: a GLB that is no VRM.
        public static string WithoutVrm(string path) => Write(path, json => ((JObject)json["extensions"]).Remove("VRM"));

        private static string Write(string path, Action<JObject> edit)
        {
            var glb = File.ReadAllBytes(Placeholder);
            var jsonLength = BitConverter.ToInt32(glb, 12);
            var json = JObject.Parse(Encoding.UTF8.GetString(glb, 20, jsonLength));
            edit(json);

            var text = json.ToString(Newtonsoft.Json.Formatting.None);
            while (Encoding.UTF8.GetByteCount(text) % 4 != 0)
            {
                text += " ";
            }

            var chunk = Encoding.UTF8.GetBytes(text);
            var rest = new byte[glb.Length - 20 - jsonLength];
            Array.Copy(glb, 20 + jsonLength, rest, 0, rest.Length);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(0x46546C67);
                writer.Write(2);
                writer.Write(12 + 8 + chunk.Length + rest.Length);
                writer.Write(chunk.Length);
                writer.Write(0x4E4F534A);
                writer.Write(chunk);
                writer.Write(rest);
                writer.Flush();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllBytes(path, stream.ToArray());
            }

            return path;
        }

        public static string Md5(string path)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                return Convert.ToHexString(md5.ComputeHash(File.ReadAllBytes(path))).ToLowerInvariant();
            }
        }
    }
}
