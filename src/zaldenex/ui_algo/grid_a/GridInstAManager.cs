/*
 * Keeps every grid instance in a process-wide singleton, indexed by instance id in a dictionary
 * and listed newest first in an observable collection. Load registers a native status callback and
 * then has the native library enumerate the saved grids. Each grid is built from JSON, given its
 * assistant settings and per-level trade data read from an unmanaged array, initialised, and
 * stored. Status notifications are copied and applied on the main thread to the matching instance
 * and, when a level id is given, to that level.
 */
using VellaTro.dll;
using VellaTro.utility;
using Newtonsoft.Json.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;

using System.Runtime.InteropServices;

using zaldenex.ui_algo.grid_object;

namespace zaldenex.ui_algo.grid_a
{
	public class GridInstAManager
	{
		public static GridInstAManager Current = new GridInstAManager();

		private Dictionary<long, GridInstA> _condAlgoDict = new Dictionary<long, GridInstA>();
		public ObservableCollection<GridInstA> AlgoList = new ObservableCollection<GridInstA>();

		//==========================================
		AlvofenDll.UpdateGridStatusCallBack _updateGridStatusCallBack = asyncUpdateGridStatusCallBack;
		public static void asyncUpdateGridStatusCallBack(ref AlvofenDll.INSTExecStatusData ntf)
		{
			// A ref parameter cannot be captured by an anonymous method, so the struct is copied
			// into a local first.
			var aStatus = ntf;
			Helper.ExecInMain(delegate
			{
				GridInstA algo;
				if (GridInstAManager.Current._condAlgoDict.TryGetValue(aStatus.instId, out algo))
				{
					algo.Status = aStatus.status;
					algo.UpdateTradeData(aStatus.leg1TradeData);

					// A negative execLevel means only instance-level data changed.
					if (aStatus.execLevel >= 0)
					{
						var lvlObj = algo.GetLevelById(aStatus.execLevel);
						if (lvlObj != null)
						{
							lvlObj.UpdateTradeData(aStatus.exec1StatData);
						}
					}
				}
			});
		}
		public void Load()
		{
			AlvofenDll.regUpdateGridStatusNtf(_updateGridStatusCallBack);

			AlvofenDll.loadGridList((instType, algoStr, assStr, createTime, status, lvlArray, levelCount) =>
			{
				JObject instJo = JObject.Parse(algoStr);
				GridInstA algoObj = Build(instJo);
				// Grids whose account lookup failed are skipped: they are not initialised or
				// added.
				if (algoObj.TradeAccount == null)
					return;

				// 解析辅助参数
				if (!string.IsNullOrEmpty(assStr))
				{
					NGAssistantSetting assSet = new NGAssistantSetting();
					assSet.ParseJson(assStr);
					algoObj.SetAssistant(assSet);
				}

				algoObj.CreateTime = createTime;
				algoObj.Status = status;

				// 解析网格级次信息
				var ptr = lvlArray;
				int offset = 0;
				// Walks a contiguous unmanaged array by advancing the offset by the struct's
				// marshalled size. Entries whose level id is unknown are ignored.
				for (int idx = 0; idx < levelCount; ++idx)
				{
					AlvofenDll.GridALevelTradeInfo levelObj = (AlvofenDll.GridALevelTradeInfo)Marshal.PtrToStructure(ptr +
						offset, typeof(AlvofenDll.GridALevelTradeInfo));
					offset += Marshal.SizeOf(levelObj);

					var levelA = algoObj.GetLevelById(levelObj.level);
					if (levelA != null)
					{
						levelA.UpdateTradeData(levelObj.leg);
					}
				}

				algoObj.Init();
				// Dictionary.Add throws if two grids share an InstID.
				_condAlgoDict.Add(algoObj.InstID, algoObj);
				AlgoList.Insert(0, algoObj);
			});
		}

		public void StartAutoTimer()
		{
			foreach (var gridInst in AlgoList)
			{
				VellaTro.module.gdsyn.AlgoRights.AutoStartST(gridInst.InstType, gridInst.InstID);
			}
		}

		public bool OnCreate(string algoStr)
		{
			JObject instJo = JObject.Parse(algoStr);
			GridInstA algoObj = Build(instJo);
			algoObj.Init();
			_condAlgoDict.Add(algoObj.InstID, algoObj);
			AlgoList.Insert(0, algoObj);

			return true;
		}

		/// <summary>
		/// LevelParam is parsed and VolTimes is set before CalcLevel, because the ladder uses both.
		/// updateTime and status are optional keys.
		/// </summary>
		public GridInstA Build(JObject instJo)
		{
			GridInstA gridInst = new GridInstA();

			gridInst.InstID		= instJo["id"].Value<long>();
			gridInst.InstType		= instJo["instType"].Value<int>();
			gridInst.CreateTime	= instJo["createTime"].Value<int>();
			if (instJo.ContainsKey("updateTime"))
			{
				gridInst.UpdateTime = instJo["updateTime"].Value<int>();
			}
			gridInst.TradeAccountId= instJo["tradeAccountId"].ToString();
			gridInst.Symbol		= instJo["symbol"].ToString();
			gridInst.VolTimes		= instJo["volUnit"].Value<int>();
			if (instJo.ContainsKey("status")) {
				gridInst.Status		= instJo["status"].Value<int>();
			}
			
			gridInst.LevelParam.ParseFromJson(instJo);
			gridInst.CalcLevel();

			return gridInst;
		}

		public void Remove(GridInstA algo)
		{
			// Disposing first releases the market observer before the instance leaves both
			// collections.
			algo.Dispose();
			_condAlgoDict.Remove(algo.InstID);
			AlgoList.Remove(algo);
		}

		public GridInstA Find(long stId)
		{
			GridInstA algo;
			if (!_condAlgoDict.TryGetValue(stId, out algo))
				return null;
			return algo;
		}
	}
}
