/*
 * Checks the model cache that ListData keeps in cache.db under the persistent data path. Each test
 * gets a fresh temporary directory, adds the component and steps the engine once, then inserts
 * rows and checks counting, group filtering, hash lookup and clearing. Dispose hands the same
 * directory back to Lab.Reset.
 */
using System;
using System.IO;
using System.Linq;
using SELLEREN.VrmCC.Data;
using UnityEngine;
using SELLEREN.VrmCC.Player;
using Xunit;

namespace SELLEREN.VrmCC.Tests
{
    public class ListDataTests : IDisposable
    {
        private readonly string _dir = Lab.TempDir();
        private readonly ListData _list;

        public ListDataTests()
        {
            Lab.Reset();
            // The data path is set before the component is added, so cache.db is expected to
            // appear inside this test's own directory.
            Application.SetPersistentDataPath(_dir);
            _list = Lab.Add<ListData>();
            Engine.Step();      // Start opens the connection
        }

        public void Dispose() => Lab.Reset(_dir);

        /// <summary>
        /// The title joins hash and group, so hash "aa" in group 1 gives "aa1" and the title
        /// assertions can tell which insert a row came from.
        /// </summary>
        private static VrmCCMeta Meta(string hash, int group, bool valid = true)
            => new VrmCCMeta { Hash = hash, Group = group, Valid = valid, Title = hash + group, Path = "/x/" + hash };

        [Fact]
        public void Queries_TellGroupsAndHashesApartAndSkipInvalidMeta()
        {
            Assert.True(File.Exists(Path.Combine(_dir, "cache.db")));
            _list.InsertVrm(Meta("aa", 0));
            _list.InsertVrm(Meta("aa", 1));
            _list.InsertVrm(Meta("bb", 1));
            // This is the only row with Valid false. CountVrm then gives 3 of the four inserts and
            // HasVrm(0, "cc") is false, so invalid meta is never stored.
            _list.InsertVrm(Meta("cc", 0, false));

            Assert.Equal(3, _list.CountVrm());
            Assert.Equal(new[] { "aa0" }, _list.SelectVrm(0).Select(r => r.Title));
            // Rows in group 1 are sorted before comparing, because the query order is not
            // asserted.
            Assert.Equal(new[] { "aa1", "bb1" }, _list.SelectVrm(1).Select(r => r.Title).OrderBy(t => t));
            Assert.True(_list.HasVrm(1, "bb"));
            Assert.False(_list.HasVrm(0, "bb"));
            Assert.False(_list.HasVrm(0, "cc"));
            Assert.True(_list.HasVrm(0, "aa"));

            _list.AllClear();
            Assert.Equal(0, _list.CountVrm());
            Assert.False(_list.HasVrm(0, "aa"));
        }
    }
}
