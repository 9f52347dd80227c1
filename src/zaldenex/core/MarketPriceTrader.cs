/*
 * Sends the limit orders of the price ladder (GridTradePanel): one click gives a price, a side, a
 * volume and an offset mode (MarketPriceTradeType). The fixed modes send one order with that
 * offset; the two automatic modes first close the free opposite position (yesterday's or today's
 * first, as the mode says, where the exchange tells them apart) and open the rest.
 */
using System;

using VellaTro.dll;
using VellaTro.tdcore;
using VellaTro.utility;

namespace zaldenex.core
{
    public class MarketPriceTrader
    {
        public static void SubmitOrder(FutTradeAccount account, UIInstrumentData inst, double price, bool isBuy, int vol, MarketPriceTradeType tradeType)
        {
            if (account == null || inst == null || vol <= 0)
                return;

            switch (tradeType)
            {
                case MarketPriceTradeType.OPEN:
                    Send(account, inst, price, isBuy, vol, OrderOffset.OPEN);
                    return;
                case MarketPriceTradeType.CLOSE:
                case MarketPriceTradeType.CLOSE_YESTODAY:
                    Send(account, inst, price, isBuy, vol, OrderOffset.CLOSE);
                    return;
                case MarketPriceTradeType.CLOSE_TODAY:
                    Send(account, inst, price, isBuy, vol, OrderOffset.CLOSE_TODAY);
                    return;
            }

            // 自动开平: 买平空头, 卖平多头, 不足部分开仓
            int left = vol;
            UIPositionData pos = isBuy ? account.GetShortPosition(inst.code) : account.GetLongPosition(inst.code);
            if (pos != null)
            {
                if (AlvofenDll.isSHHF(inst.exchId))
                {
                    // FrozenVol counts today's and earlier frozen lots together.
                    int hisFree = Math.Max(0, pos.getHisVol() - (pos.FrozenVol - pos.FrozenTodayVol));
                    int todayFree = Math.Max(0, pos.getTodayVol() - pos.FrozenTodayVol);
                    if (tradeType == MarketPriceTradeType.AUTO_CLOSE_TODAY_FIRST)
                    {
                        if (!SendPart(account, inst, price, isBuy, ref left, todayFree, OrderOffset.CLOSE_TODAY))
                            return;
                        if (!SendPart(account, inst, price, isBuy, ref left, hisFree, OrderOffset.CLOSE))
                            return;
                    }
                    else
                    {
                        if (!SendPart(account, inst, price, isBuy, ref left, hisFree, OrderOffset.CLOSE))
                            return;
                        if (!SendPart(account, inst, price, isBuy, ref left, todayFree, OrderOffset.CLOSE_TODAY))
                            return;
                    }
                }
                else
                {
                    int free = Math.Max(0, pos.Vol - pos.FrozenVol);
                    if (!SendPart(account, inst, price, isBuy, ref left, free, OrderOffset.CLOSE))
                        return;
                }
            }
            if (left > 0)
            {
                Send(account, inst, price, isBuy, left, OrderOffset.OPEN);
            }
        }

        /// <summary>
        /// Sends up to `free` of the volume left with the given offset; false when the send fails.
        /// </summary>
        private static bool SendPart(FutTradeAccount account, UIInstrumentData inst, double price, bool isBuy, ref int left, int free, OrderOffset offset)
        {
            int n = Math.Min(left, free);
            if (n <= 0)
                return true;
            if (!Send(account, inst, price, isBuy, n, offset))
                return false;
            left -= n;
            return true;
        }

        private static bool Send(FutTradeAccount account, UIInstrumentData inst, double price, bool isBuy, int vol, OrderOffset offset)
        {
            AlvofenDll.SubmitOrderData order = new AlvofenDll.SubmitOrderData();
            order.accId = account.AccountId;
            order.srcId = 0;
            order.exchId = inst.exchId;
            order.code = inst.code;
            order.priceType = (byte)OrderPriceType.LIMIT_PRICE;
            order.priceValue = price;
            order.isBuy = (byte)(isBuy ? 1 : 0);
            order.vol = vol;
            order.offset = (byte)offset;
            // A return of 0 means the send failed.
            long ret = AlvofenDll.sendOrderWithTimeout(ref order, 0);
            if (ret == 0)
            {
                Helper.showErrorMsg("提交报单失败!");
                return false;
            }
            return true;
        }
    }
}
