/*
 * Keeps a local SQLite cache of VRM model metadata in cache.db under Unity's persistent data path,
 * in one table of DataModel.VrmItemData rows. The connection opens in Start, not Awake, so
 * inserts, queries and deletes made before Start throw; IsDatabaseReady tells callers whether it
 * is open. Queries go through sqlite-net's Table builder, and query errors are logged and rethrown
 * rather than swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using UnityEngine;
using UnityEngine.Assertions;
using Path = System.IO.Path;

namespace SELLEREN.VrmCC.Data
{
    public class ListData : MonoBehaviour
    {
        private readonly string _name = "cache";
        private readonly string _ext  = "db";

        private string _dataPath;

        private SQLiteConnection _connection;

        public bool IsDatabaseReady => _connection != null;

        private void Awake()
        {
            // Only builds the path; the file is opened in CreateConnection.
            _dataPath = Path.Combine(Application.persistentDataPath, _name + "." + _ext);
        }

        private void Start()
        {
            CreateConnection();
        }

        private void OnDestroy()
        {
            // Null-conditional because a component destroyed before Start has no connection.
            _connection?.Close();
        }

        /// <summary>
        /// Drops the table and recreates it empty, removing every cached row; there is no null
        /// check, so a call before Start fails inside the try.
        /// </summary>
        public void AllClear()
        {
            try
            {
                _connection.DropTable<DataModel.VrmItemData>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            CreateTable();
        }

        public void InsertVrm(VrmCCMeta vrmCcMeta)
        {
            if (_connection == null)
            {
                Assert.IsTrue(false);
                throw new Exception("Connection is null");
            }

            // Invalid metadata is skipped without an error.
            if (!vrmCcMeta.Valid)
            {
                return;
            }

            var item = new DataModel.VrmItemData
            {
                Hash        = vrmCcMeta.Hash,
                Group       = vrmCcMeta.Group,
                Path        = vrmCcMeta.Path,
                Title       = vrmCcMeta.Title,
                Version     = vrmCcMeta.Version,
                Author      = vrmCcMeta.Author,
                Contact     = vrmCcMeta.Contact,
                Reference   = vrmCcMeta.Reference,
                Range       = vrmCcMeta.Range,
                Violent     = vrmCcMeta.Violent,
                Sexual      = vrmCcMeta.Sexual,
                Commercial  = vrmCcMeta.Commercial,
                Other       = vrmCcMeta.Other,
                Type        = vrmCcMeta.Type,
                Detail      = vrmCcMeta.Detail,
                Thumb       = vrmCcMeta.Thumb
            };
            try
            {
                _connection.Insert(item);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        public List<DataModel.VrmItemData> SelectVrm(int group)
        {
            if (_connection == null)
            {
                Assert.IsTrue(false);
                throw new Exception("Connection is null");
            }
            List<DataModel.VrmItemData> result;
            try
            {
                // sqlite-net turns the Where predicate into SQL, and ToList runs the query.
                result = _connection.Table<DataModel.VrmItemData>().Where(s => s.Group.Equals(group)).ToList();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return result;
        }

        public int CountVrm()
        {
            if (_connection == null)
            {
                Assert.IsTrue(false);
                throw new Exception("Connection is null");
            }

            var result = 0;
            try
            {
                result = _connection.Table<DataModel.VrmItemData>().Count();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return result;
        }

        public bool HasVrm(int group, string hash)
        {
            var result = false;
            if (_connection == null)
            {
                Assert.IsTrue(false);
                throw new Exception("Connection is null");
            }

            try
            {
                // True when at least one row matches both group and hash; matching rows are loaded
                // into a list only to count them.
                result = _connection.Table<DataModel.VrmItemData>()
                                    .Where(s => s.Group.Equals(group))
                                    .Where(s => s.Hash.Equals(hash))
                                    .ToList().Count > 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }

            return result;
        }

        /// <summary>
        /// Deletes every row stored with this file path.
        /// </summary>
        public void DeleteVrm(string path)
        {
            if (_connection == null)
            {
                Assert.IsTrue(false);
                throw new Exception("Connection is null");
            }

            try
            {
                _connection.Table<DataModel.VrmItemData>().Delete(s => s.Path.Equals(path));
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }

        private void CreateConnection()
        {
            // The table is created right after opening, so it exists before any query.
            _connection = new SQLiteConnection(_dataPath, true);
            CreateTable();
        }

        private void CreateTable()
        {
            try
            {
                // sqlite-net's CreateTable creates the table only when it is missing, so existing
                // rows survive repeated calls.
                _connection.CreateTable<DataModel.VrmItemData>();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                throw;
            }
        }
    }
}
