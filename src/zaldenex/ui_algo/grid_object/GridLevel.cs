/*
 * GridLevel is one price level of a grid: an id, an open price, a close price, a side and a group.
 * MeshLevels keeps these in _priceLevel sorted by ascending open price. ParseJson syncs that list
 * with a JSON "levels" array by adding new levels, updating existing ones and dropping ids the
 * array no longer lists. Refresh then rebuilds _uiLevels in descending order, adding a midpoint
 * marker where the buy side meets the sell side. GetPriceLevelIdx binary-searches the sorted list
 * for where a price belongs.
 */
using VellaTro.utility;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace zaldenex.ui_algo.grid_object
{
    /// <summary>
    /// 网格价格层面对象
    /// </summary>
    public class GridLevel : VerifyViewModelBase
    {
        /// <summary>
        /// 序号
        /// </summary>
        public int No { get; set; }
        /// <summary>
        /// 层面ID
        /// </summary>
        public int Level { get; set; }
        /// <summary>
        /// 层面价格
        /// </summary>
        public double PriceLevel { get; set; }
        /// <summary>
        /// 平仓价
        /// </summary>
        public double ClosePrice { get; set; }
        /// <summary>
        /// 方向
        /// </summary>
        public bool IsBuy { get; set; }
        /// <summary>
        /// 处理的组号
        /// </summary>
        public int Groups { get; set; }
    }
    /// <summary>
    /// 通用网格层面管理与解析
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class MeshLevels<T> where T : GridLevel, new()
    {
        /// <summary>
        /// 用来添加中间标识
        /// </summary>
        public T _midValueLevel;
        /// <summary>
        /// 解析参数
        /// </summary>
        /// <param name="o"></param>
        public void ParseJson(JObject o)
        {
            // The existing ids are copied first. Each id found in the JSON is struck from this
            // copy, so whatever remains at the end is a level the JSON no longer contains.
            List<int> orgLevIdx = new List<int>();
            for (int i = 0; i < _priceLevel.Count; i++)
                orgLevIdx.Add(_priceLevel[i].Level);
            foreach (JObject jPrice in o["levels"])
            {
                int lvlID = jPrice["id"].Value<int>();
                // A positive or zero id is matched against existing levels. The value -1 marks a
                // level that always becomes a new object.
                if (lvlID != -1)
                {
                    //仅在解析中，有这个数据的情况下，才有可能解除ID在列表中
                    orgLevIdx.Remove(lvlID);
                    //-----------------------------------
                    var levelObj = GetLevelById(lvlID);
                    if (levelObj != null)
                    {
                        // isBuy is read as an int: only 1 means buy, and any other value means
                        // sell.
                        levelObj.IsBuy = jPrice["isBuy"].Value<int>() == 1;
                        // An existing level is taken out and inserted again after its price is
                        // updated, keeping the ascending order that InsertLevel and
                        // GetPriceLevelIdx rely on.
                        levelObj.PriceLevel = jPrice["open"].Value<double>();
                        levelObj.ClosePrice = jPrice["close"].Value<double>();
                        levelObj.Groups = jPrice["groups"].Value<int>();
                        _priceLevel.Remove(levelObj);
                        InsertLevel(levelObj);
                    }
                    else
                    {
                        levelObj = new T()
                        {
                            Level = lvlID,
                            IsBuy = jPrice["isBuy"].Value<int>() == 1,
                            PriceLevel = jPrice["open"].Value<double>(),
                            ClosePrice = jPrice["close"].Value<double>(),
                            Groups = jPrice["groups"].Value<int>(),
                        };
                        InsertLevel(levelObj);
                    }
                }
                else
                {
                    //ID=-1的情况，都可以直接添加
                    T levelObj = new T()
                    {
                        IsBuy = jPrice["isBuy"].Value<int>() == 1,
                        PriceLevel = jPrice["open"].Value<double>(),
                        ClosePrice = jPrice["close"].Value<double>(),
                        Groups = jPrice["groups"].Value<int>(),
                    };
                    // A level added here never has Level assigned, so it keeps the default value
                    // 0.
                    InsertLevel(levelObj);
                }
            }
            //剩下的，全都是冗余的数据
            foreach (var levID in orgLevIdx)
            {
                // RemoveLevel deletes only the first level with a matching id. Its true/false
                // result is ignored here.
                RemoveLevel(levID);
            }
        }
        /// <summary>
        /// 插入对象
        /// </summary>
        /// <param name="lvlObj"></param>
        private void InsertLevel(T lvlObj)
        {
            // The loop inserts before the first level with a strictly higher price. Equal prices
            // therefore go after the levels already there, and an empty list just gets an Add.
            for (int i = 0; i < _priceLevel.Count; i++)
            {
                if (lvlObj.PriceLevel < _priceLevel[i].PriceLevel)
                {
                    _priceLevel.Insert(i, lvlObj);
                    return;
                }
            }
            _priceLevel.Add(lvlObj);
        }
        /// <summary>
        /// 删除层面对象
        /// </summary>
        /// <param name="lvlID"></param>
        /// <returns></returns>
        private bool RemoveLevel(int lvlID)
        {
            // The search is a linear scan by Level id, not by price, and it returns false when no
            // level matches.
            for (int i = 0; i < _priceLevel.Count; i++)
            {
                if (_priceLevel[i].Level == lvlID)
                {
                    _priceLevel.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 价格网格的数据
        /// </summary>
        public List<T> _priceLevel = new List<T>();
        /// <summary>
        /// Refresh rebuilds this collection from _priceLevel, with the highest price first. Changes
        /// to _priceLevel show up here only after Refresh is called.
        /// </summary>
        public ObservableCollection<T> _uiLevels = new ObservableCollection<T>();
        /// <summary>
        /// 对集合刷新结果
        /// </summary>
        public void Refresh()
        {
            _midValueLevel = null;
            _uiLevels.Clear();
            int orderNo = 0;
            bool midValueConfirmed = true;
            double lastPrice = 0;
            foreach (var obj in _priceLevel)
            {
                // Walking up in price, this fires once, at the first sell level. A marker is added
                // only if some level came before it, so there is none when the lowest level is a
                // sell or when every level is a buy; in those cases _midValueLevel stays null.
                if (midValueConfirmed && midValueConfirmed!= obj.IsBuy)
                {
                    midValueConfirmed = false;
                    if (orderNo > 0)
                    {
                        // Example: buys at 10 and 11 and sells at 12 and 13 get No 1 and 2. The
                        // marker is No 3 at price (12 + 11) / 2 = 11.5, and the sells become No 4
                        // and 5.
                        _midValueLevel = new T()
                        {
                            No = ++orderNo,
                            PriceLevel = (obj.PriceLevel + lastPrice) / 2,
                        };
                        // Every item goes in at index 0, so the last level visited, the highest
                        // price, ends up first in _uiLevels.
                        _uiLevels.Insert(0, _midValueLevel);
                    }
                }
                obj.No = ++orderNo;
                _uiLevels.Insert(0, obj);
                lastPrice = obj.PriceLevel;
            }
        }
        /// <summary>
        /// 根据ID来检索层级
        /// </summary>
        /// <param name="lvlID"></param>
        /// <returns></returns>
        public T GetLevelById(int lvlID)
        {
            foreach (var obj in _priceLevel)
            {
                if (obj.Level == lvlID)
                    return obj;
            }
            return null;
        }
        /// <summary>
        /// 获取价格应该登记的层面IDX
        /// </summary>
        /// <param name="price"></param>
        /// <returns></returns>
        public int GetPriceLevelIdx(double price)
        {
            // The result is the index of the first level whose price is at or above the given
            // price, which is the position it would be inserted at. The list must not be empty,
            // because index 0 is read here.
            if (price <= _priceLevel[0].PriceLevel)
                return 0;
            if (price > _priceLevel[_priceLevel.Count-1].PriceLevel)
                return _priceLevel.Count;
            //区间内二分法去获取索引
            int ls = 0;
            int le = _priceLevel.Count - 1;
            while(ls<le)
            {
                // After the two early returns, p[ls] < price <= p[le]. mm rounds up, so it is
                // always above ls and mm-1 is a valid index. Example: prices [10, 20, 30] and
                // price 25 give mm = 1, then ls = 1, then mm = 2, returning 2. A price of 20
                // returns 1.
                int mm = (ls + le + 1) / 2;
                if (price <= _priceLevel[mm].PriceLevel)
                {
                    if (price > _priceLevel[mm-1].PriceLevel)
                    {//价格在 [mm-1,mm]之间
                        return mm;
                    }
                    else
                    {
                        le = mm - 1;
                    }
                }
                else//price > _priceLevel[mm].PriceLevel
                {
                    ls = mm;
                }
            }
            // This is reached only if the loop ends without returning from inside it.
            return _priceLevel.Count;
        }
    }
}
