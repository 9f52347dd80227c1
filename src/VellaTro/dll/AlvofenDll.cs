/*
 * Binds to the native trading engine (alvofen.dll): accounts and their broker counters, orders,
 * positions, assets, reference and market data, the built-in algos, the strategy service,
 * position sync, risk triggers and bank transfers. It also defines the structs the engine hands
 * over (sequential, strings inline as fixed ANSI buffers), the callback delegates, the enums and
 * codes the callers name, and a few managed helpers on those codes.
 * initEngine must run first and releaseEngine last. Callbacks that the engine keeps (the reg*
 * functions, synAccountPosition) are held in static fields here so the garbage collector cannot
 * free them while native code still calls them; a callback handed to a query or command is called
 * before that call returns. Functions returning IntPtr (except startTradeLoginTest's test handle)
 * give a pointer to an ErrorInfo whose errId is 0 when all went well.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace VellaTro.dll
{
    // The two order-code enums stand beside AlvofenDll, not in it, so that files importing
    // VellaTro.dll name them directly.
    // 开平标志（SubmitOrderData.offset / OrderData.offset）
    public enum ORDER_OFFSET
    {
        /// <summary>
        /// IsOpen and getOffsetDirection both test against this value, so 0 is the only offset read
        /// as opening; every other number, including ones outside this enum, is treated as some
        /// kind of close.
        /// </summary>
        OPEN_OFFSET_KAICANG = 0,          // 开仓
        /// <summary>
        /// getOffsetDirection gives this value and any unlisted number the same plain "平" text;
        /// only the close-today value gets its own wording.
        /// </summary>
        CLOSE_OFFSET_CLOSEYESTERDAY = 1,  // 平仓（平昨）
        /// <summary>
        /// This is the only offset that gets the "平今" suffix, so getOffsetDirection(0, 2) yields
        /// "卖平今" while getOffsetDirection(1, 1) yields "买平".
        /// </summary>
        CLOSE_OFFSET_TODAY_POSITION = 2,  // 平今
    }

    // 报价类型（SubmitOrderData.priceType），与 VellaTro.dll.OrderPriceType 的编号相同
    public enum ORDER_PRICE_TYPE
    {
        /// <summary>
        /// These numbers are also indexes into m_priceTypeNames, so
        /// GetPriceTypeName((int)LIMIT_PRICE) returns "限价"; renumbering a member or inserting one
        /// in the middle shifts every name after it.
        /// </summary>
        LIMIT_PRICE = 0,   // 限价
        ASK_PRICE = 1,     // 对手价
        MARKET_PRICE = 2,  // 市价
        NEW_PRICE = 3,     // 最新价
        BEST_PRICE = 4,    // 排队价
    }

    /// <summary>
    /// Everything here is static; the engine behind it is one per process, so there is no instance
    /// to create or dispose.
    /// </summary>
    public static class AlvofenDll
    {
        /// <summary>
        /// Every DllImport below names the library through this constant; changing it retargets all
        /// entry points at once.
        /// </summary>
        public const string DLL_NAME = "alvofen.dll";

        #region 引擎

        /// <summary>
        /// The bool result is marshalled with the default four-byte Win32 BOOL convention, so the
        /// native side must return an int-sized value.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern bool initEngine();
        /// <summary>
        /// Nothing here clears the static delegate fields, so the registered callbacks stay
        /// referenced after the engine is released.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void releaseEngine();

        #endregion

        #region 枚举与常量

        // 账户状态（addAccount 时的初始值）
        public enum ACCOUNT_STATUS
        {
            /// <summary>
            /// The only named account status; an AccountData prepared for addAccount starts with
            /// status set to this value, cast to int.
            /// </summary>
            NOT_LOGIN = 0,
        }

        // 账户性质
        public enum CHARACTER_TYPE
        {
            /// <summary>
            /// AccountData.character is a byte, so this value has to be cast to byte when it is
            /// stored there.
            /// </summary>
            NORMAL = 0,
        }

        // 柜台类型，接着 VellaTro.dll.CounterType 编号（AccountData.counterType 两者都用）
        public enum COUNTER_TYPE
        {
            /// <summary>
            /// CounterNameList has no entry for this counter type, so a list built from it alone
            /// will not offer this counter.
            /// </summary>
            ZFT = 7,
        }

        // 产品类型，与 InstrumentData.productType / ProductData.productType 的编号相同
        public enum ProductTypeEnum
        {
            /// <summary>
            /// Both productType fields are bytes, so compare them as (byte)ProductTypeEnum.FUTURES
            /// or widen the byte to int first.
            /// </summary>
            FUTURES = 1,
        }

        // 登录状态，与 FutTradeAccount.AccountStatus 的编号相同
        public enum BQTD_LogonStatus
        {
            /// <summary>
            /// Only LOGON_STATUS_TRADE means the account can trade; test for that value exactly
            /// rather than with greater or less than, since 3 is a failure that sorts above it.
            /// </summary>
            LOGON_STATUS_NONE = 0,    // 未连接（1 为已连接）
            LOGON_STATUS_TRADE = 2,   // 登录完成，可交易
            LOGON_STATUS_FAIL = 3,    // 登录失败
        }

        // 报单状态，与 VellaTro.dll.OrderStatus 的编号相同；撤单请求与撤单失败另有编号
        public enum BQFtdcOrderStatusType
        {
            /// <summary>
            /// Values 2 and 4 are not named here; code converting these to or from OrderStatus
            /// relies on the shared numbering, not on these names.
            /// </summary>
            OST_ALGO_FAIL = 1,        // 本地检查拒绝
            OST_INSERT_FAIL = 3,      // 报单被拒绝
            OST_INSERT_SUCCESS = 5,   // 报单已接受
            OST_CANCEL = 6,           // 已撤单
            OST_PART_TRADED = 7,      // 部分成交
            OST_ALL_TRADED = 8,       // 全部成交
            /// <summary>
            /// A cancel request that has only been sent is not final; the order may still fill
            /// before the cancel lands.
            /// </summary>
            OST_WITHDRAW_INSERT = 9,  // 撤单已提交
            OST_WITHDRAW_FAIL = 10,   // 撤单失败
        }

        // 网格策略的品种类型（createST 的 stType）
        public enum InstType
        {
            /// <summary>
            /// createST takes the kind as a plain int, so pass (int)InstType.QH.
            /// </summary>
            QH = 1,  // 期货
        }

        /// <summary>
        /// The position in this array is the ORDER_PRICE_TYPE value: five names for the values 0 to
        /// 4.
        /// </summary>
        private static readonly string[] m_priceTypeNames = { "限价", "对手价", "市价", "最新价", "排队价" };

        /// <summary>
        /// Turns a price-type number into its display name, for example 2 gives "市价"; an unknown
        /// number such as 7 comes back as the text "7" instead of throwing.
        /// </summary>
        public static string GetPriceTypeName(int priceType)
        {
            // The range check keeps negative or too-large numbers from indexing past the array; -1
            // falls through to the numeric text "-1".
            if (priceType >= 0 && priceType < m_priceTypeNames.Length)
                return m_priceTypeNames[priceType];
            return priceType.ToString();
        }

        /// <summary>
        /// The getter returns the same list instance on every call, and the list can be changed, so
        /// an entry added or removed by one caller is seen by all.
        /// </summary>
        public static List<CounterNode> CounterNameList { get; } = new List<CounterNode>
        {
            new CounterNode { counterName = "CTP", counterType = CounterType.COUNTER_CTP },
            new CounterNode { counterName = "快牛", counterType = CounterType.COUNTER_KN },
            new CounterNode { counterName = "瑞航", counterType = CounterType.COUNTER_RH },
            new CounterNode { counterName = "极星", counterType = CounterType.COUNTER_XGJ },
            new CounterNode { counterName = "牛股简", counterType = CounterType.COUNTER_NGJ },
            new CounterNode { counterName = "极星杰超", counterType = CounterType.COUNTER_ESTAP },
            new CounterNode { counterName = "OpenCTP", counterType = CounterType.COUNTER_OPENCTP },
        };

        // 开仓为 0，其余（平仓、平今）都是平仓
        public static bool IsOpen(int offset)
        {
            // Only offset 0 opens, so IsOpen(1) and IsOpen(2) are both false, and so is an
            // unexpected value such as IsOpen(5).
            return offset == (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG;
        }

        // 终结状态：被拒绝、已撤单、全部成交
        public static bool isCompletedStatus(OrderStatus status)
        {
            // An order in any status not listed, such as partly filled or with a cancel request
            // pending, is still live and returns false.
            switch (status)
            {
                // All three rejection statuses are final, whichever stage turned the order down.
                case OrderStatus.ORDER_INSERT_ERR_CTP:
                case OrderStatus.ORDER_INSERT_ERR_EXCH:
                case OrderStatus.ORDER_INSERT_ERR_REJECT:
                case OrderStatus.ORDER_CANCEL_SUCESS:
                case OrderStatus.ORDER_TRADE_ALL:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds the direction-and-offset label shown for an order or trade, for example (1, 0)
        /// gives "买开" and (0, 2) gives "卖平今".
        /// </summary>
        public static string getOffsetDirection(int isBuy, int offset)
        {
            // Only isBuy equal to 1 means buy; 0 or any other number is shown as sell.
            string dir = isBuy == 1 ? "买" : "卖";
            // The open test comes first, so a non-zero offset never gets the "开" suffix.
            if (offset == (int)ORDER_OFFSET.OPEN_OFFSET_KAICANG)
                return dir + "开";
            // Only the close-today offset gets "平今"; every remaining value falls through to the
            // plain close label below.
            if (offset == (int)ORDER_OFFSET.CLOSE_OFFSET_TODAY_POSITION)
                return dir + "平今";
            // Offset 1 and any unlisted offset end up here, so an unknown value is labelled as an
            // ordinary close rather than rejected.
            return dir + "平";
        }

        /// <summary>
        /// Counter times are HHmmss followed by six digits of microseconds. A trading day starts
        /// with the night session, so times from 18:00 on count as earlier than the morning.
        /// </summary>
        public static int CompareCounterTime(long t1, long t2)
        {
            // The result follows long.CompareTo: negative, zero or positive; for 21:00:00
            // (210000000000) against 09:00:00 (90000000000) the keys are -30000000000 and
            // 90000000000, so the night time sorts first.
            return CounterTimeKey(t1).CompareTo(CounterTimeKey(t2));
        }

        /// <summary>
        /// Maps a counter time onto a scale where the trading day's night session comes before its
        /// morning; the result is used only for ordering, never shown.
        /// </summary>
        private static long CounterTimeKey(long t)
        {
            // Dividing by 10^10 drops mmss and the six microsecond digits, leaving the hour; from
            // 18 on, 24 hours in the same format are subtracted, so 18:00:00 becomes -60000000000
            // and 23:00:00 becomes -10000000000, both below 00:30:00 (3000000000).
            return t / 10000000000L >= 18 ? t - 240000000000L : t;
        }

        #endregion

        #region 结构

        /// <summary>
        /// Functions returning IntPtr point at one of these; read it with Marshal.PtrToStructure
        /// and check errId before using errMsg.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ErrorInfo
        {
            /// <summary>
            /// 0 when the call worked; any other value means errMsg holds the reason.
            /// </summary>
            public int errId;
            /// <summary>
            /// The text sits inline in a 256-byte buffer, which is part of the struct size, so the
            /// buffer length must match the native struct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string errMsg;
        }

        /// <summary>
        /// qryExchange delivers one of these per exchange through ExchangeCallBack.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ExchangeData
        {
            /// <summary>
            /// The number the other structs carry in their exchId fields, and the one getExchName
            /// and isSHHF take.
            /// </summary>
            public int exchId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string name;
        }

        /// <summary>
        /// qryProduct delivers one of these per product; the volume limits and tick repeat per
        /// contract in InstrumentData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct ProductData
        {
            /// <summary>
            /// Fields are read in declaration order at native offsets, so adding, removing or
            /// reordering any field here shifts every later field and garbles the rest of the
            /// record.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string productId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string productName;
            public int exchId;
            /// <summary>
            /// A single byte followed by an int: with sequential layout the int is aligned after
            /// padding, and the native struct must have the same padding.
            /// </summary>
            public byte productType;
            public int volumeMultiple;
            /// <summary>
            /// The minimum price step; prices shown or submitted for this product are multiples of
            /// it.
            /// </summary>
            public double priceTick;
            public int maxMarketOrderVolume;
            public int minMarketOrderVolume;
            public int maxLimitOrderVolume;
            public int minLimitOrderVolume;
        }

        /// <summary>
        /// qryInstrument and qryActiveInstrument deliver one of these per contract through
        /// InstrumentCallBack.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct InstrumentData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string name;
            public int exchId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string productID;
            public byte productType;      // 1 期货 2 期权 3 组合 6 现货期权
            /// <summary>
            /// Holds a character code, so compare with (byte)'1', not with the number 1.
            /// </summary>
            public byte instLifePhase;    // '1' 上市
            /// <summary>
            /// Unlike instLifePhase, this flag holds the number 1, not a character code.
            /// </summary>
            public byte isTrading;        // 1 可交易
            public byte isCall;           // 期权：1 看涨 0 看跌
            public double strikePrice;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string underly;        // 标的合约
            /// <summary>
            /// The date text sits in a 12-byte buffer; parse it with the yyyyMMdd pattern, and
            /// expect an empty string when the engine leaves it blank.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string expireDate;     // yyyyMMdd
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string startDelivDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 12)]
            public string endDelivDate;
            /// <summary>
            /// Contract size: price times this gives the money value of one lot.
            /// </summary>
            public int volumeMultiple;
            public double priceTick;
            public int maxMarketOrderVolume;
            public int minMarketOrderVolume;
            public int maxLimitOrderVolume;
            public int minLimitOrderVolume;
        }

        /// <summary>
        /// String buffers here are 9 and 31 bytes, not the 32 used elsewhere, so sizes must not be
        /// copied across from the other structs.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CThostFtdcDepthMarketDataField
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string TradingDay;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
            public string InstrumentID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string ExchangeID;
            public double LastPrice;
            public double PreSettlementPrice;
            public double PreClosePrice;
            public double OpenPrice;
            public double HighestPrice;
            public double LowestPrice;
            /// <summary>
            /// Volume is an int while OpenInterest and Turnover are doubles; keep these types,
            /// since a change of width moves every later field.
            /// </summary>
            public int Volume;
            public double Turnover;
            public double OpenInterest;
            public double UpperLimitPrice;
            public double LowerLimitPrice;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 9)]
            public string UpdateTime;
            /// <summary>
            /// The milliseconds go with UpdateTime, which holds only whole seconds of the quote
            /// time.
            /// </summary>
            public int UpdateMillisec;
            /// <summary>
            /// Only one level of bids and asks is carried, so depth beyond the best price is not
            /// available from this struct.
            /// </summary>
            public double BidPrice1;
            public int BidVolume1;
            public double AskPrice1;
            public int AskVolume1;
            public double AveragePrice;
        }

        /// <summary>
        /// Filled by qryAccount and passed by reference to addAccount, updateAccount and
        /// startTradeLoginTest; id is left for addAccount to fill on success.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct AccountData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string nick;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string investorId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string password;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string brokerNo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string brokerName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string accountType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string accountTypeName;
            /// <summary>
            /// The longest buffer in the struct, 512 bytes, since it holds the trade address text.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string tradeAddress;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string authCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string appID;
            /// <summary>
            /// Holds an ACCOUNT_STATUS value as int; a new account is set to NOT_LOGIN before
            /// addAccount.
            /// </summary>
            public int status;
            /// <summary>
            /// Holds a CHARACTER_TYPE value narrowed to a byte.
            /// </summary>
            public byte character;
            /// <summary>
            /// Holds either a CounterType or a COUNTER_TYPE number, since the two numberings do not
            /// overlap.
            /// </summary>
            public int counterType;
        }

        /// <summary>
        /// Delivered by qryAccountAsset and qryALLAccountAsset and pushed through
        /// regAccountAssetUpdate, always as a copy of the account's current figures.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct AssetData
        {
            /// <summary>
            /// Only 8 bytes, enough for a short currency code.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
            public string currency;
            public double preBalance;
            public double balance;
            /// <summary>
            /// Funds free for new orders; withdrawQuota is kept as a separate figure.
            /// </summary>
            public double avail;
            public double margin;
            public double frozenMargin;
            public double commission;
            public double frozenCommission;
            public double closeProfit;
            public double positionProfit;
            public double deposit;
            public double withdraw;
            public double withdrawQuota;
        }

        /// <summary>
        /// The same layout serves live pushes, qryAccountOrder arrays, history queries and strategy
        /// order queries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct OrderData
        {
            /// <summary>
            /// The key used to cancel: CancelOrderData.ordId takes this value.
            /// </summary>
            public long ordId;
            public long srcId;           // 来源（策略）编号，0 为手工
            public int exchId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            /// <summary>
            /// A byte here, while getOffsetDirection takes an int, so widen it when calling.
            /// </summary>
            public byte isBuy;
            public byte offset;
            /// <summary>
            /// Despite the name this is the price type, so pass it to GetPriceTypeName rather than
            /// treating it as a true or false flag.
            /// </summary>
            public int isLimit;          // 报价类型 ORDER_PRICE_TYPE
            public double price;
            public int originalVol;
            public int tradedVol;
            public double frozenCash;
            /// <summary>
            /// Cast to OrderStatus before calling isCompletedStatus.
            /// </summary>
            public int status;           // OrderStatus
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string statusMsg;
            /// <summary>
            /// Compare submitTime and updateTime with CompareCounterTime, not plain &lt;, or
            /// night-session orders sort after the morning ones of the same trading day.
            /// </summary>
            public long submitTime;      // HHmmss + 6 位微秒
            public long updateTime;
            public int tradingDay;       // yyyyMMdd
        }

        /// <summary>
        /// Here isBuy and offset are ints while OrderData stores them as bytes, so code moving
        /// values between the two needs casts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct TradeData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string id;
            /// <summary>
            /// Ties the fill to its order; several trades can share one ordId when an order fills
            /// in parts.
            /// </summary>
            public long ordId;
            public long srcId;
            public int exchId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            public int isBuy;
            public int offset;
            public double price;
            public int vol;
            public long datetime;        // HHmmss + 6 位微秒
        }

        /// <summary>
        /// strategyId 0 marks the account's own position; other values split positions by strategy.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PositionData
        {
            public long day;             // yyyyMMdd
            public long strategyId;      // 0 为账户持仓
            public int exchId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            /// <summary>
            /// An int here but a byte in PositionDetailData; both are flags, with 1 for long.
            /// </summary>
            public int isLong;
            public int volume;
            /// <summary>
            /// todayVol plus hisVol split the position by opening day, which matters when closing
            /// with the today or earlier-day offset.
            /// </summary>
            public int todayVol;
            public int hisVol;
            /// <summary>
            /// Volume tied up by pending close orders; the amount free to close is volume less
            /// frozenVol, as far as this struct shows.
            /// </summary>
            public int frozenVol;
            public int frozenTodayVol;
            public double avgPrice;
            public double margin;
            public double settlePrice;
            public double profit;
            public int openVol;
            public double openAmount;
            public int closeVol;
            public double closeAmount;
            public double closeProfit;
            public double commission;
        }

        /// <summary>
        /// One open fill that is still held, keyed by the opening trade id; closeVol counts how
        /// much of it has been closed.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PositionDetailData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string id;            // 开仓成交编号
            public long time;            // HHmmss + 6 位微秒
            public long srcId;
            public int exchId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            public byte isLong;
            public int volume;
            public double price;
            public int closeVol;
        }

        /// <summary>
        /// Passed by reference to sendOrderWithTimeout and submitOrderWithTimeout; every field must
        /// be set, since blank strings or zeros are sent as they are.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SubmitOrderData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string accId;
            public long srcId;
            public int exchId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            /// <summary>
            /// A byte, so store (byte)ORDER_PRICE_TYPE.LIMIT_PRICE and so on; priceValue is the
            /// price sent with the chosen type.
            /// </summary>
            public byte priceType;       // ORDER_PRICE_TYPE
            public double priceValue;
            public int vol;
            public byte isBuy;
            /// <summary>
            /// A byte; store (byte)ORDER_OFFSET values here.
            /// </summary>
            public byte offset;          // ORDER_OFFSET
        }

        /// <summary>
        /// An array of these goes to cancelOrders, each naming the account, order and strategy of
        /// one order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CancelOrderData
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string accId;
            public long ordId;
            public long srcId;
        }

        /// <summary>
        /// Each rate comes both as a share of money and as an amount per lot, for opening, closing
        /// and closing today.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct CommissionRatio
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            public int exchId;
            public double openRatioByMoney;
            public double openRatioByVolume;
            public double closeRatioByMoney;
            public double closeRatioByVolume;
            public double closeTodayRatioByMoney;
            public double closeTodayRatioByVolume;
        }

        /// <summary>
        /// Long and short margins each come both as a share of money and as an amount per lot.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct MarginRatio
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            public int exchId;
            public double longMarginRatioByMoney;
            public double longMarginRatioByVolume;
            public double shortMarginRatioByMoney;
            public double shortMarginRatioByVolume;
        }

        /// <summary>
        /// qryBankAccount delivers one of these per bank account linked to the trading account.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct BankAccount
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
            public string bankAccount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string accountID;
        }

        /// <summary>
        /// A single transfer record, delivered both for the history from qryBankAccountTransfer and
        /// as the result of transferAccounts.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct BankTransferSerial
        {
            /// <summary>
            /// An int flag here, while transferAccounts takes the direction as a bool.
            /// </summary>
            public int b2f;              // 1 银转期，0 期转银
            /// <summary>
            /// Date and time in one number, unlike the order and trade times, which hold only the
            /// time of day.
            /// </summary>
            public long tradeTime;       // yyyyMMddHHmmss
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string bankSerial;
            public double tradeAmount;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string errorMsg;
        }

        /// <summary>
        /// Settings for copying the master account's positions onto the target account, passed by
        /// reference to synAccountPosition and cmpAccountPosition.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct SyncAccountParam
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string targetAccId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string masterAccId;
            /// <summary>
            /// An int flag: non-zero asks for the reversed mode.
            /// </summary>
            public int isReversed;
            /// <summary>
            /// A double so that volumes can be scaled by fractions as well as whole multiples.
            /// </summary>
            public double rate;
            public int execPriceType;
            public int execPriceAddTick;
            public int orderMaxVol;
            public int cancelByTimeout;
            public int cancelByPriceTick;
            public int traceRetryTimes;
            public int traceOrderTimeout;
            public int tracePriceType;
            public int traceAddPriceTick;
        }

        // 策略（条件单、网格）状态推送
        [StructLayout(LayoutKind.Sequential)]
        public struct DualTrackSTStatus
        {
            /// <summary>
            /// The strategy id that createST hands back and that modifyST and controlST take.
            /// </summary>
            public long stId;
            public int stType;
            public int status;
            public int sumBuyVol;
            public int sumSellVol;
            public double sumBuyAmount;
            public double sumSellAmount;
            public int profitCount;
            public int loseCount;
        }

        /// <summary>
        /// Embedded inline in INSTExecStatusData and GridALevelTradeInfo, so a change to its size
        /// moves every later field in both.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LegTradeData
        {
            public int buyPosition;
            public int sellPosition;
            public int sumBuyVol;
            public int sumSellVol;
            public double sumBuyAmount;
            public double sumSellAmount;
        }

        /// <summary>
        /// Pushed through regUpdateGridStatusNtf; leg1TradeData and exec1StatData each take the
        /// full size of LegTradeData.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct INSTExecStatusData
        {
            public long instId;
            public int status;
            public LegTradeData leg1TradeData;
            /// <summary>
            /// Check this before reading exec1StatData; with a negative value that block carries no
            /// level data.
            /// </summary>
            public int execLevel;        // 负数表示不带级次数据
            public LegTradeData exec1StatData;
        }

        /// <summary>
        /// One level number with its leg totals, a fixed-size record.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct GridALevelTradeInfo
        {
            public int level;
            public LegTradeData leg;
        }

        /// <summary>
        /// Every algo status struct starts with updateSec and status, in that order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct AlgoOrderStatus
        {
            /// <summary>
            /// Because every algo status struct starts with these two ints, a handler can read them
            /// from the status pointer before it knows the full struct type.
            /// </summary>
            public int updateSec;
            public int status;
            public int tradeVolume;
            public int orderVolume;
            public double tradeAvg;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AlgoMoveOrderStatus
        {
            public int updateSec;
            public int status;
            public int tradeVolume;
            public int orderVolume;
            /// <summary>
            /// moveBasePrice and moveStopPrice sit between orderVolume and tradeAvg, so this layout
            /// is not AlgoOrderStatus with fields added at the end.
            /// </summary>
            public double moveBasePrice;
            public double moveStopPrice;
            public double tradeAvg;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct AlgoDLegStatus
        {
            public int updateSec;
            public int status;
            /// <summary>
            /// Separate volume and average per leg; there is no single combined total.
            /// </summary>
            public int leg1TradeVolume;
            public int leg2TradeVolume;
            public double leg1TradeAvg;
            public double leg2TradeAvg;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TrendAlgoStatus
        {
            public int updateSec;
            public int status;
            public int buySumVol;
            public int sellSumVol;
            public double openPrice;
            public double buyAvg;
            public double sellAvg;
            public double profitAmount;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct TrendAlgoEXStatus
        {
            public int updateSec;
            public int status;
            public int stages;
            public int alreadyOpenTimes;
            public int profitAppendTimes;
            public int lossAppendTimes;
            public int abandonAppendTimes;
            public int profitTimes;
            public int lossTimes;
            public int buySumVol;
            public int sellSumVol;
            public double openPrice;
            public double profitAddOpenPrice;
            public double lossAddOpenPrice;
            public double buyAvg;
            public double sellAvg;
            /// <summary>
            /// Compare with double.MaxValue before showing it, or the placeholder appears as a huge
            /// profit.
            /// </summary>
            public double profitAmount;  // double.MaxValue 表示无
        }

        /// <summary>
        /// Field for field the same layout as TrendAlgoEXStatus, yet a separate type, so a change
        /// to one does not carry over to the other.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TrendAlgoA3Status
        {
            public int updateSec;
            public int status;
            public int stages;
            public int alreadyOpenTimes;
            public int profitAppendTimes;
            public int lossAppendTimes;
            public int abandonAppendTimes;
            public int profitTimes;
            public int lossTimes;
            public int buySumVol;
            public int sellSumVol;
            public double openPrice;
            public double profitAddOpenPrice;
            public double lossAddOpenPrice;
            public double buyAvg;
            public double sellAvg;
            public double profitAmount;  // double.MaxValue 表示无
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct ShikarAlgoStatus
        {
            public int updateSec;
            public int status;
            public int buySumVol;
            public int sellSumVol;
            public double openPrice;
            public double buyAvg;
            public double sellAvg;
            public double profitAmount;
            /// <summary>
            /// The two prices after profitAmount are specific to this algo and exist in no other
            /// status struct.
            /// </summary>
            public double movePrice;
            public double safePrice;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FlexOrderStatus
        {
            public int updateSec;
            public int status;
            public int tradeVolume;
            public int orderVolume;
            public double tradeAvg;
            /// <summary>
            /// The first five fields match AlgoOrderStatus exactly; retryTimes follows them.
            /// </summary>
            public int retryTimes;
        }

        // 算法子单元（UA1/UA3 的每一笔开仓）状态
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct AlgoUnitStatus
        {
            public long algoId;
            /// <summary>
            /// A long here, while changeAlgoUnit takes the unit number as an int, so a cast is
            /// needed when acting on a unit.
            /// </summary>
            public long unitNo;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string code;
            public int isBuy;
            public int status;           // 0 持仓中 1 平仓中 2 已平仓 3 已放弃
            public int openVol;
            public double openPrice;
            public int closeVol;
            public double closePrice;
            public double closeProfit;
            /// <summary>
            /// Seconds counter as in the algo status structs' updateSec.
            /// </summary>
            public int updateSec;
        }

        #endregion

        #region 回调

        /// <summary>
        /// All delegates use Cdecl to match the engine's calling convention; string parameters
        /// arrive as ANSI text, the default for delegate marshalling.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void LoginAuth2CallBack(IntPtr test, string accId, int expire, string serialID);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AccountStatusCallBack(string accId, int status, int errID, string errMsg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateAssetCallBack(string accId, ref AssetData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdatePositionCallBack(string accId, ref PositionData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdatePositionDetailCallBack(string accId, ref PositionDetailData item);
        /// <summary>
        /// isFromQry is a byte flag; test it against 0 instead of comparing with 1.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateOrderCallBack(string accId, ref OrderData item, byte isFromQry);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateTradeCallBack(string accId, ref TradeData item, byte isFromQry);
        /// <summary>
        /// The only push with no account id: quotes are shared by every account.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MarketDataCallBack(ref CThostFtdcDepthMarketDataField data);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateCommissionRatioCallBack(string accId, ref CommissionRatio item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateMarginRatioCallBack(string accId, ref MarginRatio item);
        /// <summary>
        /// The status pointer leads to one of the algo status structs; the pointer itself does not
        /// tell which, so the handler picks the type before calling Marshal.PtrToStructure, and the
        /// shared updateSec and status prefix can be read first.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AlgoStatusCallBack(string accId, int algoKind, long algoId, IntPtr status);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AlgoUnitStatusCallBack(string accId, ref AlgoUnitStatus item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OrderCancelTimesCallBack(string accId, string code, int cancelTimes);
        /// <summary>
        /// The userParam pointer is passed through as it stands; the delegate does not read it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SettlementInfoCallBack(string content, IntPtr userParam);
        /// <summary>
        /// createTime arrives as text, unlike the numeric times in the structs.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RiskLogCallBack(string createTime, int riskType, string accId, string message);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateGridStatusCallBack(ref INSTExecStatusData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UpdateSTCallBack(ref DualTrackSTStatus item);
        /// <summary>
        /// Strategy edits come back as JSON text, without an error number.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ModifySTCallBack(string json);
        /// <summary>
        /// A non-zero errNo carries the failure; the JSON arrives either way.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void CreateSTCallBack(string json, int errNo);
        /// <summary>
        /// status follows the numbering noted above synAccountPosition; 3 and 4 are both failures,
        /// only 3 allows a retry.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SynAccountPositionCallBack(ref SyncAccountParam param, int status);

        // 查询回调：每条记录调用一次
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AccountCallBack(ref AccountData item);
        /// <summary>
        /// Query callbacks like this one are not kept in static fields: the delegate passed as an
        /// argument stays alive for the length of the call, which covers every record.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ExchangeCallBack(ref ExchangeData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ProductCallBack(ref ProductData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InstrumentCallBack(ref InstrumentData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AssetCallBack(string accId, ref AssetData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void PositionCallBack(string accId, ref PositionData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void PositionDetailCallBack(string accId, ref PositionDetailData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void STOrderCallBack(string accId, ref OrderData item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void STTradeCallBack(string accId, ref TradeData item);
        /// <summary>
        /// Used by startTradeLoginTest and updateFirstPassword to report a result number and
        /// message.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void TestCallBack(int errNo, string errMsg);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void BankAccountCallBack(ref BankAccount item);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void BankTransferSerialCallBack(ref BankTransferSerial item);
        /// <summary>
        /// Reports a single bank balance for qryBankAccountMoney.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void MoneyCallBack(double money);
        /// <summary>
        /// One text value; used for order ids, strategy lists, assistant updates and the
        /// monitoring-centre address.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void StringCallBack(string value);
        /// <summary>
        /// Hands back an algo id together with its settings as JSON.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void AlgoJsonCallBack(long id, string json);
        /// <summary>
        /// levelArray points at levelCount records laid out back to back; read element i at
        /// levelArray plus i times Marshal.SizeOf of the record type, and read nothing when
        /// levelCount is 0.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void GridListCallBack(int instType, string algoJson, string assistantJson, int createTime,
            int status, IntPtr levelArray, int levelCount);

        /// <summary>
        /// Delegates the engine keeps after the registering call returns.
        /// </summary>
        private static LoginAuth2CallBack m_LoginAuth2CallBack = null;
        /// <summary>
        /// Each field holds the delegate last given to its reg wrapper; registering again replaces
        /// it, and the engine gets the new delegate in the same call.
        /// </summary>
        private static AccountStatusCallBack m_AccountStatusCallBack = null;
        /// <summary>
        /// Kept for asset pushes; overwriting it with another handler drops the old reference.
        /// </summary>
        private static UpdateAssetCallBack m_UpdateAssetCallBack = null;
        private static UpdatePositionCallBack m_UpdatePositionCallBack = null;
        private static UpdatePositionDetailCallBack m_UpdatePositionDetailCallBack = null;
        private static UpdateOrderCallBack m_UpdateOrderCallBack = null;
        private static UpdateTradeCallBack m_UpdateTradeCallBack = null;
        /// <summary>
        /// Keeps the market data handler alive for as long as quotes are pushed.
        /// </summary>
        private static MarketDataCallBack m_MarketDataCallBack = null;
        private static UpdateCommissionRatioCallBack m_CommissionRatioCallBack = null;
        private static UpdateMarginRatioCallBack m_MarginRatioCallBack = null;
        /// <summary>
        /// Keeps the algo status handler alive; one handler serves every algo kind.
        /// </summary>
        private static AlgoStatusCallBack m_AlgoStatusCallBack = null;
        private static AlgoUnitStatusCallBack m_AlgoUnitStatusCallBack = null;
        private static OrderCancelTimesCallBack m_OrderCancelTimesCallBack = null;
        private static RiskLogCallBack m_RiskLogCallBack = null;
        private static UpdateGridStatusCallBack m_UpdateGridStatusCallBack = null;
        private static UpdateSTCallBack m_UpdateSTCallBack = null;
        /// <summary>
        /// Set by synAccountPosition, the only non-reg function here whose delegate is kept.
        /// </summary>
        private static SynAccountPositionCallBack m_SynAccountPositionCallBack = null;

        #endregion

        #region 回调注册

        /// <summary>
        /// EntryPoint maps the private Imp name to the exported name, so the public wrapper can
        /// keep that name for itself.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "regLoginAuth2CallBack")]
        private static extern void regLoginAuth2CallBackImp(LoginAuth2CallBack cb);
        /// <summary>
        /// The field is assigned before the native call, so the delegate is already rooted when the
        /// engine first gets it; as a bare argument it would be kept alive only until the call
        /// returned.
        /// </summary>
        public static void regLoginAuth2CallBack(LoginAuth2CallBack cb)
        {
            // Storing the delegate first means no point arises after registration where the engine
            // holds a pointer to a delegate the garbage collector could reclaim.
            m_LoginAuth2CallBack = cb;
            regLoginAuth2CallBackImp(cb);
        }

        /// <summary>
        /// Same wrapper pattern: the field keeps the delegate, the Imp call hands it to the engine.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "regAccountStatusCallBack")]
        private static extern void regAccountStatusCallBackImp(AccountStatusCallBack cb);
        /// <summary>
        /// Passing null stores null and hands null to the engine; whether the engine accepts that
        /// is decided on its side.
        /// </summary>
        public static void regAccountStatusCallBack(AccountStatusCallBack cb)
        {
            m_AccountStatusCallBack = cb;
            regAccountStatusCallBackImp(cb);
        }

        /// <summary>
        /// The exported name differs from the delegate type's name, so EntryPoint keeps the binding
        /// right.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "regAccountAssetUpdate")]
        private static extern void regAccountAssetUpdateImp(UpdateAssetCallBack cb);
        /// <summary>
        /// Asset pushes for every account go through this single handler; the accId parameter tells
        /// the accounts apart.
        /// </summary>
        public static void regAccountAssetUpdate(UpdateAssetCallBack cb)
        {
            m_UpdateAssetCallBack = cb;
            regAccountAssetUpdateImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regAccountPositionUpdate")]
        private static extern void regAccountPositionUpdateImp(UpdatePositionCallBack cb);
        /// <summary>
        /// One handler for all position pushes; strategyId in the struct separates account and
        /// strategy positions.
        /// </summary>
        public static void regAccountPositionUpdate(UpdatePositionCallBack cb)
        {
            m_UpdatePositionCallBack = cb;
            regAccountPositionUpdateImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regAccountPositionDetailUpdate")]
        private static extern void regAccountPositionDetailUpdateImp(UpdatePositionDetailCallBack cb);
        /// <summary>
        /// Registers the per-fill position detail push, separate from the summary position push.
        /// </summary>
        public static void regAccountPositionDetailUpdate(UpdatePositionDetailCallBack cb)
        {
            m_UpdatePositionDetailCallBack = cb;
            regAccountPositionDetailUpdateImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regAccountOrderUpdate")]
        private static extern void regAccountOrderUpdateImp(UpdateOrderCallBack cb);
        /// <summary>
        /// Both live order updates and replayed query results come through here; isFromQry tells
        /// them apart.
        /// </summary>
        public static void regAccountOrderUpdate(UpdateOrderCallBack cb)
        {
            m_UpdateOrderCallBack = cb;
            regAccountOrderUpdateImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regAccountTradeUpdate")]
        private static extern void regAccountTradeUpdateImp(UpdateTradeCallBack cb);
        /// <summary>
        /// Trade pushes use the same isFromQry flag as order pushes.
        /// </summary>
        public static void regAccountTradeUpdate(UpdateTradeCallBack cb)
        {
            m_UpdateTradeCallBack = cb;
            regAccountTradeUpdateImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regMarketDataCallBack")]
        private static extern void regMarketDataCallBackImp(MarketDataCallBack cb);
        /// <summary>
        /// The handler is called for each quote of the codes passed to subscribe, and must return
        /// quickly enough to keep up with the flow.
        /// </summary>
        public static void regMarketDataCallBack(MarketDataCallBack cb)
        {
            m_MarketDataCallBack = cb;
            regMarketDataCallBackImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regCommissionRatioUpdate")]
        private static extern void regCommissionRatioUpdateImp(UpdateCommissionRatioCallBack cb);
        /// <summary>
        /// Receives the results of qryCommssionRatio; the loadCommssionRatio callback is separate
        /// and not kept here.
        /// </summary>
        public static void regCommissionRatioUpdate(UpdateCommissionRatioCallBack cb)
        {
            m_CommissionRatioCallBack = cb;
            regCommissionRatioUpdateImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regMarginRatioUpdate")]
        private static extern void regMarginRatioUpdateImp(UpdateMarginRatioCallBack cb);
        /// <summary>
        /// Receives the results of qryMarginRatio, paired with the commission wrapper above.
        /// </summary>
        public static void regMarginRatioUpdate(UpdateMarginRatioCallBack cb)
        {
            m_MarginRatioCallBack = cb;
            regMarginRatioUpdateImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regAlgoStatusCallBack")]
        private static extern void regAlgoStatusCallBackImp(AlgoStatusCallBack cb);
        /// <summary>
        /// Status changes of every built-in algo come through this one handler, with algoKind and
        /// algoId naming the algo.
        /// </summary>
        public static void regAlgoStatusCallBack(AlgoStatusCallBack cb)
        {
            m_AlgoStatusCallBack = cb;
            regAlgoStatusCallBackImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regAlgoUnitStatusCallBack")]
        private static extern void regAlgoUnitStatusCallBackImp(AlgoUnitStatusCallBack cb);
        /// <summary>
        /// Pushes changes of a single UA1 or UA3 unit, as a record separate from the algo's overall
        /// status.
        /// </summary>
        public static void regAlgoUnitStatusCallBack(AlgoUnitStatusCallBack cb)
        {
            m_AlgoUnitStatusCallBack = cb;
            regAlgoUnitStatusCallBackImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regAccOrderCancelTimesCB")]
        private static extern void regAccOrderCancelTimesCBImp(OrderCancelTimesCallBack cb);
        /// <summary>
        /// Reports the cancel count per account and code as an int.
        /// </summary>
        public static void regAccOrderCancelTimesCB(OrderCancelTimesCallBack cb)
        {
            m_OrderCancelTimesCallBack = cb;
            regAccOrderCancelTimesCBImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regRiskLogCallBack")]
        private static extern void regRiskLogCallBackImp(RiskLogCallBack cb);
        /// <summary>
        /// Risk events arrive as text, with riskType as a number.
        /// </summary>
        public static void regRiskLogCallBack(RiskLogCallBack cb)
        {
            m_RiskLogCallBack = cb;
            regRiskLogCallBackImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regUpdateGridStatusNtf")]
        private static extern void regUpdateGridStatusNtfImp(UpdateGridStatusCallBack cb);
        /// <summary>
        /// Grid status comes through this push, not through the algo status callback.
        /// </summary>
        public static void regUpdateGridStatusNtf(UpdateGridStatusCallBack cb)
        {
            m_UpdateGridStatusCallBack = cb;
            regUpdateGridStatusNtfImp(cb);
        }

        [DllImport(DLL_NAME, EntryPoint = "regUpdateSTNtf")]
        private static extern void regUpdateSTNtfImp(UpdateSTCallBack cb);
        /// <summary>
        /// Pushes DualTrackSTStatus records for strategies from the strategy service.
        /// </summary>
        public static void regUpdateSTNtf(UpdateSTCallBack cb)
        {
            m_UpdateSTCallBack = cb;
            regUpdateSTNtfImp(cb);
        }

        #endregion

        #region 基础数据与行情

        /// <summary>
        /// The callback runs once per exchange before the call returns, so the list is complete
        /// when it comes back.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryExchange(ExchangeCallBack cb);
        [DllImport(DLL_NAME)]
        public static extern int qryProduct(ProductCallBack cb);
        /// <summary>
        /// Filters by exchange and product id; InstrumentCallBack runs once for each contract that
        /// matches.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryInstrument(int exchId, string productId, InstrumentCallBack cb);
        // 主力合约
        [DllImport(DLL_NAME)]
        public static extern int qryActiveInstrument(InstrumentCallBack cb);
        // 返回 >0 表示有快照
        [DllImport(DLL_NAME)]
        public static extern int qryMarketData(string code, ref CThostFtdcDepthMarketDataField md);
        // type 1 订阅基础行情
        [DllImport(DLL_NAME)]
        public static extern int subscribe(string code, int type);
        // subscribeMode 位掩码：1 期货 2 组合 4 期权
        [DllImport(DLL_NAME)]
        public static extern void startMarket(int subscribeMode);
        /// <summary>
        /// Sets where quotes come from; it takes effect in the market connection opened by
        /// startMarket.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void setMarketAddress(string address);

        [DllImport(DLL_NAME, EntryPoint = "getExchName")]
        private static extern IntPtr getExchNameImp(int exchId);
        /// <summary>
        /// PtrToStringAnsi copies the native text into a managed string and gives null for a zero
        /// pointer; nothing here frees the pointer.
        /// </summary>
        public static string getExchName(int exchId)
        {
            // The Imp call and the copy happen together, so the native text is not kept beyond
            // this line.
            return Marshal.PtrToStringAnsi(getExchNameImp(exchId));
        }

        // 上期所、能源中心：平今须用平今指令
        [DllImport(DLL_NAME)]
        public static extern bool isSHHF(int exchId);

        // Black-76 隐含波动率，years 为剩余年数，rate 为无风险利率
        [DllImport(DLL_NAME)]
        public static extern double calcCallImpVol(double optPrice, double underlyingPrice, double strike, double years, double rate);
        /// <summary>
        /// Same parameters as the call version; call and put prices need their own function.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern double calcPutImpVol(double optPrice, double underlyingPrice, double strike, double years, double rate);

        /// <summary>
        /// Returns an ErrorInfo pointer, like the other IntPtr functions.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr downloadCodes(string accId);
        /// <summary>
        /// Returns an ErrorInfo pointer; check errId before relying on the result.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr createMainList(string accId);

        #endregion

        #region 账户

        /// <summary>
        /// AccountCallBack runs once per saved account.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryAccount(AccountCallBack cb);
        // 成功时填写 a.id
        [DllImport(DLL_NAME)]
        public static extern bool addAccount(ref AccountData a);
        /// <summary>
        /// Passed by reference, so values the engine writes back are visible in the caller's
        /// struct.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern bool updateAccount(ref AccountData a);
        // 登录结果经 AccountStatusCallBack 返回
        [DllImport(DLL_NAME)]
        public static extern void openAccount(string accId);
        /// <summary>
        /// Opposite of openAccount; the account stays saved.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void stopAccount(string accId);
        /// <summary>
        /// Deletes the saved account, unlike stopAccount.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void removeAccount(string accId);

        // 登录测试：返回前已调用 cb
        [DllImport(DLL_NAME)]
        public static extern IntPtr startTradeLoginTest(ref AccountData a, TestCallBack cb, int timeoutSec);
        /// <summary>
        /// Takes the test handle from startTradeLoginTest, so call it before releaseTradeTest.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void updateFirstPassword(IntPtr test, string oldPwd, string newPwd, TestCallBack cb, int timeoutSec);
        /// <summary>
        /// Ends the test started by startTradeLoginTest; do not use the handle after this.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void releaseTradeTest(IntPtr test);

        /// <summary>
        /// Returns an ErrorInfo pointer for the result.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr updateCTPLoginPassword(string accId, string oldPwd, string newPwd);
        /// <summary>
        /// Same shape as the login password change, but for the funds password.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr updateCTPMoneyPassword(string accId, string oldPwd, string newPwd);

        // 返回 1 表示成功
        [DllImport(DLL_NAME)]
        public static extern int qryAccountAsset(string accId, ref AssetData a);
        // 返回条数，array 指向连续的结构数组，用完以 releaseArrayPtr 释放
        [DllImport(DLL_NAME)]
        public static extern int qryAccountPosition(string accId, ref IntPtr array);
        /// <summary>
        /// Same array convention as qryAccountPosition: for count 3 and element size S, order i
        /// sits at array plus i times S; release the array when done.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryAccountOrder(string accId, ref IntPtr array);
        /// <summary>
        /// Each element is a TradeData; step by Marshal.SizeOf(typeof(TradeData)), not by
        /// OrderData's size.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryAccountTrade(string accId, ref IntPtr array);
        /// <summary>
        /// Takes the array pointer filled by qryAccountPosition, qryAccountOrder or
        /// qryAccountTrade.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void releaseArrayPtr(IntPtr array);

        /// <summary>
        /// strategyId 0 asks about the account's own position, as in PositionData; isBuy and
        /// isCloseToday choose which side and which part of it.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int getAvailPosition(string accId, long strategyId, string code, bool isBuy, bool isCloseToday);

        /// <summary>
        /// AssetCallBack runs once per account with the account id passed along.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryALLAccountAsset(AssetCallBack cb);
        [DllImport(DLL_NAME)]
        public static extern int qryHistoryAsset(string accId, int day, AssetCallBack cb);
        /// <summary>
        /// Reuses the push delegate type, so isFromQry arrives here too; a handler shared with the
        /// live push must tell the two apart by that flag.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryHistoryOrder(string accId, int day, UpdateOrderCallBack cb);
        [DllImport(DLL_NAME)]
        public static extern int qryHistoryTrade(string accId, int day, UpdateTradeCallBack cb);
        [DllImport(DLL_NAME)]
        public static extern int qryHistoryPosition(string accId, int day, PositionCallBack cb);
        [DllImport(DLL_NAME)]
        public static extern int qryHistoryPositionDetail(string accId, int day, PositionDetailCallBack cb);

        /// <summary>
        /// Orders placed by one strategy, found by its id.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryStrategyOrder(long stId, STOrderCallBack cb);
        /// <summary>
        /// Trades of one strategy, found by its id.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int qryStrategyTrade(long stId, STTradeCallBack cb);

        /// <summary>
        /// day is a string here, while the history queries above take an int; the result is an
        /// ErrorInfo pointer.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr qrySettlementInfo(string accId, string day, SettlementInfoCallBack cb, IntPtr userParam);
        // 返回错误码，0 为成功；cb 收到监控中心查询地址
        [DllImport(DLL_NAME)]
        public static extern int qryCFMMCTradingAccount(string accId, StringCallBack cb);

        // 银期转账
        [DllImport(DLL_NAME)]
        public static extern IntPtr qryBankAccount(string accId, BankAccountCallBack cb);
        /// <summary>
        /// Takes the bank and funds passwords and reports the balance through MoneyCallBack.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr qryBankAccountMoney(string accId, string bankAccId, string bankPwd, string cashPwd, MoneyCallBack cb);
        /// <summary>
        /// BankTransferSerialCallBack runs once per transfer in the history.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr qryBankAccountTransfer(string accId, string bankAccId, BankTransferSerialCallBack cb);
        /// <summary>
        /// b2f true moves money from bank to futures; the transfer record comes back through cb.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern IntPtr transferAccounts(string accId, string bankAccId, string bankPwd, string cashPwd, double amount, bool b2f, BankTransferSerialCallBack cb);

        // 费率：load 返回已缓存的，qry 的结果经 regCommissionRatioUpdate / regMarginRatioUpdate 返回
        [DllImport(DLL_NAME)]
        public static extern void loadCommssionRatio(string accId, UpdateCommissionRatioCallBack cb);
        /// <summary>
        /// Returns cached margin rates through its own callback; new queries go through
        /// qryMarginRatio.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void loadMarginRatio(string accId, UpdateMarginRatioCallBack cb);
        /// <summary>
        /// The result arrives through the delegate registered with regCommissionRatioUpdate, not
        /// through a callback here.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void qryCommssionRatio(string accId, string code, int exchId);
        /// <summary>
        /// The result arrives through the delegate registered with regMarginRatioUpdate.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void qryMarginRatio(string accId, string code, int exchId);

        #endregion

        #region 报单

        // 返回本地报单编号，0 为失败
        [DllImport(DLL_NAME)]
        public static extern long sendOrderWithTimeout(ref SubmitOrderData order, int timeout);
        // 同上；返回前以报单编号的文本调用 cb
        [DllImport(DLL_NAME)]
        public static extern long submitOrderWithTimeout(ref SubmitOrderData order, int timeout, StringCallBack cb);
        /// <summary>
        /// strategyId narrows the cancel to one strategy's orders.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void cancelAllOrder(string accId, long strategyId);
        /// <summary>
        /// strategyId narrows the close to one strategy's positions.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void closeAllPosition(string accId, long strategyId);
        /// <summary>
        /// The array is marshalled as a C array; count must not exceed list.Length, so passing
        /// list.Length is the usual choice.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void cancelOrders(CancelOrderData[] list, int count);

        #endregion

        #region 内置算法

        // 返回算法编号，0 为失败
        [DllImport(DLL_NAME)]
        public static extern long createBAlgo(string json, int algoType);
        /// <summary>
        /// Takes the changed settings as JSON; the bool tells whether the update was accepted.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern bool updateBAlgo(string json);
        /// <summary>
        /// Loads a saved algo from JSON without returning its id.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void loadBAlgo(string json, int algoType);
        /// <summary>
        /// The settings come back as JSON text through AlgoJsonCallBack, together with the algo id.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void getBAlgoJson(long algoId, AlgoJsonCallBack cb);
        /// <summary>
        /// Returns false when the algo could not start.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern bool startBAlgo(long algoId);
        /// <summary>
        /// Pauses the algo; startBAlgo can resume it.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void stopBAlgo(long algoId);
        /// <summary>
        /// Takes the same algo id as the other algo calls.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void cancelBAlgo(long algoId);
        // mode 0 全部平仓，1 盈利平仓
        [DllImport(DLL_NAME)]
        public static extern void closeBAlgo(long algoId, int mode);
        /// <summary>
        /// Opens the given volume through the algo.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void openBAlgo(long algoId, int vol);
        /// <summary>
        /// unitNo is an int here, while AlgoUnitStatus carries it as a long; cmd picks what is done
        /// to the unit.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void changeAlgoUnit(long algoId, int unitNo, int cmd);

        #endregion

        #region 策略服务

        /// <summary>
        /// Starts the strategy service; createST, modifyST and controlST act on it.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void startSTSystem();
        /// <summary>
        /// Stops the strategy service started by startSTSystem.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void stopSTSystem();
        /// <summary>
        /// The new strategy's JSON or the error comes back through cb; stType takes values such as
        /// (int)InstType.QH.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void createST(int stType, string json, CreateSTCallBack cb);
        /// <summary>
        /// The bool tells whether the change was accepted; the changed JSON comes back through cb.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern bool modifyST(long stId, int stType, string json, ModifySTCallBack cb);
        // cmd 0 启动 1 暂停 2 删除 3 强平 4 自动启动；返回 0 成功，1 须先停止
        [DllImport(DLL_NAME)]
        public static extern int controlST(long stId, int stType, int cmd);
        /// <summary>
        /// The strategy list comes back as text through StringCallBack.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void loadSTList(StringCallBack cb);
        /// <summary>
        /// GridListCallBack runs once per grid with its JSON and an array of level records.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void loadGridList(GridListCallBack cb);
        /// <summary>
        /// Updates the assistant settings of one grid; the result comes back as text.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern bool updateAssistant(long instId, int instType, string json, StringCallBack cb);

        #endregion

        #region 持仓同步与黑名单

        /// <summary>
        /// Private because the public wrapper below must store the delegate first.
        /// </summary>
        [DllImport(DLL_NAME, EntryPoint = "synAccountPosition")]
        private static extern bool synAccountPositionImp(ref SyncAccountParam param, string productClassWhiteList,
            string symbolWhiteList, SynAccountPositionCallBack cb);
        // 状态 0 就绪 1 执行中 2 完成 3 失败可重试 4 失败
        public static bool synAccountPosition(ref SyncAccountParam param, string productClassWhiteList,
            string symbolWhiteList, SynAccountPositionCallBack cb)
        {
            // The callback reports progress after this call returns, so the delegate is kept in a
            // static field like the reg callbacks; a second sync replaces the held delegate.
            m_SynAccountPositionCallBack = cb;
            // param goes by reference, so anything the engine writes into it is visible to the
            // caller.
            return synAccountPositionImp(ref param, productClassWhiteList, symbolWhiteList, cb);
        }
        // 返回 >0 表示两账户持仓仍有差异
        [DllImport(DLL_NAME)]
        public static extern int cmpAccountPosition(ref SyncAccountParam param, string productClassWhiteList, string symbolWhiteList);
        /// <summary>
        /// Stops the sync for the given target account.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void stopSynAccountPosition(string targetAccId);
        /// <summary>
        /// on adds the code to the blacklist, off removes it.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern void joinBlackList(string code, bool on);

        #endregion

        #region 风控

        // op 0 设置 1 停用 2 删除；返回 1 成功
        [DllImport(DLL_NAME)]
        public static extern int setAbcLoseRiskTrigger0(int op, string accId, double lose, double profit, int priceType,
            double priceValue, int orderTimeout, int retryTimes);
        /// <summary>
        /// op follows the same 0, 1, 2 numbering as the trigger above; lose is the daily loss
        /// limit.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int setDayLoseRiskTrigger(int op, string accId, double lose);
        /// <summary>
        /// init is the starting funds from which the total loss is counted.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int setSumLoseRiskTrigger(int op, string accId, double init, double lose);
        /// <summary>
        /// startTime and endTime are ints; the op numbering is the same as for the other triggers.
        /// </summary>
        [DllImport(DLL_NAME)]
        public static extern int setOpenLimitRiskTrigger(int op, string accId, int startTime, int endTime);

        #endregion
    }
}
