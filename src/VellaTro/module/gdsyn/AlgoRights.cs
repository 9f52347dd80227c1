/*
 * Gates strategy creation and control on a per-type permission set held in one shared instance,
 * Current. A strategy type can be created or started only while the login client is authenticated,
 * AlgoEnabled is true and the type has been added with AddAlgoRight. Otherwise the static calls
 * return false without calling AlvofenDll.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VellaTro.dll;
using static VellaTro.dll.AlvofenDll;
using VellaTro.tdcore.algo.model;
using VellaTro.gdsyn;

namespace VellaTro.module.gdsyn
{
    public class AlgoRights
    {
        public static AlgoRights Current = new AlgoRights();

        HashSet<int> _algoRights = new HashSet<int>();

        public double Balance { set; get; }
        public bool AlgoEnabled { set; get; }

        public String DeadlineDay { set; get; }
        public int LeaveDay { set; get; }

        public void AddAlgoRight(int stType)
        {
            _algoRights.Add(stType);
        }

        /// <summary>
        /// All three conditions must hold. Balance, DeadlineDay and LeaveDay play no part in the
        /// check.
        /// </summary>
        public bool HasAlgoRight(int stType)
        {
            return LGDClient.Current.IsLoginAuthed && AlgoEnabled && _algoRights.Contains(stType);
        }

        public static bool CreateST(int stType , String algoStr, CreateSTCallBack callback)
        {
            if (Current.HasAlgoRight(stType))
            {
                AlvofenDll.createST(stType, algoStr, callback);
                return true;
            }
            return false;
        }
        
        public static bool StartST(int stType, long stId)
        {
            if (Current.HasAlgoRight(stType))
            {
                AlvofenDll.controlST(stId, stType, 0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same gate as StartST; only the control code passed to controlST differs.
        /// </summary>
        public static bool AutoStartST(int stType, long stId)
        {
            if (Current.HasAlgoRight(stType))
            {
                AlvofenDll.controlST(stId, stType, 4);
                return true;
            }
            return false;
        }
    }
}
