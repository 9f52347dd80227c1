/*
 * Maps each algo type to its window factories, JSON loader, status type and display title, and
 * keeps one manager per account id. Each manager creates, updates, loads and saves algos through
 * AlvofenDll calls. A new algo goes from CreateAlgo to the DLL, which returns its id, then to the
 * registered create handler, and then to disk via SaveAlgo, which asks the DLL for its current
 * JSON and writes it under <base dir><account id>\<type number>\<id>. LoadAlgo reads that tree
 * back, rebuilds each algo with its type's Load delegate, passes it to the create handler and
 * reloads it into the DLL. The handlers must be registered before CreateAlgo, UpdateAlgo or
 * LoadAlgo run, because they are called without a null check.
 */
using VellaTro.dll;
using VellaTro.tdcore.algo.model;
using VellaTro.utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using zaldenex.ui_algo;
using ui_algo = zaldenex.ui_algo;
using static VellaTro.dll.AlvofenDll;

namespace VellaTro.tdcore.algo
{
    //算法管理工具
    public class AlgoManager
    {
        /// <summary>
        /// Account folder names are appended to this with no separator in between, so the path
        /// relies on the base directory's trailing separator.
        /// </summary>
        static string _rootDir = AppDomain.CurrentDomain.BaseDirectory;

        //算法动作处理
        public class ActionHandler
        {
            /// <summary>
            /// Window factory: takes an algo and returns the window that shows it; the loader
            /// delegate below rebuilds an algo from its saved JSON.
            /// </summary>
            public delegate Window AlgoDelegate(AlgoBase algo);
            public delegate AlgoBase LoadAlgoDelegate(string algoJson);
            public AlgoDelegate Create
            {
                set;
                get;
            }
            public AlgoDelegate Update
            {
                set;
                get;
            }
            public AlgoDelegate Look
            {
                set;
                get;
            }
            public LoadAlgoDelegate Load
            {
                set;
                get;
            }
        }



        //算法元数据
        public class AlgoMetaData
        {
            /// <summary>
            /// In m_algoMetaDict, Create and Update pass true and false to the window constructor,
            /// Look uses its single-argument constructor, and Load rebuilds the algo from its JSON.
            /// </summary>
            public delegate Window AlgoDelegate(AlgoBase algo);
            public delegate AlgoBase LoadAlgoDelegate(string algoJson);
            public AlgoDelegate Create
            {
                set;
                get;
            }
            public AlgoDelegate Update
            {
                set;
                get;
            }
            public AlgoDelegate Look
            {
                set;
                get;
            }
            public LoadAlgoDelegate Load
            {
                set;
                get;
            }
            /// <summary>
            /// Status type for this algo kind, returned by GetAlgoStatusType.
            /// </summary>
            public Type StatusType
            {
                set;
                get;
            }
            /// <summary>
            /// Display title, taken from the window's WND_TITLE constant or, for ALGO_FLEX which
            /// opens no window, a literal; returned by GetAlgoTypeName.
            /// </summary>
            public string WinTitle
            {
                set;
                get;
            }
        }
        /// <summary>
        /// One entry per AlgoType. Each delegate casts to its UI model type, so passing an algo of
        /// a different class throws InvalidCastException. ALGO_FLEX opens no window: its window
        /// delegates return null.
        /// </summary>
        static Dictionary<AlgoType, AlgoMetaData> m_algoMetaDict = new Dictionary<AlgoType, AlgoMetaData>
        {
            {
                AlgoType.ALGO_ORDER,new AlgoMetaData
                {
                    Create = (AlgoBase algo) => { return new ui_algo.BAlgoWnd(true, (UIBAlgo)algo); },
                    Update = (AlgoBase algo) => { return new ui_algo.BAlgoWnd(false, (UIBAlgo)algo); },
                    Look = (AlgoBase algo) => { return new ui_algo.BAlgoWnd((UIBAlgo)algo); },
                    Load = (string algoJson) => { return new UIBAlgo(algoJson); },
                    StatusType =typeof(AlvofenDll.AlgoOrderStatus),
                    WinTitle = ui_algo.BAlgoWnd.WND_TITLE
                }
            },
            {
                AlgoType.ALGO_MOVE,new AlgoMetaData
                {
                    Create = (AlgoBase algo) => { return new ui_algo.CAlgoWnd(true, (UICAlgo)algo); },
                    Update = (AlgoBase algo) => { return new ui_algo.CAlgoWnd(false, (UICAlgo)algo); },
                    Look = (AlgoBase algo) => { return new ui_algo.CAlgoWnd((UICAlgo)algo); },
                    Load = (string algoJson) => { return new UICAlgo(algoJson); },
                    StatusType =typeof(AlvofenDll.AlgoMoveOrderStatus),
                    WinTitle = ui_algo.CAlgoWnd.WND_TITLE
                }
            },
            {
                AlgoType.ALGO_DLEG,new AlgoMetaData
                {
                    Create = (AlgoBase algo) => { return new ui_algo.MAlgoWnd(true, (UIMAlgo)algo); },
                    Update = (AlgoBase algo) => { return new ui_algo.MAlgoWnd(false, (UIMAlgo)algo); },
                    Look = (AlgoBase algo) => { return new ui_algo.MAlgoWnd((UIMAlgo)algo); },
                    Load = (string algoJson) => { return new UIMAlgo(algoJson); },
                    StatusType =typeof(AlvofenDll.AlgoDLegStatus),
                    WinTitle = ui_algo.MAlgoWnd.WND_TITLE
                }
            },
            {
                AlgoType.ALGO_TREND,new AlgoMetaData
                {
                    Create = (AlgoBase algo) => { return new ui_algo.TraceAlgoWnd(true, (UITraceAlgo)algo); },
                    Update = (AlgoBase algo) => { return new ui_algo.TraceAlgoWnd(false, (UITraceAlgo)algo); },
                    Look = (AlgoBase algo) => { return new ui_algo.TraceAlgoWnd((UITraceAlgo)algo); },
                    Load = (string algoJson) => { return new UITraceAlgo(algoJson); },
                    StatusType =typeof(AlvofenDll.TrendAlgoStatus),
                    WinTitle = ui_algo.TraceAlgoWnd.WND_TITLE
                }
            },
            {
                AlgoType.ALGO_UA1,new AlgoMetaData
                {
                    Create = (AlgoBase algo) => { return new ui_algo.UAlgoWnd(true, (UIU1Algo)algo); },
                    Update = (AlgoBase algo) => { return new ui_algo.UAlgoWnd(false, (UIU1Algo)algo); },
                    Look = (AlgoBase algo) => { return new ui_algo.UAlgoWnd((UIU1Algo)algo); },
                    Load = (string algoJson) => { return new UIU1Algo(algoJson); },
                    StatusType =typeof(AlvofenDll.TrendAlgoEXStatus),
                    WinTitle = ui_algo.UAlgoWnd.WND_TITLE
                }
            },
            {
                AlgoType.ALGO_UA3,new AlgoMetaData
                {
                    Create = (AlgoBase algo) => { return new ui_algo.UA3AlgoWnd(true, (UIMUA3Algo)algo); },
                    Update = (AlgoBase algo) => { return new ui_algo.UA3AlgoWnd(false, (UIMUA3Algo)algo); },
                    Look = (AlgoBase algo) => { return new ui_algo.UA3AlgoWnd((UIMUA3Algo)algo); },
                    Load = (string algoJson) => { return new UIMUA3Algo(algoJson); },
                    StatusType =typeof(AlvofenDll.TrendAlgoA3Status),
                    WinTitle = ui_algo.UA3AlgoWnd.WND_TITLE
                }
            },
            {
                AlgoType.ALGO_SHIKAR,new AlgoMetaData
                {
                    Create = (AlgoBase algo) => { return new ui_algo.QDAlgoWnd(true, (UIShikarAlgo)algo); },
                    Update = (AlgoBase algo) => { return new ui_algo.QDAlgoWnd(false, (UIShikarAlgo)algo); },
                    Look = (AlgoBase algo) => { return new ui_algo.QDAlgoWnd((UIShikarAlgo)algo); },
                    Load = (string algoJson) => { return new UIShikarAlgo(algoJson); },
                    StatusType =typeof(AlvofenDll.ShikarAlgoStatus),
                    WinTitle = ui_algo.QDAlgoWnd.WND_TITLE
                }
            },

            {
                AlgoType.ALGO_FLEX,new AlgoMetaData
                {
                    Create = (AlgoBase algo) => { return null; },
                    Update = (AlgoBase algo) => { return null; },
                    Look = (AlgoBase algo) => { return null; },
                    Load = (string algoJson) => { return new FlexOrderAlgoData(algoJson); },
                    StatusType =typeof(AlvofenDll.FlexOrderStatus),
                    WinTitle = "定时平仓"
                }
            }
        };

        /// <summary>
        /// Per-account managers, filled lazily by Get and walked by SaveAllUserAlgo.
        /// </summary>
        public static Dictionary<string, AlgoManager> m_accAlgoMap = new Dictionary<string, AlgoManager>();

        string m_accId;
        Action<AlgoBase> m_onCreateAlgo;
        Action<AlgoBase> m_onUpdateAlgo;
        /// <summary>
        /// Id and type of every algo this manager knows, so SaveAllAlgo can rewrite each file;
        /// filled through SaveAlgo and LoadAlgo, and cleared per id by RemoveAlgo.
        /// </summary>
        Dictionary<long, AlgoType> m_algoIdMap = new Dictionary<long, AlgoType>();

        public AlgoManager(string accId)
        {
            m_accId = accId;
        }

        public AlgoMetaData FindAlgoMeta(AlgoBase algo)
        {
            // Throws NullReferenceException on a null algo; returns null when the type has no
            // metadata entry.
            return FindAlgoMeta(algo.AlgoType);
        }
        AlgoMetaData FindAlgoMeta(AlgoType algoType)
        {
            if (m_algoMetaDict.TryGetValue(algoType, out AlgoMetaData algoMeta))
            {
                return algoMeta;
            }
            return null;
        }

        public void RegCreateAlgoHandler(Action<AlgoBase> handler)
        {
            m_onCreateAlgo = handler;
        }

        public void RegUpdateAlgoHandler(Action<AlgoBase> handler)
        {
            m_onUpdateAlgo = handler;
        }

        public void CreateAlgo(AlgoBase algo)
        {
            // The algo goes to the DLL as JSON with its numeric type; the DLL assigns the id,
            // which must be set on the algo before the handler and SaveAlgo see it.
            var algoJson = JsonTools.Obj2Json(algo, false);
            long algoId = AlvofenDll.createBAlgo(algoJson, (int)algo.AlgoType);
            algo.SetID(algoId);
            // Requires RegCreateAlgoHandler to have been called first.
            m_onCreateAlgo(algo);
            SaveAlgo(algoId, algo.AlgoType);
        }

        public void UpdateAlgo(AlgoBase algo)
        {
            var algoJson = JsonTools.Obj2Json(algo, false);
            // The DLL decides whether the change is accepted; on refusal the handler is skipped
            // and an error says an algo in this state can't be modified. Nothing is written to
            // disk here, so the saved file changes only on a later SaveAlgo.
            if (AlvofenDll.updateBAlgo(algoJson))
            {
                m_onUpdateAlgo(algo);
            }
            else
            {
                Helper.showErrorMsg("此状态策略不可修改!");
            }
        }


        public void LoadAlgo()
        {
            try
            {
                // Reads the same tree SaveAlgo writes; a missing account folder means nothing was
                // saved, so there is nothing to load.
                string _root = string.Format(@"{0}{1}", _rootDir, m_accId);
                if (!Directory.Exists(_root)) return;
                DirectoryInfo theFolder = new DirectoryInfo(_root);
                foreach (DirectoryInfo dir in theFolder.GetDirectories())
                {
                    // A folder name that isn't an integer throws here, outside the per-file try,
                    // so the outer catch shows the message and the remaining folders are skipped.
                    int algoType = int.Parse(dir.Name);
                    foreach (FileInfo file in dir.GetFiles())
                    {
                        // Errors in one file are swallowed so the other files still load.
                        try
                        {
                            string algoJson = File.ReadAllText(file.FullName);
                            var algoMeta = FindAlgoMeta((AlgoType)algoType);
                            // An unknown type gets no UI object and no create callback, but its id
                            // is still recorded and its JSON still goes to the DLL.
                            if (algoMeta != null)
                            {
                                var algo = algoMeta.Load(algoJson);
                                m_onCreateAlgo(algo);
                            }

                            // The file name is the algo id; a non-numeric name throws here after
                            // the handler has already run, and the DLL load below is skipped.
                            var algoId = long.Parse(file.Name);
                            // Guard avoids the ArgumentException Add would throw if the id were
                            // already recorded.
                            if (!m_algoIdMap.ContainsKey(algoId))
                            {
                                m_algoIdMap.Add(algoId, (AlgoType)algoType);
                            }
                            AlvofenDll.loadBAlgo(algoJson, algoType);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Helper.showErrorMsg(ex.Message);
            }
        }

        public void SaveAlgo(long algoId, AlgoType algoType)
        {
            // Known ids leave the map untouched, which lets SaveAllAlgo call this while
            // enumerating m_algoIdMap.
            if (!m_algoIdMap.ContainsKey(algoId))
            {
                m_algoIdMap.Add(algoId, algoType);
            }

            // The JSON comes from the DLL's copy, not from an object passed in; an empty string
            // writes nothing and leaves any older file in place. Example: account "A1", type 3, id
            // 42 is written to <base dir>A1\3\42.
            AlvofenDll.getBAlgoJson(algoId, (long id, string algoJson) =>
            {
                if (algoJson.Length>0)
                {
                    string _root = string.Format(@"{0}{1}\{2}", _rootDir, m_accId, (int)algoType);
                    // CreateDirectory is a no-op when the folder exists, and File.CreateText
                    // overwrites an existing file.
                    Directory.CreateDirectory(_root);
                    using (StreamWriter sw = File.CreateText(string.Format(@"{0}\{1}", _root, id)))
                    {
                        sw.Write(algoJson);
                        sw.Flush();
                        sw.Close();
                    }
                }
                return;
            });
        }

        public void RemoveAlgo(long algoId, AlgoType algoType)
        {
            try
            {
                // Dropping the id stops SaveAllAlgo from writing back the file deleted below; any
                // IO error is swallowed.
                m_algoIdMap.Remove(algoId);
                string _root = string.Format(@"{0}{1}\{2}\{3}", _rootDir, m_accId, (int)algoType, algoId);
                if (File.Exists(_root))
                {
                    File.Delete(_root);
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Returns the cached manager for the account, or creates and registers one on first use; a
        /// new manager has no handlers and no loaded algos until they are registered and LoadAlgo
        /// runs.
        /// </summary>
        public static AlgoManager Get(string accId)
        {
            if (m_accAlgoMap.ContainsKey(accId))
            {
                return m_accAlgoMap[accId];
            }
            AlgoManager manager = new AlgoManager(accId);
            m_accAlgoMap.Add(accId, manager);
            return manager;
        }

        /// <summary>
        /// Rewrites every known algo of every account from the DLL's current JSON.
        /// </summary>
        public static void SaveAllUserAlgo()
        {
            foreach (var keyVal in m_accAlgoMap)
            {
                var algoMgr = keyVal.Value;
                algoMgr.SaveAllAlgo();
            }
        }

        public void SaveAllAlgo()
        {
            foreach (var item in m_algoIdMap)
            {
                SaveAlgo(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Returns an empty string for a type with no metadata.
        /// </summary>
        public static string GetAlgoTypeName(AlgoType algoType)
        {
            if (m_algoMetaDict.TryGetValue(algoType, out AlgoMetaData actionInfo))
            {
                return actionInfo.WinTitle;
            }
            return "";
        }

        /// <summary>
        /// Returns null for a type with no metadata.
        /// </summary>
        public static Type GetAlgoStatusType(AlgoType algoType)
        {
            if (m_algoMetaDict.TryGetValue(algoType, out AlgoMetaData actionInfo))
            {
                return actionInfo.StatusType;
            }
            return null;
        }
    }

    /// <summary>
    /// Index of template names per algo type, taken from the file names under &lt;base
    /// dir&gt;algo\&lt;type number&gt;; GetTempleteParam reads a template's text from its file when
    /// asked.
    /// </summary>
    public class AlgoTemplete
    {
        public void LoadALL()
        {
            // Folder names must be integers; int.Parse throws otherwise and nothing here catches
            // it.
            if (!Directory.Exists(_rootDir)) return;
            DirectoryInfo theFolder = new DirectoryInfo(_rootDir);
            foreach (DirectoryInfo dir in theFolder.GetDirectories())
            {
                AlgoType algoType = (AlgoType)int.Parse(dir.Name);
                foreach (FileInfo file in dir.GetFiles())
                {
                    // Add doesn't check for duplicates, so calling LoadALL twice lists each
                    // template twice.
                    Add(algoType, file.Name);
                }
            }
        }

        /// <summary>
        /// Exact, case-sensitive match against the type's list; false when the type has no
        /// templates.
        /// </summary>
        public bool Exists(AlgoType algoType, string name)
        {
            if (m_templeteMap.ContainsKey(algoType))
            {
                List<string> templetes = m_templeteMap[algoType];
                foreach (string tName in templetes)
                {
                    if (tName == name)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Appends without checking for duplicates, and creates the type's list on its first name.
        /// </summary>
        public void Add(AlgoType algoType, string name)
        {
            if (m_templeteMap.ContainsKey(algoType))
            {
                m_templeteMap[algoType].Add(name);
            }
            else
            {
                List<string> templeteList = new List<string>();
                templeteList.Add(name);
                m_templeteMap.Add(algoType, templeteList);
            }
        }

        /// <summary>
        /// Returns the stored list itself, so a caller's changes alter the index; null when the
        /// type has no templates.
        /// </summary>
        public List<string> GetTempleteList(AlgoType algoType)
        {
            if (!m_templeteMap.TryGetValue(algoType, out List<string> templeteList))
                return null;
            return templeteList;
        }

        /// <summary>
        /// Returns the file's text, or null if it is missing or can't be read. _rootDir ends in
        /// "algo" with no separator, hence the backslash before the type number.
        /// </summary>
        public string GetTempleteParam(AlgoType algoType, string name)
        {
            string f = string.Format(@"{0}\{1}\{2}", _rootDir, (int)algoType, name);
            if (!File.Exists(f)) return null;
            try
            {
                return File.ReadAllText(f);
            }
            catch (Exception)
            {
                return null;
            }
        }

        Dictionary<AlgoType, List<string>> m_templeteMap = new Dictionary<AlgoType, List<string>>();
        /// <summary>
        /// Shared instance that callers use to reach the index.
        /// </summary>
        public static AlgoTemplete Current = new AlgoTemplete();

        static string _rootDir = AppDomain.CurrentDomain.BaseDirectory + "algo";
    }

}
