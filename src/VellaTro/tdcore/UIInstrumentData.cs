/*
 * One instrument (contract) of the reference data, built from the engine's InstrumentData. The
 * members are properties, because grids and combo boxes bind them by name (code, exchId, ...).
 */
using System;
using VellaTro.dll;

namespace VellaTro.tdcore
{
    public class UIInstrumentData
    {
        /// <summary>
        /// SystemData.Current and its ExchangeMap must already be set up when an instrument is
        /// built.
        /// </summary>
        public UIInstrumentData(ref AlvofenDll.InstrumentData inst)
        {
            code = inst.code;
            name = inst.name;
            exchId = inst.exchId;
            string exch;
            // An exchId missing from the map gives an empty exchange name rather than failing.
            exchName = SystemData.Current.ExchangeMap().TryGetValue(inst.exchId, out exch) ? exch : "";
            productID = inst.productID;
            productType = inst.productType;
            instLifePhase = inst.instLifePhase;
            isTrading = inst.isTrading;
            // Only 1 counts as a call. Any other value, including the value on non-options, gives
            // false.
            isCall = inst.isCall == 1;
            strikePrice = inst.strikePrice;
            underly = inst.underly;
            expireDate = inst.expireDate;
            startDelivDate = inst.startDelivDate;
            endDelivDate = inst.endDelivDate;
            volumeMultiple = inst.volumeMultiple;
            priceTick = inst.priceTick;
            maxMarketOrderVolume = inst.maxMarketOrderVolume;
            maxLimitOrderVolume = inst.maxLimitOrderVolume;
            // dotLen is derived here from the tick and is carried into UIMarketData.
            dotLen = GetDotLen(inst.priceTick);

            // 组合合约代码形如 "SP m2605&m2609"：空格后是两条腿，以 & 分开
            if (IsComb)
            {
                // IsComb reads productType, so productType must be assigned above this block.
                // Trace for "SP m2605&m2609": legs is "m2605&m2609", sep is 5, so Leg1Sym is
                // "m2605" and Leg2Sym is "m2609". With no space, LastIndexOf returns -1 and the
                // whole code is used. With no '&', or '&' in first place, both legs stay null.
                string legs = code.Substring(code.LastIndexOf(' ') + 1);
                int sep = legs.IndexOf('&');
                if (sep > 0)
                {
                    Leg1Sym = legs.Substring(0, sep);
                    Leg2Sym = legs.Substring(sep + 1);
                }
            }
        }

        /// <summary>
        /// Decimals of a price tick, e.g. 0.02 gives 2 and 1 gives 0.
        /// </summary>
        private static int GetDotLen(double tick)
        {
            // Multiplies by 10 until the tick is within 1e-9 of a whole number. 0.5 needs one
            // step, giving 1. The cap of 8 ends the loop for ticks that never become whole. A zero
            // tick gives 0.
            int len = 0;
            while (len < 8 && Math.Abs(tick - Math.Round(tick)) > 1e-9)
            {
                tick *= 10;
                len++;
            }
            return len;
        }

        public string code { get; private set; }
        public string name { get; private set; }
        public int exchId { get; private set; }
        public string exchName { get; private set; }
        public string productID { get; private set; }
        /// <summary>
        /// 1 期货 2 期权 3 组合 6 现货期权
        /// </summary>
        public byte productType { get; private set; }
        public byte instLifePhase { get; private set; }
        public byte isTrading { get; private set; }
        public bool isCall { get; private set; }
        public double strikePrice { get; private set; }
        public string underly { get; private set; }
        public string expireDate { get; private set; }
        public string startDelivDate { get; private set; }
        public string endDelivDate { get; private set; }
        public int volumeMultiple { get; private set; }
        public double priceTick { get; private set; }
        public int maxMarketOrderVolume { get; private set; }
        public int maxLimitOrderVolume { get; private set; }
        public int dotLen { get; private set; }

        /// <summary>
        /// 黑名单合约不发跟单信号（TradeBlackList 设置）
        /// </summary>
        public bool InBlackList { get; set; }

        public bool IsComb
        {
            get { return productType == 3; }
        }

        public bool IsOption
        {
            get { return productType == 2 || productType == 6; }
        }

        /// <summary>
        /// Both legs are null unless the constructor parsed a combination code.
        /// </summary>
        public string Leg1Sym { get; private set; }
        public string Leg2Sym { get; private set; }
    }
}
