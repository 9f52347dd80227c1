/*
 * Stand-in for the native trading engine alvofen.dll (wrapped by VellaTro.dll.AlvofenDll), for a
 * machine without broker counters or market feeds. Built by stubs/build.sh into
 * stubs/bin/alvofen.dll.so.
 *
 * - Reference data (exchanges, products, instruments) and one quote per instrument come from
 *   alvofen.dat, read from the folder this library lies in (found with dladdr). Subscribing an
 *   instrument pushes its quote once through the market-data callback.
 * - Accounts are kept in memory (addAccount gives the id "<brokerNo>.<investorId>"). A new account
 *   takes the positions carried from an earlier day that alvofen.dat's 'Y' records give its id
 *   (code, side, volume, open price); every other position is opened today. openAccount
 *   reports status 1 (connected) and then 2 (logged in) through the account-status callback. Any
 *   non-empty investor id and password log in; the login test refuses empty ones and answers a
 *   first login (password equal to the investor id) with 140, or 10006 for the ZFT counter (7).
 * - The accounts are also kept in alvofen.acc beside alvofen.dat, read at initEngine and written
 *   when they change after it: one line each, the AccountData strings, character, counter type
 *   and funds password split by '|'. A new account's funds password is its trading password.
 * - startMarket pushes the subscribed quotes only when setMarketAddress gave a tcp://host:port.
 * - Orders: a send is refused (returns 0, nothing recorded) when the account is unknown or not
 *   logged in, the instrument unknown, the volume or price not positive, or a close exceeds the
 *   position that can still be closed. Otherwise the order gets an id and is accepted (status 5).
 *   Fill rule: a buy fills at once, whole, at its own price when that price is at or above the
 *   instrument's last price in alvofen.dat; a sell when at or below it. Otherwise it stays open
 *   (quotes never move, so it stays open until cancelled). Non-limit price types take their price
 *   from the quote: 对手价/市价 the ask (buy) or bid (sell), 最新价 the last, 排队价 the bid (buy) or
 *   ask (sell), each plus priceValue ticks (up for a buy, down for a sell). A fill sends order
 *   (status 8), trade, position and asset updates; the account builds today's lots from the
 *   trades, and a login sends the lots carried from an earlier day as position details.
 *   Closes go first-in first-out over the open details; SHFE/INE separate today (offset 2) from
 *   older positions (offset 1), other exchanges close older first and then today.
 * - Order status codes are those of VellaTro.dll.OrderStatus: 5 accepted, 6 cancelled, 8 filled.
 * - Algo, strategy, sync and risk calls record their input, give ids and report status through
 *   their callbacks; the risk log message of a rule set or disabled carries the values it came
 *   with. Algo status codes: 0 ready, 1 running, 2 ended, 3 cancelled, 4 paused. Strategy status
 *   codes: 0 stopped, 1 running, 2 deleted. openBAlgo opens the lots asked for, one unit per lot
 *   (an order at the opposite price, the algo as its source); changeAlgoUnit closes a unit or gives
 *   it up. Starting a strategy subscribes its instrument. A started timed close (algo type 9)
 *   sends its close order. The risk rules act: an open inside an open-limit window is refused, a
 *   crossed loss line (checked on fills and quotes) closes the account's positions; each action is
 *   logged.
 * - qryCFMMCTradingAccount gives the monitoring centre's key login form for the account.
 * - Every callback fires synchronously on the calling thread, under one recursive lock.
 * - Everything else lives in memory and is gone after releaseEngine or the end of the process; the
 *   history queries give today's data for today's date (or day 0) and nothing for other days.
 *   qrySettlementInfo gives today's statement in the CTP text layout (summary from the asset,
 *   the day's trades, the positions) and an empty one for any other day; error 1 for an unknown
 *   account.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/time.h>
#include <time.h>

/* ---------------------------------------------------------------- structs (as AlvofenDll.cs) */

typedef struct {
    int errId;
    char errMsg[256];
} ErrorInfo;

typedef struct {
    int exchId;
    char name[16];
} ExchangeData;

typedef struct {
    char productId[32];
    char productName[64];
    int exchId;
    unsigned char productType;
    int volumeMultiple;
    double priceTick;
    int maxMarketOrderVolume;
    int minMarketOrderVolume;
    int maxLimitOrderVolume;
    int minLimitOrderVolume;
} ProductData;

typedef struct {
    char code[32];
    char name[64];
    int exchId;
    char productID[32];
    unsigned char productType;
    unsigned char instLifePhase;
    unsigned char isTrading;
    unsigned char isCall;
    double strikePrice;
    char underly[32];
    char expireDate[12];
    char startDelivDate[12];
    char endDelivDate[12];
    int volumeMultiple;
    double priceTick;
    int maxMarketOrderVolume;
    int minMarketOrderVolume;
    int maxLimitOrderVolume;
    int minLimitOrderVolume;
} InstrumentData;

typedef struct {
    char TradingDay[9];
    char InstrumentID[31];
    char ExchangeID[9];
    double LastPrice;
    double PreSettlementPrice;
    double PreClosePrice;
    double OpenPrice;
    double HighestPrice;
    double LowestPrice;
    int Volume;
    double Turnover;
    double OpenInterest;
    double UpperLimitPrice;
    double LowerLimitPrice;
    char UpdateTime[9];
    int UpdateMillisec;
    double BidPrice1;
    int BidVolume1;
    double AskPrice1;
    int AskVolume1;
    double AveragePrice;
} CThostFtdcDepthMarketDataField;

typedef struct {
    char id[32];
    char nick[64];
    char investorId[32];
    char password[64];
    char brokerNo[32];
    char brokerName[64];
    char accountType[32];
    char accountTypeName[64];
    char tradeAddress[512];
    char authCode[64];
    char appID[64];
    int status;
    unsigned char character;
    int counterType;
} AccountData;

typedef struct {
    char currency[8];
    double preBalance;
    double balance;
    double avail;
    double margin;
    double frozenMargin;
    double commission;
    double frozenCommission;
    double closeProfit;
    double positionProfit;
    double deposit;
    double withdraw;
    double withdrawQuota;
} AssetData;

typedef struct {
    int64_t ordId;
    int64_t srcId;
    int exchId;
    char code[32];
    unsigned char isBuy;
    unsigned char offset;
    int isLimit;
    double price;
    int originalVol;
    int tradedVol;
    double frozenCash;
    int status;
    char statusMsg[128];
    int64_t submitTime;
    int64_t updateTime;
    int tradingDay;
} OrderData;

typedef struct {
    char id[32];
    int64_t ordId;
    int64_t srcId;
    int exchId;
    char code[32];
    int isBuy;
    int offset;
    double price;
    int vol;
    int64_t datetime;
} TradeData;

typedef struct {
    int64_t day;
    int64_t strategyId;
    int exchId;
    char code[32];
    int isLong;
    int volume;
    int todayVol;
    int hisVol;
    int frozenVol;
    int frozenTodayVol;
    double avgPrice;
    double margin;
    double settlePrice;
    double profit;
    int openVol;
    double openAmount;
    int closeVol;
    double closeAmount;
    double closeProfit;
    double commission;
} PositionData;

typedef struct {
    char id[32];
    int64_t time;
    int64_t srcId;
    int exchId;
    char code[32];
    unsigned char isLong;
    int volume;
    double price;
    int closeVol;
} PositionDetailData;

typedef struct {
    char accId[32];
    int64_t srcId;
    int exchId;
    char code[32];
    unsigned char priceType;
    double priceValue;
    int vol;
    unsigned char isBuy;
    unsigned char offset;
} SubmitOrderData;

typedef struct {
    char accId[32];
    int64_t ordId;
    int64_t srcId;
} CancelOrderData;

typedef struct {
    char code[32];
    int exchId;
    double openRatioByMoney;
    double openRatioByVolume;
    double closeRatioByMoney;
    double closeRatioByVolume;
    double closeTodayRatioByMoney;
    double closeTodayRatioByVolume;
} CommissionRatio;

typedef struct {
    char code[32];
    int exchId;
    double longMarginRatioByMoney;
    double longMarginRatioByVolume;
    double shortMarginRatioByMoney;
    double shortMarginRatioByVolume;
} MarginRatio;

typedef struct {
    char bankAccount[64];
    char accountID[32];
} BankAccount;

typedef struct {
    int b2f;
    int64_t tradeTime;
    char bankSerial[32];
    double tradeAmount;
    char errorMsg[128];
} BankTransferSerial;

typedef struct {
    char targetAccId[32];
    char masterAccId[32];
    int isReversed;
    double rate;
    int execPriceType;
    int execPriceAddTick;
    int orderMaxVol;
    int cancelByTimeout;
    int cancelByPriceTick;
    int traceRetryTimes;
    int traceOrderTimeout;
    int tracePriceType;
    int traceAddPriceTick;
} SyncAccountParam;

typedef struct {
    int64_t stId;
    int stType;
    int status;
    int sumBuyVol;
    int sumSellVol;
    double sumBuyAmount;
    double sumSellAmount;
    int profitCount;
    int loseCount;
} DualTrackSTStatus;

typedef struct {
    int buyPosition;
    int sellPosition;
    int sumBuyVol;
    int sumSellVol;
    double sumBuyAmount;
    double sumSellAmount;
} LegTradeData;

typedef struct {
    int64_t instId;
    int status;
    LegTradeData leg1TradeData;
    int execLevel;
    LegTradeData exec1StatData;
} INSTExecStatusData;

/* Every algo status struct of AlvofenDll.cs starts with these two ints; the rest stays zero. */
typedef struct {
    int updateSec;
    int status;
    char rest[248];
} AlgoStatusBuffer;

typedef struct {
    int64_t algoId;
    int64_t unitNo;
    char code[32];
    int isBuy;
    int status;           /* 0 held, 1 closing, 2 closed, 3 given up */
    int openVol;
    double openPrice;
    int closeVol;
    double closePrice;
    double closeProfit;
    int updateSec;
} AlgoUnitStatus;

/* ---------------------------------------------------------------- callbacks */

typedef void (*LoginAuth2CallBack)(void *test, const char *accId, int expire, const char *serialID);
typedef void (*AccountStatusCallBack)(const char *accId, int status, int errID, const char *errMsg);
typedef void (*UpdateAssetCallBack)(const char *accId, AssetData *item);
typedef void (*UpdatePositionCallBack)(const char *accId, PositionData *item);
typedef void (*UpdatePositionDetailCallBack)(const char *accId, PositionDetailData *item);
typedef void (*UpdateOrderCallBack)(const char *accId, OrderData *item, unsigned char isFromQry);
typedef void (*UpdateTradeCallBack)(const char *accId, TradeData *item, unsigned char isFromQry);
typedef void (*MarketDataCallBack)(CThostFtdcDepthMarketDataField *data);
typedef void (*UpdateCommissionRatioCallBack)(const char *accId, CommissionRatio *item);
typedef void (*UpdateMarginRatioCallBack)(const char *accId, MarginRatio *item);
typedef void (*AlgoStatusCallBack)(const char *accId, int algoKind, int64_t algoId, void *status);
typedef void (*AlgoUnitStatusCallBack)(const char *accId, void *item);
typedef void (*OrderCancelTimesCallBack)(const char *accId, const char *code, int cancelTimes);
typedef void (*SettlementInfoCallBack)(const char *content, void *userParam);
typedef void (*RiskLogCallBack)(const char *createTime, int riskType, const char *accId, const char *message);
typedef void (*UpdateGridStatusCallBack)(INSTExecStatusData *item);
typedef void (*UpdateSTCallBack)(DualTrackSTStatus *item);
typedef void (*ModifySTCallBack)(const char *json);
typedef void (*CreateSTCallBack)(const char *json, int errNo);
typedef void (*SynAccountPositionCallBack)(SyncAccountParam *param, int status);
typedef void (*AccountCallBack)(AccountData *item);
typedef void (*ExchangeCallBack)(ExchangeData *item);
typedef void (*ProductCallBack)(ProductData *item);
typedef void (*InstrumentCallBack)(InstrumentData *item);
typedef void (*AssetCallBack)(const char *accId, AssetData *item);
typedef void (*PositionCallBack)(const char *accId, PositionData *item);
typedef void (*PositionDetailCallBack)(const char *accId, PositionDetailData *item);
typedef void (*STOrderCallBack)(const char *accId, OrderData *item);
typedef void (*STTradeCallBack)(const char *accId, TradeData *item);
typedef void (*TestCallBack)(int errNo, const char *errMsg);
typedef void (*BankAccountCallBack)(BankAccount *item);
typedef void (*BankTransferSerialCallBack)(BankTransferSerial *item);
typedef void (*MoneyCallBack)(double money);
typedef void (*StringCallBack)(const char *value);
typedef void (*AlgoJsonCallBack)(int64_t id, const char *json);
typedef void (*GridListCallBack)(int instType, const char *algoJson, const char *assistantJson, int createTime,
                                 int status, void *levelArray, int levelCount);

static AccountStatusCallBack cb_accountStatus;
static UpdateAssetCallBack cb_asset;
static UpdatePositionCallBack cb_position;
static UpdatePositionDetailCallBack cb_positionDetail;
static UpdateOrderCallBack cb_order;
static UpdateTradeCallBack cb_trade;
static MarketDataCallBack cb_market;
static UpdateCommissionRatioCallBack cb_commission;
static UpdateMarginRatioCallBack cb_margin;
static AlgoStatusCallBack cb_algoStatus;
static AlgoUnitStatusCallBack cb_algoUnit;
static OrderCancelTimesCallBack cb_cancelTimes;
static RiskLogCallBack cb_riskLog;
static UpdateGridStatusCallBack cb_gridStatus;
static UpdateSTCallBack cb_stStatus;

/* ---------------------------------------------------------------- state */

enum { ORDER_ERR_CTP = 1, ORDER_ACCEPT = 5, ORDER_CANCELED = 6, ORDER_PART = 7, ORDER_ALL = 8 };
enum { LOGON_NONE = 0, LOGON_CONNECT = 1, LOGON_TRADE = 2, LOGON_FAIL = 3 };
enum { OFFSET_OPEN = 0, OFFSET_CLOSE = 1, OFFSET_CLOSE_TODAY = 2 };
enum { ALGO_READY = 0, ALGO_RUNNING = 1, ALGO_END = 2, ALGO_CANCEL = 3, ALGO_PAUSE = 4 };
enum { ST_STOPPED = 0, ST_RUNNING = 1, ST_DELETED = 2 };

#define MAX_EXCH 16
#define MAX_PROD 64
#define MAX_INST 256
#define MAX_CARRY 64

typedef struct {
    ExchangeData d;
    int closeToday;
} Exch;

typedef struct {
    ProductData d;
    double marginRatio;
    double commByVolume;
    double commByMoney;
} Prod;

typedef struct {
    InstrumentData d;
    int active;
    int hasQuote;
    int subscribed;
    CThostFtdcDepthMarketDataField q;
    int queried;          /* commission / margin ratio asked for (loadCommssionRatio lists these) */
} Inst;

typedef struct {
    PositionDetailData d;  /* volume = still open */
    int today;
} Detail;

typedef struct {
    char code[32];
    int exchId;
    int isLong;
    int openVol;
    double openAmount;
    int closeVol;
    double closeAmount;
    double closeProfit;
    double commission;
    int frozenToday;
    int frozenHis;
} Pos;

typedef struct {
    OrderData d;
    double frozenCommission;
    int frozenToday;      /* close orders: volume frozen on today's / older positions */
    int frozenHis;
} Order;

/* A position an account holds from an earlier day ('Y' records of alvofen.dat) */
typedef struct {
    char accId[32];
    char code[32];
    int isLong;
    int volume;
    double price;
} Carry;

typedef struct {
    TradeData d;
    double commission;
    double closeProfit;   /* closes: profit against the open prices of the lots taken */
} Trade;

typedef struct {
    char code[32];
    int times;
} CancelCount;

typedef struct {
    AccountData d;
    char moneyPwd[64];
    int loggedIn;
    double deposit;
    double withdraw;
    double bankBalance;
    Order *orders; int nOrders, capOrders;
    Trade *trades; int nTrades, capTrades;
    Detail *details; int nDetails, capDetails;
    Pos *pos; int nPos, capPos;
    CancelCount *cancels; int nCancels, capCancels;
    BankTransferSerial *serials; int nSerials, capSerials;
} Account;

typedef struct {
    int64_t id;
    int type;
    int status;
    char accId[32];
    char *json;
    int lastCmd, lastArg1, lastArg2;
} BAlgo;

typedef struct {
    int64_t id;
    int type;
    int status;
    int createTime;
    int updateTime;
    char *json;
    char *assistant;
} Strategy;

typedef struct {
    int type;             /* 0 abs loss, 1 day loss, 2 sum loss, 3 open limit */
    int enabled;
    char accId[32];
    double v1, v2, v3;
    int i1, i2, i3, i4;
} RiskTrigger;

typedef struct {
    SyncAccountParam p;
    int status;
} SyncTask;

static pthread_mutex_t g_lock;
static pthread_once_t g_lockOnce = PTHREAD_ONCE_INIT;
static int g_loaded;
static Exch g_exch[MAX_EXCH]; static int g_nExch;
static Prod g_prod[MAX_PROD]; static int g_nProd;
static Inst g_inst[MAX_INST]; static int g_nInst;
static Carry g_carry[MAX_CARRY]; static int g_nCarry;
static double g_initBalance = 1000000;
static double g_bankBalance = 500000;
static Account **g_acc; static int g_nAcc, g_capAcc;
static BAlgo *g_algo; static int g_nAlgo, g_capAlgo;
static AlgoUnitStatus *g_unit; static int g_nUnit, g_capUnit;
static Strategy *g_st; static int g_nSt, g_capSt;
static RiskTrigger *g_risk; static int g_nRisk, g_capRisk;
static SyncTask *g_sync; static int g_nSync, g_capSync;
static char **g_black; static int g_nBlack, g_capBlack;
static char g_marketAddr[512];
static int g_accFile;  /* alvofen.acc: 0 not read yet, 1 being read, 2 read (changes are written) */
static int64_t g_orderSeq = 1000, g_tradeSeq = 5000, g_algoSeq = 100, g_stSeq = 10000, g_serialSeq = 1;
static __thread ErrorInfo t_err;

#define GROW(arr, n, cap) do { if ((n) >= (cap)) { (cap) = (cap) ? (cap) * 2 : 16; \
    (arr) = realloc((arr), sizeof(*(arr)) * (size_t)(cap)); } } while (0)

static void initLock(void)
{
    pthread_mutexattr_t a;
    pthread_mutexattr_init(&a);
    pthread_mutexattr_settype(&a, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&g_lock, &a);
}

static void loadData(void);

static void lock(void)
{
    pthread_once(&g_lockOnce, initLock);
    pthread_mutex_lock(&g_lock);
    if (!g_loaded)
        loadData();
}

static void unlock(void) { pthread_mutex_unlock(&g_lock); }

static void copyStr(char *dst, const char *src, size_t size)
{
    size_t n = src ? strnlen(src, size - 1) : 0;
    if (n) memmove(dst, src, n);
    dst[n] = 0;
}
#define COPY(dst, src) copyStr((dst), (src), sizeof(dst))

static ErrorInfo *result(int errId, const char *msg)
{
    t_err.errId = errId;
    COPY(t_err.errMsg, msg);
    return &t_err;
}

/* ---------------------------------------------------------------- time */

static int today(void)
{
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    return (tm.tm_year + 1900) * 10000 + (tm.tm_mon + 1) * 100 + tm.tm_mday;
}

/* HHmmss followed by six digits of microseconds, as the wrapper's CompareCounterTime reads it */
static int64_t counterTime(void)
{
    struct timeval tv;
    struct tm tm;
    gettimeofday(&tv, NULL);
    localtime_r(&tv.tv_sec, &tm);
    return (int64_t)(tm.tm_hour * 10000 + tm.tm_min * 100 + tm.tm_sec) * 1000000 + tv.tv_usec;
}

static int nowSec(void) { return (int)time(NULL); }

static void nowText(char *buf, size_t size, const char *fmt)
{
    time_t t = time(NULL);
    struct tm tm;
    localtime_r(&t, &tm);
    strftime(buf, size, fmt, &tm);
}

/* ---------------------------------------------------------------- data file */

static int split(char *line, char **f, int max)
{
    int n = 0;
    char *p = line;
    while (n < max) {
        f[n++] = p;
        char *s = strchr(p, '|');
        if (!s) break;
        *s = 0;
        p = s + 1;
    }
    return n;
}

static Prod *findProd(const char *id)
{
    for (int i = 0; i < g_nProd; i++)
        if (strcmp(g_prod[i].d.productId, id) == 0) return &g_prod[i];
    return NULL;
}

static Inst *findInst(const char *code)
{
    if (!code) return NULL;
    for (int i = 0; i < g_nInst; i++)
        if (strcmp(g_inst[i].d.code, code) == 0) return &g_inst[i];
    return NULL;
}

static Exch *findExch(int exchId)
{
    for (int i = 0; i < g_nExch; i++)
        if (g_exch[i].d.exchId == exchId) return &g_exch[i];
    return NULL;
}

static void dataPath(char *path, size_t size)
{
    Dl_info info;
    path[0] = 0;
    if (dladdr((void *)&dataPath, &info) && info.dli_fname) {
        copyStr(path, info.dli_fname, size);
        char *slash = strrchr(path, '/');
        if (slash) slash[1] = 0; else path[0] = 0;
    }
    strncat(path, "alvofen.dat", size - strlen(path) - 1);
}

static void loadData(void)
{
    char path[1024], line[1024];
    char *f[16];
    g_loaded = 1;
    g_nExch = g_nProd = g_nInst = g_nCarry = 0;
    dataPath(path, sizeof(path));
    FILE *fp = fopen(path, "r");
    if (!fp) {
        fprintf(stderr, "alvofen stand-in: cannot read %s\n", path);
        return;
    }
    char day[9];
    snprintf(day, sizeof(day), "%d", today());
    while (fgets(line, sizeof(line), fp)) {
        line[strcspn(line, "\r\n")] = 0;
        if (line[0] == 0 || line[0] == '#') continue;
        int n = split(line, f, 16);
        if (f[0][0] == 'S' && n >= 3) {
            if (strcmp(f[1], "initBalance") == 0) g_initBalance = atof(f[2]);
            else if (strcmp(f[1], "bankBalance") == 0) g_bankBalance = atof(f[2]);
        } else if (f[0][0] == 'E' && n >= 4 && g_nExch < MAX_EXCH) {
            Exch *e = &g_exch[g_nExch++];
            memset(e, 0, sizeof(*e));
            e->d.exchId = atoi(f[1]);
            COPY(e->d.name, f[2]);
            e->closeToday = atoi(f[3]);
        } else if (f[0][0] == 'P' && n >= 14 && g_nProd < MAX_PROD) {
            Prod *p = &g_prod[g_nProd++];
            memset(p, 0, sizeof(*p));
            COPY(p->d.productId, f[1]);
            COPY(p->d.productName, f[2]);
            p->d.exchId = atoi(f[3]);
            p->d.productType = (unsigned char)atoi(f[4]);
            p->d.volumeMultiple = atoi(f[5]);
            p->d.priceTick = atof(f[6]);
            p->marginRatio = atof(f[7]);
            p->commByVolume = atof(f[8]);
            p->commByMoney = atof(f[9]);
            p->d.maxMarketOrderVolume = atoi(f[10]);
            p->d.minMarketOrderVolume = atoi(f[11]);
            p->d.maxLimitOrderVolume = atoi(f[12]);
            p->d.minLimitOrderVolume = atoi(f[13]);
        } else if (f[0][0] == 'I' && n >= 11 && g_nInst < MAX_INST) {
            Prod *p = findProd(f[3]);
            if (!p) continue;
            Inst *in = &g_inst[g_nInst++];
            memset(in, 0, sizeof(*in));
            COPY(in->d.code, f[1]);
            COPY(in->d.name, f[2]);
            in->d.exchId = p->d.exchId;
            COPY(in->d.productID, f[3]);
            in->d.productType = p->d.productType;
            in->d.instLifePhase = '1';
            in->d.isTrading = 1;
            COPY(in->d.expireDate, f[4]);
            COPY(in->d.startDelivDate, f[5]);
            COPY(in->d.endDelivDate, f[6]);
            in->active = atoi(f[7]);
            COPY(in->d.underly, f[8]);
            in->d.isCall = (unsigned char)atoi(f[9]);
            in->d.strikePrice = atof(f[10]);
            in->d.volumeMultiple = p->d.volumeMultiple;
            in->d.priceTick = p->d.priceTick;
            in->d.maxMarketOrderVolume = p->d.maxMarketOrderVolume;
            in->d.minMarketOrderVolume = p->d.minMarketOrderVolume;
            in->d.maxLimitOrderVolume = p->d.maxLimitOrderVolume;
            in->d.minLimitOrderVolume = p->d.minLimitOrderVolume;
        } else if (f[0][0] == 'Q' && n >= 12) {
            Inst *in = findInst(f[1]);
            if (!in) continue;
            CThostFtdcDepthMarketDataField *q = &in->q;
            Exch *e = findExch(in->d.exchId);
            memset(q, 0, sizeof(*q));
            COPY(q->TradingDay, day);
            COPY(q->InstrumentID, in->d.code);
            COPY(q->ExchangeID, e ? e->d.name : "");
            q->LastPrice = atof(f[2]);
            q->PreSettlementPrice = atof(f[3]);
            q->PreClosePrice = atof(f[4]);
            q->OpenPrice = atof(f[5]);
            q->HighestPrice = atof(f[6]);
            q->LowestPrice = atof(f[7]);
            q->UpperLimitPrice = atof(f[8]);
            q->LowerLimitPrice = atof(f[9]);
            q->Volume = atoi(f[10]);
            q->OpenInterest = atof(f[11]);
            q->BidPrice1 = q->LastPrice - in->d.priceTick;
            q->AskPrice1 = q->LastPrice + in->d.priceTick;
            q->BidVolume1 = 10;
            q->AskVolume1 = 10;
            q->AveragePrice = q->LastPrice * in->d.volumeMultiple;
            q->Turnover = q->AveragePrice * q->Volume;
            in->hasQuote = 1;
        } else if (f[0][0] == 'Y' && n >= 6 && g_nCarry < MAX_CARRY) {
            if (!findInst(f[2]) || atoi(f[4]) <= 0) continue;
            Carry *c = &g_carry[g_nCarry++];
            COPY(c->accId, f[1]);
            COPY(c->code, f[2]);
            c->isLong = atoi(f[3]) != 0;
            c->volume = atoi(f[4]);
            c->price = atof(f[5]);
        }
    }
    fclose(fp);
}

/* ---------------------------------------------------------------- engine */

static void loadAccounts(void);

int initEngine(void)
{
    lock();
    loadAccounts();
    int ok = g_nInst > 0;
    unlock();
    return ok;
}

static void freeAccount(Account *a)
{
    free(a->orders); free(a->trades); free(a->details); free(a->pos); free(a->cancels); free(a->serials);
    free(a);
}

void releaseEngine(void)
{
    lock();
    for (int i = 0; i < g_nAcc; i++) freeAccount(g_acc[i]);
    free(g_acc); g_acc = NULL; g_nAcc = g_capAcc = 0;
    for (int i = 0; i < g_nAlgo; i++) free(g_algo[i].json);
    free(g_algo); g_algo = NULL; g_nAlgo = g_capAlgo = 0;
    free(g_unit); g_unit = NULL; g_nUnit = g_capUnit = 0; cb_algoUnit = NULL;
    for (int i = 0; i < g_nSt; i++) { free(g_st[i].json); free(g_st[i].assistant); }
    free(g_st); g_st = NULL; g_nSt = g_capSt = 0;
    free(g_risk); g_risk = NULL; g_nRisk = g_capRisk = 0;
    free(g_sync); g_sync = NULL; g_nSync = g_capSync = 0;
    for (int i = 0; i < g_nBlack; i++) free(g_black[i]);
    free(g_black); g_black = NULL; g_nBlack = g_capBlack = 0;
    cb_accountStatus = NULL; cb_asset = NULL; cb_position = NULL; cb_positionDetail = NULL;
    cb_order = NULL; cb_trade = NULL; cb_market = NULL; cb_commission = NULL; cb_margin = NULL;
    cb_algoStatus = NULL; cb_cancelTimes = NULL; cb_riskLog = NULL; cb_gridStatus = NULL; cb_stStatus = NULL;
    g_marketAddr[0] = 0;
    g_accFile = 0;
    g_loaded = 0;   /* the next call reads alvofen.dat again */
    unlock();
}

/* ---------------------------------------------------------------- registration */

void regLoginAuth2CallBack(LoginAuth2CallBack cb) { (void)cb; /* no sign-in server here: never called */ }
void regAccountStatusCallBack(AccountStatusCallBack cb) { lock(); cb_accountStatus = cb; unlock(); }
void regAccountAssetUpdate(UpdateAssetCallBack cb) { lock(); cb_asset = cb; unlock(); }
void regAccountPositionUpdate(UpdatePositionCallBack cb) { lock(); cb_position = cb; unlock(); }
void regAccountPositionDetailUpdate(UpdatePositionDetailCallBack cb) { lock(); cb_positionDetail = cb; unlock(); }
void regAccountOrderUpdate(UpdateOrderCallBack cb) { lock(); cb_order = cb; unlock(); }
void regAccountTradeUpdate(UpdateTradeCallBack cb) { lock(); cb_trade = cb; unlock(); }
void regMarketDataCallBack(MarketDataCallBack cb) { lock(); cb_market = cb; unlock(); }
void regCommissionRatioUpdate(UpdateCommissionRatioCallBack cb) { lock(); cb_commission = cb; unlock(); }
void regMarginRatioUpdate(UpdateMarginRatioCallBack cb) { lock(); cb_margin = cb; unlock(); }
void regAlgoStatusCallBack(AlgoStatusCallBack cb) { lock(); cb_algoStatus = cb; unlock(); }
void regAlgoUnitStatusCallBack(AlgoUnitStatusCallBack cb) { lock(); cb_algoUnit = cb; unlock(); }
void regAccOrderCancelTimesCB(OrderCancelTimesCallBack cb) { lock(); cb_cancelTimes = cb; unlock(); }
void regRiskLogCallBack(RiskLogCallBack cb) { lock(); cb_riskLog = cb; unlock(); }
void regUpdateGridStatusNtf(UpdateGridStatusCallBack cb) { lock(); cb_gridStatus = cb; unlock(); }
void regUpdateSTNtf(UpdateSTCallBack cb) { lock(); cb_stStatus = cb; unlock(); }

/* ---------------------------------------------------------------- reference and market data */

int qryExchange(ExchangeCallBack cb)
{
    lock();
    for (int i = 0; i < g_nExch; i++) {
        ExchangeData d = g_exch[i].d;
        if (cb) cb(&d);
    }
    int n = g_nExch;
    unlock();
    return n;
}

int qryProduct(ProductCallBack cb)
{
    lock();
    for (int i = 0; i < g_nProd; i++) {
        ProductData d = g_prod[i].d;
        if (cb) cb(&d);
    }
    int n = g_nProd;
    unlock();
    return n;
}

int qryInstrument(int exchId, const char *productId, InstrumentCallBack cb)
{
    int n = 0;
    lock();
    for (int i = 0; i < g_nInst; i++) {
        if (g_inst[i].d.exchId != exchId) continue;
        if (productId && productId[0] && strcmp(g_inst[i].d.productID, productId) != 0) continue;
        InstrumentData d = g_inst[i].d;
        n++;
        if (cb) cb(&d);
    }
    unlock();
    return n;
}

int qryActiveInstrument(InstrumentCallBack cb)
{
    int n = 0;
    lock();
    for (int i = 0; i < g_nInst; i++) {
        if (!g_inst[i].active) continue;
        InstrumentData d = g_inst[i].d;
        n++;
        if (cb) cb(&d);
    }
    unlock();
    return n;
}

static void stampQuote(Inst *in)
{
    char t[9];
    struct timeval tv;
    gettimeofday(&tv, NULL);
    nowText(t, sizeof(t), "%H:%M:%S");
    COPY(in->q.UpdateTime, t);
    in->q.UpdateMillisec = (int)(tv.tv_usec / 1000);
}

static void checkRisk(Account *acc);

/* A quote is also checked against the accounts' loss rules. */
static void pushQuote(Inst *in)
{
    for (int i = 0; in->hasQuote && i < g_nAcc; i++) checkRisk(g_acc[i]);
    if (!in->hasQuote || !cb_market) return;
    stampQuote(in);
    CThostFtdcDepthMarketDataField q = in->q;
    cb_market(&q);
}

int qryMarketData(const char *code, CThostFtdcDepthMarketDataField *md)
{
    int ret = 0;
    lock();
    Inst *in = findInst(code);
    if (in && in->hasQuote && md) {
        stampQuote(in);
        *md = in->q;
        ret = 1;
    }
    unlock();
    return ret;
}

int subscribe(const char *code, int type)
{
    (void)type;
    int ret = -1;
    lock();
    Inst *in = findInst(code);
    if (in) {
        in->subscribed = 1;
        pushQuote(in);
        ret = 0;
    }
    unlock();
    return ret;
}

/* subscribeMode bits: 1 futures, 2 combinations, 4 options; the subscribed quotes go out again,
 * only with a market address of the tcp://host:port form */
void startMarket(int subscribeMode)
{
    char host[256];
    int port = 0;
    lock();
    if (sscanf(g_marketAddr, "tcp://%255[^:/]:%d", host, &port) != 2 || port <= 0) {
        fprintf(stderr, "alvofen stand-in: no market address (tcp://host:port) set: '%s'\n", g_marketAddr);
        unlock();
        return;
    }
    fprintf(stderr, "alvofen stand-in: market data from %s\n", g_marketAddr);
    for (int i = 0; i < g_nInst; i++) {
        Inst *in = &g_inst[i];
        int bit = in->d.productType == 1 ? 1 : in->d.productType == 3 ? 2 : 4;
        if (in->subscribed && (subscribeMode & bit)) pushQuote(in);
    }
    unlock();
}

/* No feed lies behind the stand-in: the quotes come from alvofen.dat; startMarket checks the address. */
void setMarketAddress(const char *address)
{
    lock();
    COPY(g_marketAddr, address);
    unlock();
}

const char *getExchName(int exchId)
{
    lock();
    Exch *e = findExch(exchId);
    const char *name = e ? e->d.name : "";
    unlock();
    return name;
}

int isSHHF(int exchId)
{
    lock();
    Exch *e = findExch(exchId);
    int ret = e ? e->closeToday : 0;
    unlock();
    return ret;
}

/* Black-76: price of a European option on a futures price F, discounted at rate r over t years */
static double normCdf(double x) { return 0.5 * erfc(-x / sqrt(2.0)); }

static double black76(int isCall, double f, double k, double t, double r, double vol)
{
    double sd = vol * sqrt(t);
    double d1 = (log(f / k) + 0.5 * sd * sd) / sd;
    double d2 = d1 - sd;
    double df = exp(-r * t);
    if (isCall) return df * (f * normCdf(d1) - k * normCdf(d2));
    return df * (k * normCdf(-d2) - f * normCdf(-d1));
}

/* Bisection on volatility in [0.0001, 5]; 0 when the price lies outside what any volatility gives */
static double impVol(int isCall, double price, double f, double k, double t, double r)
{
    if (price <= 0 || f <= 0 || k <= 0 || t <= 0) return 0;
    double lo = 0.0001, hi = 5.0;
    if (price < black76(isCall, f, k, t, r, lo) || price > black76(isCall, f, k, t, r, hi)) return 0;
    for (int i = 0; i < 200 && hi - lo > 1e-10; i++) {
        double mid = 0.5 * (lo + hi);
        if (black76(isCall, f, k, t, r, mid) < price) lo = mid; else hi = mid;
    }
    return 0.5 * (lo + hi);
}

double calcCallImpVol(double optPrice, double underlyingPrice, double strike, double years, double rate)
{
    return impVol(1, optPrice, underlyingPrice, strike, years, rate);
}

double calcPutImpVol(double optPrice, double underlyingPrice, double strike, double years, double rate)
{
    return impVol(0, optPrice, underlyingPrice, strike, years, rate);
}

static Account *findAcc(const char *accId);

/* The code table and main-contract list both come from alvofen.dat: read it again. */
ErrorInfo *downloadCodes(const char *accId)
{
    lock();
    ErrorInfo *e;
    if (accId && accId[0] && !findAcc(accId)) {
        e = result(1, "账户不存在");
    } else {
        loadData();
        e = g_nInst > 0 ? result(0, "") : result(2, "码表文件 alvofen.dat 读取失败");
    }
    unlock();
    return e;
}

ErrorInfo *createMainList(const char *accId)
{
    (void)accId;
    lock();
    int n = 0;
    for (int i = 0; i < g_nInst; i++) n += g_inst[i].active;
    ErrorInfo *e = n > 0 ? result(0, "") : result(1, "没有主力合约");
    unlock();
    return e;
}

/* ---------------------------------------------------------------- accounts */

static Account *findAcc(const char *accId)
{
    if (!accId) return NULL;
    for (int i = 0; i < g_nAcc; i++)
        if (strcmp(g_acc[i]->d.id, accId) == 0) return g_acc[i];
    return NULL;
}

int qryAccount(AccountCallBack cb)
{
    lock();
    for (int i = 0; i < g_nAcc; i++) {
        AccountData d = g_acc[i]->d;
        if (cb) cb(&d);
    }
    int n = g_nAcc;
    unlock();
    return n;
}

static void carryPositions(Account *acc);

static void accPath(char *path, size_t size)
{
    dataPath(path, size);
    strcpy(path + strlen(path) - 3, "acc");   /* alvofen.dat -> alvofen.acc */
}

static void saveAccounts(void)
{
    char path[1024];
    accPath(path, sizeof(path));
    FILE *fp = g_accFile == 2 ? fopen(path, "w") : NULL;
    if (!fp) return;
    for (int i = 0; i < g_nAcc; i++) {
        AccountData *d = &g_acc[i]->d;
        fprintf(fp, "%s|%s|%s|%s|%s|%s|%s|%s|%s|%s|%d|%d|%s\n", d->nick, d->investorId, d->password, d->brokerNo,
                d->brokerName, d->accountType, d->accountTypeName, d->tradeAddress, d->authCode, d->appID,
                d->character, d->counterType, g_acc[i]->moneyPwd);
    }
    fclose(fp);
}

/* A new account takes the positions alvofen.dat carries for its id from an earlier day. */
int addAccount(AccountData *a)
{
    if (!a || !a->investorId[0]) return 0;
    lock();
    char id[32];
    if (a->brokerNo[0]) snprintf(id, sizeof(id), "%.15s.%.15s", a->brokerNo, a->investorId);
    else COPY(id, a->investorId);
    int ok = 0;
    if (!findAcc(id)) {
        Account *acc = calloc(1, sizeof(Account));
        COPY(a->id, id);
        acc->d = *a;
        COPY(acc->moneyPwd, a->password);
        acc->bankBalance = g_bankBalance;
        GROW(g_acc, g_nAcc, g_capAcc);
        g_acc[g_nAcc++] = acc;
        carryPositions(acc);
        ok = 1;
        saveAccounts();
    }
    unlock();
    return ok;
}

/* The accounts of alvofen.acc that the engine does not hold yet (none after a first read). */
static void loadAccounts(void)
{
    char path[1024], line[2048];
    char *f[16];
    accPath(path, sizeof(path));
    FILE *fp = fopen(path, "r");
    g_accFile = 1;
    while (fp && fgets(line, sizeof(line), fp)) {
        line[strcspn(line, "\r\n")] = 0;
        if (split(line, f, 16) < 13) continue;
        AccountData d;
        memset(&d, 0, sizeof(d));
        COPY(d.nick, f[0]); COPY(d.investorId, f[1]); COPY(d.password, f[2]); COPY(d.brokerNo, f[3]);
        COPY(d.brokerName, f[4]); COPY(d.accountType, f[5]); COPY(d.accountTypeName, f[6]);
        COPY(d.tradeAddress, f[7]); COPY(d.authCode, f[8]); COPY(d.appID, f[9]);
        d.character = (unsigned char)atoi(f[10]);
        d.counterType = atoi(f[11]);
        if (addAccount(&d)) COPY(findAcc(d.id)->moneyPwd, f[12]);
    }
    g_accFile = 2;
    if (fp) fclose(fp);
}

/* The form's data replaces the account's; the engine's login status stays. */
int updateAccount(AccountData *a)
{
    if (!a) return 0;
    lock();
    Account *acc = findAcc(a->id);
    if (acc) {
        int status = acc->d.status;
        acc->d = *a;
        acc->d.status = status;
        saveAccounts();
    }
    unlock();
    return acc != NULL;
}

static void sendAsset(Account *acc);

static void reportStatus(Account *acc, int status, int errId, const char *msg)
{
    acc->d.status = status;
    if (cb_accountStatus) cb_accountStatus(acc->d.id, status, errId, msg);
}

void openAccount(const char *accId)
{
    lock();
    Account *acc = findAcc(accId);
    if (acc) {
        reportStatus(acc, LOGON_CONNECT, 0, "已连接");
        if (acc->d.investorId[0] && acc->d.password[0]) {
            acc->loggedIn = 1;
            reportStatus(acc, LOGON_TRADE, 0, "登录成功");
            /* the open lots carried from an earlier day; the account builds today's from the trades */
            for (int i = 0; i < acc->nDetails && cb_positionDetail; i++) {
                if (acc->details[i].today || acc->details[i].d.volume <= 0) continue;
                PositionDetailData pd = acc->details[i].d;
                cb_positionDetail(acc->d.id, &pd);
            }
            sendAsset(acc);
        } else {
            reportStatus(acc, LOGON_FAIL, 3, "账号或密码为空");
        }
    }
    unlock();
}

void stopAccount(const char *accId)
{
    lock();
    Account *acc = findAcc(accId);
    if (acc && acc->d.status != LOGON_NONE) {
        acc->loggedIn = 0;
        reportStatus(acc, LOGON_NONE, 0, "已断开");
    }
    unlock();
}

void removeAccount(const char *accId)
{
    lock();
    for (int i = 0; i < g_nAcc; i++) {
        if (strcmp(g_acc[i]->d.id, accId ? accId : "") == 0) {
            freeAccount(g_acc[i]);
            memmove(&g_acc[i], &g_acc[i + 1], sizeof(Account *) * (size_t)(g_nAcc - i - 1));
            g_nAcc--;
            saveAccounts();
            break;
        }
    }
    unlock();
}

/* A login test holds a copy of the account; its callback runs before the call returns. */
void *startTradeLoginTest(AccountData *a, TestCallBack cb, int timeoutSec)
{
    (void)timeoutSec;
    AccountData *test = calloc(1, sizeof(AccountData));
    if (a) *test = *a;
    if (cb) {
        if (!test->investorId[0]) cb(1, "交易账号为空");
        else if (!test->password[0]) cb(2, "密码为空");
        else if (strcmp(test->password, test->investorId) == 0) cb(test->counterType == 7 ? 10006 : 140, "首次登录，请修改密码");
        else cb(0, "登录成功");
    }
    return test;
}

void updateFirstPassword(void *test, const char *oldPwd, const char *newPwd, TestCallBack cb, int timeoutSec)
{
    (void)timeoutSec;
    AccountData *a = test;
    if (!cb) return;
    if (!a) cb(1, "登录测试不存在");
    else if (strcmp(a->password, oldPwd ? oldPwd : "") != 0) cb(2, "原密码错误");
    else if (!newPwd || !newPwd[0]) cb(3, "新密码为空");
    else {
        COPY(a->password, newPwd);
        cb(0, "修改密码成功");
    }
}

void releaseTradeTest(void *test) { free(test); }

ErrorInfo *updateCTPLoginPassword(const char *accId, const char *oldPwd, const char *newPwd)
{
    lock();
    ErrorInfo *e;
    Account *acc = findAcc(accId);
    if (!acc) e = result(1, "账户不存在");
    else if (strcmp(acc->d.password, oldPwd ? oldPwd : "") != 0) e = result(2, "原密码错误");
    else if (!newPwd || !newPwd[0]) e = result(3, "新密码为空");
    else {
        COPY(acc->d.password, newPwd);
        saveAccounts();
        e = result(0, "");
    }
    unlock();
    return e;
}

ErrorInfo *updateCTPMoneyPassword(const char *accId, const char *oldPwd, const char *newPwd)
{
    lock();
    ErrorInfo *e;
    Account *acc = findAcc(accId);
    if (!acc) e = result(1, "账户不存在");
    else if (strcmp(acc->moneyPwd, oldPwd ? oldPwd : "") != 0) e = result(2, "原资金密码错误");
    else if (!newPwd || !newPwd[0]) e = result(3, "新密码为空");
    else {
        COPY(acc->moneyPwd, newPwd);
        saveAccounts();
        e = result(0, "");
    }
    unlock();
    return e;
}

/* ---------------------------------------------------------------- positions and assets */

static Prod *prodOf(Inst *in) { return findProd(in->d.productID); }

static double lastPrice(Inst *in, double fallback)
{
    return in && in->hasQuote ? in->q.LastPrice : fallback;
}

static Pos *findPos(Account *acc, const char *code, int isLong, int create)
{
    for (int i = 0; i < acc->nPos; i++)
        if (acc->pos[i].isLong == isLong && strcmp(acc->pos[i].code, code) == 0) return &acc->pos[i];
    if (!create) return NULL;
    GROW(acc->pos, acc->nPos, acc->capPos);
    Pos *p = &acc->pos[acc->nPos++];
    memset(p, 0, sizeof(*p));
    COPY(p->code, code);
    p->isLong = isLong;
    Inst *in = findInst(code);
    p->exchId = in ? in->d.exchId : 0;
    return p;
}

static void posVolumes(Account *acc, Pos *p, int *todayVol, int *hisVol, double *amount)
{
    *todayVol = *hisVol = 0;
    *amount = 0;
    for (int i = 0; i < acc->nDetails; i++) {
        Detail *d = &acc->details[i];
        if (d->d.isLong != p->isLong || strcmp(d->d.code, p->code) != 0 || d->d.volume <= 0) continue;
        if (d->today) *todayVol += d->d.volume; else *hisVol += d->d.volume;
        *amount += d->d.price * d->d.volume;
    }
}

static void fillPosition(Account *acc, Pos *p, PositionData *out)
{
    Inst *in = findInst(p->code);
    Prod *pr = in ? prodOf(in) : NULL;
    int mult = in ? in->d.volumeMultiple : 1;
    int todayVol, hisVol;
    double amount;
    posVolumes(acc, p, &todayVol, &hisVol, &amount);
    memset(out, 0, sizeof(*out));
    out->day = today();
    out->exchId = p->exchId;
    COPY(out->code, p->code);
    out->isLong = p->isLong;
    out->todayVol = todayVol;
    out->hisVol = hisVol;
    out->volume = todayVol + hisVol;
    out->frozenTodayVol = p->frozenToday;
    out->frozenVol = p->frozenToday + p->frozenHis;
    out->avgPrice = out->volume > 0 ? amount / out->volume : 0;
    out->margin = amount * mult * (pr ? pr->marginRatio : 0);
    out->settlePrice = in && in->hasQuote ? in->q.PreSettlementPrice : 0;
    out->profit = out->volume > 0 ? (lastPrice(in, out->avgPrice) * out->volume - amount) * mult * (p->isLong ? 1 : -1) : 0;
    out->openVol = p->openVol;
    out->openAmount = p->openAmount;
    out->closeVol = p->closeVol;
    out->closeAmount = p->closeAmount;
    out->closeProfit = p->closeProfit;
    out->commission = p->commission;
}

static void fillAsset(Account *acc, AssetData *a)
{
    memset(a, 0, sizeof(*a));
    COPY(a->currency, "CNY");
    a->preBalance = g_initBalance;
    a->deposit = acc->deposit;
    a->withdraw = acc->withdraw;
    for (int i = 0; i < acc->nPos; i++) {
        PositionData pd;
        fillPosition(acc, &acc->pos[i], &pd);
        a->margin += pd.margin;
        a->closeProfit += pd.closeProfit;
        a->positionProfit += pd.profit;
        a->commission += pd.commission;
    }
    for (int i = 0; i < acc->nOrders; i++) {
        Order *o = &acc->orders[i];
        if (o->d.status != ORDER_ACCEPT && o->d.status != ORDER_PART) continue;
        a->frozenMargin += o->d.frozenCash;
        a->frozenCommission += o->frozenCommission;
    }
    a->balance = a->preBalance + a->deposit - a->withdraw + a->closeProfit + a->positionProfit - a->commission;
    a->avail = a->balance - a->margin - a->frozenMargin - a->frozenCommission;
    a->withdrawQuota = a->avail - (a->positionProfit > 0 ? a->positionProfit : 0);
    if (a->withdrawQuota < 0) a->withdrawQuota = 0;
}

static void sendAsset(Account *acc)
{
    if (!cb_asset) return;
    AssetData a;
    fillAsset(acc, &a);
    cb_asset(acc->d.id, &a);
}

static void sendPosition(Account *acc, Pos *p)
{
    if (!cb_position) return;
    PositionData pd;
    fillPosition(acc, p, &pd);
    cb_position(acc->d.id, &pd);
}

static void sendOrder(Account *acc, Order *o)
{
    if (!cb_order) return;
    OrderData d = o->d;
    cb_order(acc->d.id, &d, 0);
}

int qryAccountAsset(const char *accId, AssetData *a)
{
    lock();
    Account *acc = findAcc(accId);
    if (acc && a) fillAsset(acc, a);
    unlock();
    return acc && a ? 1 : 0;
}

int qryAccountPosition(const char *accId, void **array)
{
    int n = 0;
    lock();
    Account *acc = findAcc(accId);
    *array = NULL;
    if (acc && acc->nPos > 0) {
        PositionData *out = calloc((size_t)acc->nPos, sizeof(PositionData));
        for (int i = 0; i < acc->nPos; i++) fillPosition(acc, &acc->pos[i], &out[n++]);
        *array = out;
    }
    unlock();
    return n;
}

int qryAccountOrder(const char *accId, void **array)
{
    int n = 0;
    lock();
    Account *acc = findAcc(accId);
    *array = NULL;
    if (acc && acc->nOrders > 0) {
        OrderData *out = calloc((size_t)acc->nOrders, sizeof(OrderData));
        for (int i = 0; i < acc->nOrders; i++) out[n++] = acc->orders[i].d;
        *array = out;
    }
    unlock();
    return n;
}

int qryAccountTrade(const char *accId, void **array)
{
    int n = 0;
    lock();
    Account *acc = findAcc(accId);
    *array = NULL;
    if (acc && acc->nTrades > 0) {
        n = acc->nTrades;
        TradeData *out = calloc((size_t)n, sizeof(TradeData));
        for (int i = 0; i < n; i++) out[i] = acc->trades[i].d;
        *array = out;
    }
    unlock();
    return n;
}

void releaseArrayPtr(void *array) { free(array); }

/* Volume that a close on this position can still take: today, older, or (other exchanges) all. */
static void closable(Account *acc, Pos *p, int *todayAvail, int *hisAvail)
{
    int todayVol, hisVol;
    double amount;
    posVolumes(acc, p, &todayVol, &hisVol, &amount);
    *todayAvail = todayVol - p->frozenToday;
    *hisAvail = hisVol - p->frozenHis;
}

/* Closable volume of the long (isBuy) or short holding of code. */
int getAvailPosition(const char *accId, int64_t strategyId, const char *code, int isBuy, int isCloseToday)
{
    (void)strategyId;
    int ret = 0;
    lock();
    Account *acc = findAcc(accId);
    Inst *in = findInst(code);
    Pos *p = acc && in ? findPos(acc, code, isBuy ? 1 : 0, 0) : NULL;
    if (p) {
        int t, h;
        closable(acc, p, &t, &h);
        Exch *e = findExch(in->d.exchId);
        if (isCloseToday) ret = t;
        else if (e && e->closeToday) ret = h;
        else ret = t + h;
    }
    unlock();
    return ret;
}

static int isToday(int day) { return day == 0 || day == today(); }

int qryALLAccountAsset(AssetCallBack cb)
{
    lock();
    for (int i = 0; i < g_nAcc; i++) {
        AssetData a;
        fillAsset(g_acc[i], &a);
        if (cb) cb(g_acc[i]->d.id, &a);
    }
    int n = g_nAcc;
    unlock();
    return n;
}

int qryHistoryAsset(const char *accId, int day, AssetCallBack cb)
{
    int n = 0;
    lock();
    Account *acc = findAcc(accId);
    if (acc && isToday(day)) {
        AssetData a;
        fillAsset(acc, &a);
        n = 1;
        if (cb) cb(acc->d.id, &a);
    }
    unlock();
    return n;
}

int qryHistoryOrder(const char *accId, int day, UpdateOrderCallBack cb)
{
    int n = 0;
    lock();
    Account *acc = findAcc(accId);
    if (acc && isToday(day)) {
        for (int i = 0; i < acc->nOrders; i++, n++) {
            OrderData d = acc->orders[i].d;
            if (cb) cb(acc->d.id, &d, 1);
        }
    }
    unlock();
    return n;
}

int qryHistoryTrade(const char *accId, int day, UpdateTradeCallBack cb)
{
    int n = 0;
    lock();
    Account *acc = findAcc(accId);
    if (acc && isToday(day)) {
        for (int i = 0; i < acc->nTrades; i++, n++) {
            TradeData d = acc->trades[i].d;
            if (cb) cb(acc->d.id, &d, 1);
        }
    }
    unlock();
    return n;
}

int qryHistoryPosition(const char *accId, int day, PositionCallBack cb)
{
    int n = 0;
    lock();
    Account *acc = findAcc(accId);
    if (acc && isToday(day)) {
        for (int i = 0; i < acc->nPos; i++, n++) {
            PositionData pd;
            fillPosition(acc, &acc->pos[i], &pd);
            if (cb) cb(acc->d.id, &pd);
        }
    }
    unlock();
    return n;
}

int qryHistoryPositionDetail(const char *accId, int day, PositionDetailCallBack cb)
{
    int n = 0;
    lock();
    Account *acc = findAcc(accId);
    if (acc && isToday(day)) {
        for (int i = 0; i < acc->nDetails; i++, n++) {
            PositionDetailData d = acc->details[i].d;
            if (cb) cb(acc->d.id, &d);
        }
    }
    unlock();
    return n;
}

int qryStrategyOrder(int64_t stId, STOrderCallBack cb)
{
    int n = 0;
    lock();
    for (int a = 0; a < g_nAcc; a++) {
        Account *acc = g_acc[a];
        for (int i = 0; i < acc->nOrders; i++) {
            if (acc->orders[i].d.srcId != stId) continue;
            OrderData d = acc->orders[i].d;
            n++;
            if (cb) cb(acc->d.id, &d);
        }
    }
    unlock();
    return n;
}

int qryStrategyTrade(int64_t stId, STTradeCallBack cb)
{
    int n = 0;
    lock();
    for (int a = 0; a < g_nAcc; a++) {
        Account *acc = g_acc[a];
        for (int i = 0; i < acc->nTrades; i++) {
            if (acc->trades[i].d.srcId != stId) continue;
            TradeData d = acc->trades[i].d;
            n++;
            if (cb) cb(acc->d.id, &d);
        }
    }
    unlock();
    return n;
}

/* Settlement statement in the CTP text layout (lines end in \r\n): the summary from the account's
 * asset, the day's trades and the positions held. Only today's data is kept, so today gets a
 * statement and any other day an empty one (as a counter answers for a day it has none of). */
#define APPEND(...) do { len += (size_t)snprintf(s + len, cap - len, __VA_ARGS__); \
    if (len >= cap) len = cap - 1; } while (0)
#define STATEMENT_DASH "----------------------------------------------------------------------------------------------------" \
    "--------------------\r\n"
static int isOption(Inst *in) { return in && (in->d.productType == 2 || in->d.productType == 6); }

static char *settlementText(Account *acc, const char *day)
{
    size_t cap = 8192 + (size_t)(acc->nTrades + acc->nPos) * 256, len = 0;
    char *s = malloc(cap);
    AssetData a;
    fillAsset(acc, &a);
    double optLong = 0, optShort = 0, premiumIn = 0, premiumOut = 0;
    for (int i = 0; i < acc->nPos; i++) {
        Inst *in = findInst(acc->pos[i].code);
        if (!isOption(in)) continue;
        PositionData pd;
        fillPosition(acc, &acc->pos[i], &pd);
        double value = lastPrice(in, pd.avgPrice) * pd.volume * in->d.volumeMultiple;
        if (pd.isLong) optLong += value; else optShort += value;
    }
    for (int i = 0; i < acc->nTrades; i++) {
        TradeData *t = &acc->trades[i].d;
        Inst *in = findInst(t->code);
        if (!isOption(in)) continue;
        double amount = t->price * t->vol * in->d.volumeMultiple;
        if (t->isBuy) premiumOut += amount; else premiumIn += amount;
    }
    APPEND("                 交易结算单(盯市) Settlement Statement(MTM)\r\n");
    APPEND("客户号 Client ID：  %s          客户名称 Client Name：%s\r\n", acc->d.investorId,
        acc->d.nick[0] ? acc->d.nick : acc->d.investorId);
    APPEND("日期 Date：%s\r\n\r\n", day);
    APPEND("                   资金状况  币种：人民币  Account Summary  Currency：CNY\r\n");
    APPEND("期初结存 Balance b/f：%.2f  基础保证金 Initial Margin：0.00\r\n", a.preBalance);
    APPEND("出 入 金 Deposit/Withdrawal：%.2f  期末结存 Balance c/f：%.2f\r\n", a.deposit - a.withdraw, a.balance);
    APPEND("平仓盈亏 Realized P/L：%.2f  质 押 金 Pledge Amount：0.00\r\n", a.closeProfit);
    APPEND("持仓盯市盈亏 MTM P/L：%.2f  客户权益 Client Equity：%.2f\r\n", a.positionProfit, a.balance);
    APPEND("期权执行盈亏 Exercise P/L：0.00  货币质押保证金占用 FX Pledge Occ.：0.00\r\n");
    APPEND("手 续 费 Commission：%.2f  保证金占用 Margin Occupied：%.2f\r\n", a.commission, a.margin);
    APPEND("行权手续费 Exercise Fee：0.00  多头期权市值 Market value(long)：%.2f\r\n", optLong);
    APPEND("货币质入 New FX Pledge：0.00  空头期权市值 Market value(short)：%.2f\r\n", optShort);
    APPEND("货币质出 FX Redemption：0.00  市值权益 Market value(equity)：%.2f\r\n", a.balance + optLong - optShort);
    APPEND("可用资金 Fund Avail.：%.2f  权利金收入 Premium received：%.2f\r\n", a.avail, premiumIn);
    APPEND("风 险 度 Risk Degree：%.2f%%  权利金支出 Premium paid：%.2f\r\n\r\n",
        a.balance != 0 ? a.margin / a.balance * 100 : 0, premiumOut);

    APPEND("                             成交记录 Transaction Record\r\n" STATEMENT_DASH);
    APPEND("|成交日期|交易所|品种|合约|买/卖|投/保|成交价|手数|成交额|开平|手续费|平仓盈亏|权利金收支|成交序号|\r\n" STATEMENT_DASH);
    for (int i = 0; i < acc->nTrades; i++) {
        Trade *tr = &acc->trades[i];
        TradeData *t = &tr->d;
        Inst *in = findInst(t->code);
        Prod *pr = in ? prodOf(in) : NULL;
        Exch *e = findExch(t->exchId);
        double amount = t->price * t->vol * (in ? in->d.volumeMultiple : 1);
        APPEND("|%s|%s|%s|%s|%s|投|%.3f|%d|%.2f|%s|%.2f|%.2f|%.2f|%s|\r\n", day, e ? e->d.name : "",
            pr ? pr->d.productName : "", t->code, t->isBuy ? "买" : "卖", t->price, t->vol, amount,
            t->offset == OFFSET_OPEN ? "开" : "平", tr->commission, tr->closeProfit,
            isOption(in) ? (t->isBuy ? -amount : amount) : 0, t->id);
    }
    APPEND(STATEMENT_DASH "\r\n");

    APPEND("                             持仓汇总 Positions\r\n" STATEMENT_DASH);
    APPEND("|品种|合约|买持|买均价|卖持|卖均价|昨结算|今结算|持仓盯市盈亏|保证金占用|投/保|多头期权市值|空头期权市值|\r\n"
        STATEMENT_DASH);
    for (int i = 0; i < acc->nPos; i++) {
        Pos *p = &acc->pos[i];
        /* one row per instrument: the long holding's entry writes it, a short one only without a long */
        if (!p->isLong && findPos(acc, p->code, 1, 0)) continue;
        PositionData lp, sp;
        Pos *longPos = p->isLong ? p : NULL, *shortPos = findPos(acc, p->code, 0, 0);
        memset(&lp, 0, sizeof(lp));
        memset(&sp, 0, sizeof(sp));
        if (longPos) fillPosition(acc, longPos, &lp);
        if (shortPos) fillPosition(acc, shortPos, &sp);
        if (lp.volume + sp.volume <= 0) continue;
        Inst *in = findInst(p->code);
        Prod *pr = in ? prodOf(in) : NULL;
        int mult = in ? in->d.volumeMultiple : 1;
        double settle = lastPrice(in, 0);
        APPEND("|%s|%s|%d|%.3f|%d|%.3f|%.3f|%.3f|%.2f|%.2f|投|%.2f|%.2f|\r\n", pr ? pr->d.productName : "", p->code,
            lp.volume, lp.avgPrice, sp.volume, sp.avgPrice, in && in->hasQuote ? in->q.PreSettlementPrice : 0, settle,
            lp.profit + sp.profit, lp.margin + sp.margin, isOption(in) ? settle * lp.volume * mult : 0,
            isOption(in) ? settle * sp.volume * mult : 0);
    }
    APPEND(STATEMENT_DASH "\r\n");
    return s;
}

ErrorInfo *qrySettlementInfo(const char *accId, const char *day, SettlementInfoCallBack cb, void *userParam)
{
    lock();
    ErrorInfo *e;
    Account *acc = findAcc(accId);
    if (!acc) {
        e = result(1, "账户不存在");
    } else {
        char *s = day && atoi(day) == today() ? settlementText(acc, day) : NULL;
        if (cb) cb(s ? s : "", userParam);
        free(s);
        e = result(0, "");
    }
    unlock();
    return e;
}

/* The key login form of the monitoring centre (CFMMC) for the account, as the counter hands it out:
 * broker, investor, key number and a one-time key made from them and the password. 1 for an
 * unknown account. */
int qryCFMMCTradingAccount(const char *accId, StringCallBack cb)
{
    static int keyId;
    char body[256], src[160];
    lock();
    Account *acc = findAcc(accId);
    if (acc) {
        snprintf(src, sizeof(src), "%s|%s|%d", acc->d.investorId, acc->d.password, ++keyId);
        uint32_t h = 2166136261u;
        for (const char *c = src; *c; c++) h = (h ^ (unsigned char)*c) * 16777619u;
        snprintf(body, sizeof(body), "companyID=%s&userid=%s&keyid=%d&passwd=%08X", acc->d.brokerNo,
            acc->d.investorId, keyId, h);
        if (cb) cb(body);
    }
    unlock();
    return acc ? 0 : 1;
}

/* ---------------------------------------------------------------- bank transfers */

ErrorInfo *qryBankAccount(const char *accId, BankAccountCallBack cb)
{
    lock();
    ErrorInfo *e;
    Account *acc = findAcc(accId);
    if (!acc) {
        e = result(1, "账户不存在");
    } else {
        BankAccount b;
        memset(&b, 0, sizeof(b));
        snprintf(b.bankAccount, sizeof(b.bankAccount), "6222%012d", atoi(acc->d.investorId) % 1000000000);
        COPY(b.accountID, acc->d.investorId);
        if (cb) cb(&b);
        e = result(0, "");
    }
    unlock();
    return e;
}

ErrorInfo *qryBankAccountMoney(const char *accId, const char *bankAccId, const char *bankPwd,
                               const char *cashPwd, MoneyCallBack cb)
{
    (void)bankAccId; (void)bankPwd; (void)cashPwd;
    lock();
    ErrorInfo *e;
    Account *acc = findAcc(accId);
    if (!acc) {
        e = result(1, "账户不存在");
    } else {
        if (cb) cb(acc->bankBalance);
        e = result(0, "");
    }
    unlock();
    return e;
}

ErrorInfo *qryBankAccountTransfer(const char *accId, const char *bankAccId, BankTransferSerialCallBack cb)
{
    (void)bankAccId;
    lock();
    ErrorInfo *e;
    Account *acc = findAcc(accId);
    if (!acc) {
        e = result(1, "账户不存在");
    } else {
        for (int i = 0; i < acc->nSerials; i++) {
            BankTransferSerial s = acc->serials[i];
            if (cb) cb(&s);
        }
        e = result(0, "");
    }
    unlock();
    return e;
}

ErrorInfo *transferAccounts(const char *accId, const char *bankAccId, const char *bankPwd, const char *cashPwd,
                            double amount, int b2f, BankTransferSerialCallBack cb)
{
    (void)bankAccId; (void)bankPwd; (void)cashPwd;
    lock();
    ErrorInfo *e = NULL;
    Account *acc = findAcc(accId);
    if (!acc) {
        e = result(1, "账户不存在");
    } else if (amount <= 0) {
        e = result(2, "转账金额必须大于0");
    } else {
        AssetData a;
        fillAsset(acc, &a);
        if (b2f && amount > acc->bankBalance) e = result(3, "银行余额不足");
        else if (!b2f && amount > a.withdrawQuota) e = result(4, "可取资金不足");
    }
    if (acc && !e) {
        char t[16];
        BankTransferSerial s;
        memset(&s, 0, sizeof(s));
        if (b2f) { acc->bankBalance -= amount; acc->deposit += amount; }
        else { acc->bankBalance += amount; acc->withdraw += amount; }
        s.b2f = b2f ? 1 : 0;
        nowText(t, sizeof(t), "%Y%m%d%H%M%S");
        s.tradeTime = atoll(t);
        snprintf(s.bankSerial, sizeof(s.bankSerial), "%lld", (long long)g_serialSeq++);
        s.tradeAmount = amount;
        COPY(s.errorMsg, "转账成功");
        GROW(acc->serials, acc->nSerials, acc->capSerials);
        acc->serials[acc->nSerials++] = s;
        if (cb) cb(&s);
        sendAsset(acc);
        e = result(0, "");
    }
    unlock();
    return e;
}

/* ---------------------------------------------------------------- commission and margin ratios */

static void fillCommission(Inst *in, CommissionRatio *c)
{
    Prod *p = prodOf(in);
    memset(c, 0, sizeof(*c));
    COPY(c->code, in->d.code);
    c->exchId = in->d.exchId;
    if (!p) return;
    c->openRatioByMoney = c->closeRatioByMoney = c->closeTodayRatioByMoney = p->commByMoney;
    c->openRatioByVolume = c->closeRatioByVolume = c->closeTodayRatioByVolume = p->commByVolume;
}

static void fillMargin(Inst *in, MarginRatio *m)
{
    Prod *p = prodOf(in);
    memset(m, 0, sizeof(*m));
    COPY(m->code, in->d.code);
    m->exchId = in->d.exchId;
    if (p) m->longMarginRatioByMoney = m->shortMarginRatioByMoney = p->marginRatio;
}

/* load* gives the ratios already asked for with qry* */
void loadCommssionRatio(const char *accId, UpdateCommissionRatioCallBack cb)
{
    lock();
    for (int i = 0; i < g_nInst; i++) {
        if (!(g_inst[i].queried & 1)) continue;
        CommissionRatio c;
        fillCommission(&g_inst[i], &c);
        if (cb) cb(accId, &c);
    }
    unlock();
}

void loadMarginRatio(const char *accId, UpdateMarginRatioCallBack cb)
{
    lock();
    for (int i = 0; i < g_nInst; i++) {
        if (!(g_inst[i].queried & 2)) continue;
        MarginRatio m;
        fillMargin(&g_inst[i], &m);
        if (cb) cb(accId, &m);
    }
    unlock();
}

void qryCommssionRatio(const char *accId, const char *code, int exchId)
{
    (void)exchId;
    lock();
    Inst *in = findInst(code);
    if (in) {
        CommissionRatio c;
        in->queried |= 1;
        fillCommission(in, &c);
        if (cb_commission) cb_commission(accId, &c);
    }
    unlock();
}

void qryMarginRatio(const char *accId, const char *code, int exchId)
{
    (void)exchId;
    lock();
    Inst *in = findInst(code);
    if (in) {
        MarginRatio m;
        in->queried |= 2;
        fillMargin(in, &m);
        if (cb_margin) cb_margin(accId, &m);
    }
    unlock();
}

/* ---------------------------------------------------------------- orders */

static double commissionOf(Inst *in, double price, int vol)
{
    Prod *p = prodOf(in);
    if (!p) return 0;
    return vol * p->commByVolume + price * vol * in->d.volumeMultiple * p->commByMoney;
}

static double orderPrice(Inst *in, int priceType, double priceValue, int isBuy)
{
    if (priceType == 0 || !in->hasQuote) return priceValue;
    double ticks = (isBuy ? priceValue : -priceValue) * in->d.priceTick;
    switch (priceType) {
    case 1: case 2: return (isBuy ? in->q.AskPrice1 : in->q.BidPrice1) + ticks;  /* 对手价, 市价 */
    case 3: return in->q.LastPrice + ticks;                                     /* 最新价 */
    case 4: return (isBuy ? in->q.BidPrice1 : in->q.AskPrice1) + ticks;          /* 排队价 */
    default: return priceValue;
    }
}

static void addDetail(Account *acc, TradeData *t, int isLong)
{
    GROW(acc->details, acc->nDetails, acc->capDetails);
    Detail *d = &acc->details[acc->nDetails++];
    memset(d, 0, sizeof(*d));
    COPY(d->d.id, t->id);
    d->d.time = t->datetime;
    d->d.srcId = t->srcId;
    d->d.exchId = t->exchId;
    COPY(d->d.code, t->code);
    d->d.isLong = (unsigned char)isLong;
    d->d.volume = t->vol;
    d->d.price = t->price;
    d->today = 1;
}

/* Older (not today's) open details, no callbacks: the account is not reported yet. */
static void carryPositions(Account *acc)
{
    for (int i = 0; i < g_nCarry; i++) {
        Carry *c = &g_carry[i];
        Inst *in = findInst(c->code);
        if (strcmp(c->accId, acc->d.id) != 0 || !in) continue;
        findPos(acc, c->code, c->isLong, 1);
        GROW(acc->details, acc->nDetails, acc->capDetails);
        Detail *d = &acc->details[acc->nDetails++];
        memset(d, 0, sizeof(*d));
        snprintf(d->d.id, sizeof(d->d.id), "Y%d", i + 1);
        d->d.exchId = in->d.exchId;
        COPY(d->d.code, c->code);
        d->d.isLong = (unsigned char)c->isLong;
        d->d.volume = c->volume;
        d->d.price = c->price;
        d->today = 0;
    }
}

/* Takes vol from the open details of one side, first in first out; today selects which ones
 * (1 today, 0 older, -1 older first and then today). Returns the close profit. */
static double closeDetails(Account *acc, const char *code, int isLong, int vol, double price, int mult, int today)
{
    double profit = 0;
    for (int pass = 0; pass < 2 && vol > 0; pass++) {
        int wantToday = today == -1 ? pass : today;
        if (today != -1 && pass == 1) break;
        for (int i = 0; i < acc->nDetails && vol > 0; i++) {
            Detail *d = &acc->details[i];
            if (d->d.isLong != isLong || d->today != wantToday || d->d.volume <= 0 || strcmp(d->d.code, code) != 0)
                continue;
            int take = d->d.volume < vol ? d->d.volume : vol;
            d->d.volume -= take;
            d->d.closeVol += take;
            vol -= take;
            profit += (price - d->d.price) * take * mult * (isLong ? 1 : -1);
        }
    }
    return profit;
}

static void releaseFrozen(Account *acc, Order *o, int notify)
{
    if (o->frozenToday || o->frozenHis) {
        Pos *p = findPos(acc, o->d.code, o->d.isBuy ? 0 : 1, 0);
        if (p) {
            p->frozenToday -= o->frozenToday;
            p->frozenHis -= o->frozenHis;
            if (notify) sendPosition(acc, p);
        }
    }
    o->frozenToday = o->frozenHis = 0;
    o->d.frozenCash = 0;
    o->frozenCommission = 0;
}

static void fill(Account *acc, Order *o, Inst *in)
{
    int vol = o->d.originalVol - o->d.tradedVol;
    double price = o->d.price;
    int mult = in->d.volumeMultiple;
    int isOpen = o->d.offset == OFFSET_OPEN;
    int posLong = isOpen ? o->d.isBuy : !o->d.isBuy;
    int frozenToday = o->frozenToday, frozenHis = o->frozenHis;

    releaseFrozen(acc, o, 0);
    o->d.tradedVol += vol;
    o->d.status = ORDER_ALL;
    COPY(o->d.statusMsg, "全部成交");
    o->d.updateTime = counterTime();

    TradeData t;
    memset(&t, 0, sizeof(t));
    snprintf(t.id, sizeof(t.id), "%lld", (long long)++g_tradeSeq);
    t.ordId = o->d.ordId;
    t.srcId = o->d.srcId;
    t.exchId = o->d.exchId;
    COPY(t.code, o->d.code);
    t.isBuy = o->d.isBuy;
    t.offset = o->d.offset;
    t.price = price;
    t.vol = vol;
    t.datetime = o->d.updateTime;

    Pos *p = findPos(acc, o->d.code, posLong, 1);
    double comm = commissionOf(in, price, vol), closeProfit = 0;
    p->commission += comm;
    if (isOpen) {
        p->openVol += vol;
        p->openAmount += price * vol * mult;
    } else {
        p->closeVol += vol;
        p->closeAmount += price * vol * mult;
        if (frozenToday || frozenHis) {
            closeProfit += closeDetails(acc, o->d.code, posLong, frozenToday, price, mult, 1);
            closeProfit += closeDetails(acc, o->d.code, posLong, frozenHis, price, mult, 0);
        }
        p->closeProfit += closeProfit;
    }
    GROW(acc->trades, acc->nTrades, acc->capTrades);
    Trade *tr = &acc->trades[acc->nTrades++];
    tr->d = t;
    tr->commission = comm;
    tr->closeProfit = closeProfit;

    sendOrder(acc, o);
    if (cb_trade) {
        TradeData td = t;
        cb_trade(acc->d.id, &td, 0);
    }
    if (isOpen) addDetail(acc, &t, posLong);
    sendPosition(acc, p);
    sendAsset(acc);
    checkRisk(acc);
}

static int openLimited(Account *acc, const char *code);

static int64_t placeOrder(SubmitOrderData *s)
{
    if (!s) return 0;
    Account *acc = findAcc(s->accId);
    Inst *in = findInst(s->code);
    if (!acc || !acc->loggedIn || !in || s->vol <= 0 || s->offset > OFFSET_CLOSE_TODAY) return 0;
    if (s->offset == OFFSET_OPEN && openLimited(acc, s->code)) return 0;
    int isBuy = s->isBuy ? 1 : 0;
    double price = orderPrice(in, s->priceType, s->priceValue, isBuy);
    if (price <= 0) return 0;

    int frozenToday = 0, frozenHis = 0;
    Pos *closePos = NULL;
    if (s->offset != OFFSET_OPEN) {
        Exch *e = findExch(in->d.exchId);
        int t = 0, h = 0;
        closePos = findPos(acc, s->code, isBuy ? 0 : 1, 0);
        if (closePos) closable(acc, closePos, &t, &h);
        if (e && e->closeToday) {
            if (s->offset == OFFSET_CLOSE_TODAY) frozenToday = s->vol <= t ? s->vol : -1;
            else frozenHis = s->vol <= h ? s->vol : -1;
        } else if (s->vol <= t + h) {
            frozenHis = s->vol <= h ? s->vol : h;
            frozenToday = s->vol - frozenHis;
        } else {
            frozenToday = -1;
        }
        if (frozenToday < 0 || frozenHis < 0) return 0;
        closePos->frozenToday += frozenToday;
        closePos->frozenHis += frozenHis;
    }

    GROW(acc->orders, acc->nOrders, acc->capOrders);
    Order *o = &acc->orders[acc->nOrders++];
    memset(o, 0, sizeof(*o));
    o->d.ordId = ++g_orderSeq;
    o->d.srcId = s->srcId;
    o->d.exchId = in->d.exchId;
    COPY(o->d.code, in->d.code);
    o->d.isBuy = (unsigned char)isBuy;
    o->d.offset = s->offset;
    o->d.isLimit = s->priceType;
    o->d.price = price;
    o->d.originalVol = s->vol;
    o->d.status = ORDER_ACCEPT;
    COPY(o->d.statusMsg, "已报");
    o->d.submitTime = o->d.updateTime = counterTime();
    o->d.tradingDay = today();
    o->frozenToday = frozenToday;
    o->frozenHis = frozenHis;
    if (s->offset == OFFSET_OPEN) {
        Prod *p = prodOf(in);
        o->d.frozenCash = price * s->vol * in->d.volumeMultiple * (p ? p->marginRatio : 0);
    }
    o->frozenCommission = commissionOf(in, price, s->vol);
    int64_t id = o->d.ordId;

    sendOrder(acc, o);
    if (closePos) sendPosition(acc, closePos);
    double last = lastPrice(in, price);
    if (isBuy ? price >= last : price <= last) fill(acc, o, in);
    else sendAsset(acc);
    return id;
}

int64_t sendOrderWithTimeout(SubmitOrderData *order, int timeout)
{
    (void)timeout;
    lock();
    int64_t id = placeOrder(order);
    unlock();
    return id;
}

/* The submit id handed to cb is the order id as text. */
int64_t submitOrderWithTimeout(SubmitOrderData *order, int timeout, StringCallBack cb)
{
    (void)timeout;
    lock();
    int64_t id = placeOrder(order);
    if (id && cb) {
        char buf[32];
        snprintf(buf, sizeof(buf), "%lld", (long long)id);
        cb(buf);
    }
    unlock();
    return id;
}

static void cancelOne(Account *acc, Order *o)
{
    if (o->d.status != ORDER_ACCEPT && o->d.status != ORDER_PART) return;
    releaseFrozen(acc, o, 1);
    o->d.status = ORDER_CANCELED;
    COPY(o->d.statusMsg, "已撤单");
    o->d.updateTime = counterTime();
    sendOrder(acc, o);
    sendAsset(acc);

    CancelCount *c = NULL;
    for (int i = 0; i < acc->nCancels; i++)
        if (strcmp(acc->cancels[i].code, o->d.code) == 0) c = &acc->cancels[i];
    if (!c) {
        GROW(acc->cancels, acc->nCancels, acc->capCancels);
        c = &acc->cancels[acc->nCancels++];
        memset(c, 0, sizeof(*c));
        COPY(c->code, o->d.code);
    }
    c->times++;
    if (cb_cancelTimes) cb_cancelTimes(acc->d.id, c->code, c->times);
}

void cancelOrders(CancelOrderData *list, int count)
{
    lock();
    for (int k = 0; list && k < count; k++) {
        Account *acc = findAcc(list[k].accId);
        if (!acc) continue;
        for (int i = 0; i < acc->nOrders; i++)
            if (acc->orders[i].d.ordId == list[k].ordId) cancelOne(acc, &acc->orders[i]);
    }
    unlock();
}

/* strategyId 0 takes every open order of the account, otherwise only that strategy's */
void cancelAllOrder(const char *accId, int64_t strategyId)
{
    lock();
    Account *acc = findAcc(accId);
    for (int i = 0; acc && i < acc->nOrders; i++)
        if (strategyId == 0 || acc->orders[i].d.srcId == strategyId) cancelOne(acc, &acc->orders[i]);
    unlock();
}

/* Closes every position of the account at the quote of the price type (as orderPrice takes it),
 * ticks price ticks beyond it. */
static void closeAll(Account *acc, int priceType, double ticks)
{
    for (int i = 0; i < acc->nPos; i++) {
        Pos p = acc->pos[i];
        Inst *in = findInst(p.code);
        Exch *e = in ? findExch(in->d.exchId) : NULL;
        int t, h;
        closable(acc, &acc->pos[i], &t, &h);
        SubmitOrderData s;
        memset(&s, 0, sizeof(s));
        COPY(s.accId, acc->d.id);
        s.exchId = p.exchId;
        COPY(s.code, p.code);
        s.isBuy = (unsigned char)!p.isLong;
        if (in && in->hasQuote)
            s.priceValue = orderPrice(in, priceType, 0, s.isBuy) + (s.isBuy ? ticks : -ticks) * in->d.priceTick;
        if (e && e->closeToday) {
            if (t > 0) { s.vol = t; s.offset = OFFSET_CLOSE_TODAY; placeOrder(&s); }
            if (h > 0) { s.vol = h; s.offset = OFFSET_CLOSE; placeOrder(&s); }
        } else if (t + h > 0) {
            s.vol = t + h;
            s.offset = OFFSET_CLOSE;
            placeOrder(&s);
        }
    }
}

/* Closes every position of the account at the opposite quote (which fills). Positions here are
 * the account's; a strategy id other than 0 has none. */
void closeAllPosition(const char *accId, int64_t strategyId)
{
    lock();
    Account *acc = findAcc(accId);
    if (acc && strategyId == 0) closeAll(acc, 1, 0);
    unlock();
}

/* ---------------------------------------------------------------- small JSON helpers */

/* Number or string value of a top-level "key" (first match), copied into out. */
static int jsonValue(const char *json, const char *key, char *out, size_t size)
{
    char pat[64];
    snprintf(pat, sizeof(pat), "\"%s\"", key);
    const char *p = json ? strstr(json, pat) : NULL;
    if (!p) return 0;
    p += strlen(pat);
    while (*p == ' ' || *p == '\t' || *p == '\n' || *p == '\r') p++;
    if (*p != ':') return 0;
    p++;
    while (*p == ' ' || *p == '\t' || *p == '\n' || *p == '\r') p++;
    size_t n = 0;
    if (*p == '"') {
        p++;
        while (*p && *p != '"' && n + 1 < size) out[n++] = *p++;
    } else {
        while (*p && *p != ',' && *p != '}' && *p != ' ' && n + 1 < size) out[n++] = *p++;
    }
    out[n] = 0;
    return 1;
}

static int64_t jsonInt(const char *json, const char *key)
{
    char buf[64];
    return jsonValue(json, key, buf, sizeof(buf)) ? atoll(buf) : 0;
}

/* json with extra members appended before its closing brace (later members win on parse) */
static char *jsonAppend(const char *json, const char *members)
{
    if (!json) json = "{}";
    const char *end = strrchr(json, '}');
    size_t head = end ? (size_t)(end - json) : strlen(json);
    while (head > 0 && (json[head - 1] == ' ' || json[head - 1] == '\n' || json[head - 1] == '\r' || json[head - 1] == '\t'))
        head--;
    int empty = head > 0 && json[head - 1] == '{';
    char *s = malloc(head + strlen(members) + 4);
    memcpy(s, json, head);
    s[head] = 0;
    if (head == 0) strcat(s, "{");
    else if (!empty) strcat(s, ",");
    strcat(s, members);
    strcat(s, "}");
    return s;
}

/* ---------------------------------------------------------------- built-in algos */

static BAlgo *findAlgo(int64_t id)
{
    for (int i = 0; i < g_nAlgo; i++)
        if (g_algo[i].id == id) return &g_algo[i];
    return NULL;
}

static int64_t algoIdOf(const char *json)
{
    int64_t id = jsonInt(json, "AlgoId");
    if (!id) id = jsonInt(json, "AlgoID");
    if (!id) id = jsonInt(json, "algoId");
    return id;
}

static void reportAlgo(BAlgo *a, int status)
{
    a->status = status;
    if (!cb_algoStatus) return;
    AlgoStatusBuffer b;
    memset(&b, 0, sizeof(b));
    b.updateSec = nowSec();
    b.status = status;
    cb_algoStatus(a->accId, a->type, a->id, &b);
}

static BAlgo *storeAlgo(int64_t id, const char *json, int type)
{
    GROW(g_algo, g_nAlgo, g_capAlgo);
    BAlgo *a = &g_algo[g_nAlgo++];
    memset(a, 0, sizeof(*a));
    a->id = id;
    a->type = type;
    a->json = strdup(json ? json : "{}");
    if (!jsonValue(json, "AccId", a->accId, sizeof(a->accId)))
        jsonValue(json, "accId", a->accId, sizeof(a->accId));
    return a;
}

int64_t createBAlgo(const char *json, int algoType)
{
    lock();
    BAlgo *a = storeAlgo(++g_algoSeq, json, algoType);
    int64_t id = a->id;
    reportAlgo(a, ALGO_READY);
    unlock();
    return id;
}

/* A running algo cannot be changed. */
int updateBAlgo(const char *json)
{
    lock();
    BAlgo *a = findAlgo(algoIdOf(json));
    int ok = a && a->status != ALGO_RUNNING;
    if (ok) {
        free(a->json);
        a->json = strdup(json);
        reportAlgo(a, a->status);
    }
    unlock();
    return ok;
}

/* A saved algo comes back with its own id (and the status it was saved with, running ones paused):
   the engine's own "Status", the last one of the file (getBAlgoJson appends it after the model's). */
void loadBAlgo(const char *json, int algoType)
{
    lock();
    int64_t id = algoIdOf(json);
    if (!id) id = ++g_algoSeq;
    if (id > g_algoSeq) g_algoSeq = id;
    if (!findAlgo(id)) {
        BAlgo *a = storeAlgo(id, json, algoType);
        const char *own = json, *p;
        while (json && (p = strstr(own + 1, "\"Status\""))) own = p;
        int status = (int)jsonInt(own, "Status");
        reportAlgo(a, status == ALGO_RUNNING ? ALGO_PAUSE : status);
    }
    unlock();
}

/* The stored JSON with the engine's id and status appended; "" for an unknown id. */
void getBAlgoJson(int64_t algoId, AlgoJsonCallBack cb)
{
    lock();
    BAlgo *a = findAlgo(algoId);
    if (a) {
        char members[96];
        snprintf(members, sizeof(members), "\"AlgoID\":%lld,\"Status\":%d", (long long)a->id, a->status);
        char *s = jsonAppend(a->json, members);
        if (cb) cb(algoId, s);
        free(s);
    } else if (cb) {
        cb(algoId, "");
    }
    unlock();
}

/* The timed close (定时平仓, algo type 9) sends the close order its JSON describes, with the algo
 * as its source, and reports its status as AlvofenDll.FlexOrderStatus: what traded, and its end
 * once the order is filled or refused. */
static void flexClose(BAlgo *a)
{
    struct { int updateSec, status, tradeVolume, orderVolume; double tradeAvg; int retryTimes; } f;
    SubmitOrderData s;
    char v[32] = "";
    memset(&s, 0, sizeof(s));
    memset(&f, 0, sizeof(f));
    COPY(s.accId, a->accId);
    s.srcId = a->id;
    jsonValue(a->json, "Code", s.code, sizeof(s.code));
    jsonValue(a->json, "IsBuy", v, sizeof(v));
    s.isBuy = strcmp(v, "true") == 0;
    s.offset = (unsigned char)jsonInt(a->json, "OffsetFlag");
    s.vol = f.orderVolume = (int)jsonInt(a->json, "Vol");
    s.priceType = (unsigned char)jsonInt(a->json, "OrderPriceType");
    if (jsonValue(a->json, "OrderPriceValue", v, sizeof(v))) s.priceValue = atof(v);
    int64_t id = placeOrder(&s);
    Account *acc = findAcc(a->accId);
    for (int i = 0; id && i < acc->nOrders; i++)
        if (acc->orders[i].d.ordId == id && acc->orders[i].d.status == ORDER_ALL) {
            f.tradeVolume = acc->orders[i].d.tradedVol;
            f.tradeAvg = acc->orders[i].d.price;
        }
    a->status = f.status = !id || f.tradeVolume == s.vol ? ALGO_END : ALGO_RUNNING;
    f.updateSec = nowSec();
    if (cb_algoStatus) cb_algoStatus(a->accId, a->type, a->id, &f);
}

int startBAlgo(int64_t algoId)
{
    lock();
    BAlgo *a = findAlgo(algoId);
    int ok = a && a->status != ALGO_CANCEL && a->status != ALGO_END;
    if (ok) reportAlgo(a, ALGO_RUNNING);
    if (ok && a->type == 9) flexClose(a);
    unlock();
    return ok;
}

static void algoCommand(int64_t algoId, int cmd, int arg1, int arg2, int status)
{
    lock();
    BAlgo *a = findAlgo(algoId);
    if (a) {
        a->lastCmd = cmd;
        a->lastArg1 = arg1;
        a->lastArg2 = arg2;
        reportAlgo(a, status < 0 ? a->status : status);
    }
    unlock();
}

void stopBAlgo(int64_t algoId) { algoCommand(algoId, 1, 0, 0, ALGO_PAUSE); }
void cancelBAlgo(int64_t algoId) { algoCommand(algoId, 2, 0, 0, ALGO_CANCEL); }

/* One lot of the algo's instrument from its account at the opposite price, the algo as its source. */
static Order *algoOrder(BAlgo *a, const char *code, int isBuy, int offset)
{
    SubmitOrderData s;
    memset(&s, 0, sizeof(s));
    COPY(s.accId, a->accId);
    s.srcId = a->id;
    COPY(s.code, code);
    s.priceType = 1;
    s.vol = 1;
    s.isBuy = (unsigned char)isBuy;
    s.offset = (unsigned char)offset;
    Account *acc = findAcc(a->accId);
    return placeOrder(&s) ? &acc->orders[acc->nOrders - 1] : NULL;
}

static void reportUnit(BAlgo *a, AlgoUnitStatus *u)
{
    u->updateSec = nowSec();
    AlgoUnitStatus c = *u;
    if (cb_algoUnit) cb_algoUnit(a->accId, &c);
}

/* Opens vol lots of the algo's instrument and side (0 only restarts it), one unit per lot. */
void openBAlgo(int64_t algoId, int vol)
{
    lock();
    algoCommand(algoId, 4, vol, 0, ALGO_RUNNING);
    BAlgo *a = findAlgo(algoId);
    for (int i = 0; a && i < vol; i++) {
        AlgoUnitStatus u;
        char isBuy[8] = "";
        memset(&u, 0, sizeof(u));
        u.algoId = algoId;
        jsonValue(a->json, "Code", u.code, sizeof(u.code));
        jsonValue(a->json, "IsBuy", isBuy, sizeof(isBuy));
        u.isBuy = strcmp(isBuy, "true") == 0;
        Order *o = algoOrder(a, u.code, u.isBuy, OFFSET_OPEN);
        if (!o) break;
        u.openVol = o->d.tradedVol;
        u.openPrice = o->d.price;
        for (int j = 0; j < g_nUnit; j++)
            if (g_unit[j].algoId == algoId) u.unitNo++;
        u.unitNo++;
        GROW(g_unit, g_nUnit, g_capUnit);
        g_unit[g_nUnit++] = u;
        reportUnit(a, &g_unit[g_nUnit - 1]);
    }
    unlock();
}

/* 委托平仓 (cmd 0) closes a held unit with an order of the algo; 弃委托 (cmd 1) gives it up. */
void changeAlgoUnit(int64_t algoId, int unitNo, int cmd)
{
    lock();
    algoCommand(algoId, 5, unitNo, cmd, -1);
    BAlgo *a = findAlgo(algoId);
    for (int i = 0; a && i < g_nUnit; i++) {
        AlgoUnitStatus *u = &g_unit[i];
        if (u->algoId != algoId || u->unitNo != unitNo || u->status != 0) continue;
        if (cmd == 1) {
            u->status = 3;
        } else {
            Inst *in = findInst(u->code);
            Exch *e = findExch(in->d.exchId);
            Order *o = u->openVol ? algoOrder(a, u->code, !u->isBuy, e && e->closeToday ? OFFSET_CLOSE_TODAY : OFFSET_CLOSE) : NULL;
            if (!o) break;
            u->status = o->d.tradedVol ? 2 : 1;
            u->closeVol = o->d.tradedVol;
            u->closePrice = o->d.price;
            u->closeProfit = (u->closePrice - u->openPrice) * u->closeVol * in->d.volumeMultiple * (u->isBuy ? 1 : -1);
        }
        reportUnit(a, u);
    }
    unlock();
}

/* mode 0 closes every held unit of the algo, 1 those in profit at the last price */
void closeBAlgo(int64_t algoId, int mode)
{
    lock();
    algoCommand(algoId, 3, mode, 0, -1);
    for (int i = 0; i < g_nUnit; i++) {
        AlgoUnitStatus *u = &g_unit[i];
        if (u->algoId == algoId && (mode == 0 || (lastPrice(findInst(u->code), u->openPrice) - u->openPrice) * (u->isBuy ? 1 : -1) > 0))
            changeAlgoUnit(algoId, (int)u->unitNo, 0);
    }
    unlock();
}

/* ---------------------------------------------------------------- strategy service */

#define ST_IS_GRID(type) ((type) < 100 || (type) > 102)

static Strategy *findSt(int64_t id)
{
    for (int i = 0; i < g_nSt; i++)
        if (g_st[i].id == id) return &g_st[i];
    return NULL;
}

static char *stJson(Strategy *s)
{
    char members[160];
    snprintf(members, sizeof(members), "\"id\":%lld,\"createTime\":%d,\"updateTime\":%d,\"status\":%d",
             (long long)s->id, s->createTime, s->updateTime, s->status);
    return jsonAppend(s->json, members);
}

static void reportSt(Strategy *s)
{
    if (ST_IS_GRID(s->type)) {
        if (!cb_gridStatus) return;
        INSTExecStatusData d;
        memset(&d, 0, sizeof(d));
        d.instId = s->id;
        d.status = s->status;
        d.execLevel = -1;
        cb_gridStatus(&d);
    } else {
        if (!cb_stStatus) return;
        DualTrackSTStatus d;
        memset(&d, 0, sizeof(d));
        d.stId = s->id;
        d.stType = s->type;
        d.status = s->status;
        cb_stStatus(&d);
    }
}

/* Strategies are kept in this library itself: there is no separate service to start. */
void startSTSystem(void) { }
void stopSTSystem(void) { }

void createST(int stType, const char *json, CreateSTCallBack cb)
{
    lock();
    GROW(g_st, g_nSt, g_capSt);
    Strategy *s = &g_st[g_nSt++];
    memset(s, 0, sizeof(*s));
    s->id = ++g_stSeq;
    s->type = stType;
    s->status = ST_STOPPED;
    s->createTime = s->updateTime = nowSec();
    s->json = strdup(json ? json : "{}");
    char *out = stJson(s);
    if (cb) cb(out, 0);
    free(out);
    unlock();
}

int modifyST(int64_t stId, int stType, const char *json, ModifySTCallBack cb)
{
    (void)stType;
    lock();
    Strategy *s = findSt(stId);
    if (s) {
        free(s->json);
        s->json = strdup(json ? json : "{}");
        s->updateTime = nowSec();
        char *out = stJson(s);
        if (cb) cb(out);
        free(out);
    }
    unlock();
    return s != NULL;
}

/* cmd 0 start, 1 pause, 2 delete, 3 force close, 4 auto start; 1 = stop it first */
int controlST(int64_t stId, int stType, int cmd)
{
    (void)stType;
    int ret = 0;
    lock();
    Strategy *s = findSt(stId);
    if (!s) {
        ret = -1;
    } else if (cmd == 0 || cmd == 4) {
        s->status = ST_RUNNING;
        /* a running strategy needs its instrument's quotes */
        char sym[32];
        if (jsonValue(s->json, "symbol", sym, sizeof(sym)) || jsonValue(s->json, "sym", sym, sizeof(sym)))
            subscribe(sym, 0);
    } else if (cmd == 1) {
        s->status = ST_STOPPED;
    } else if (cmd == 2 || cmd == 3) {
        if (s->status == ST_RUNNING) ret = 1;
        else if (cmd == 2) s->status = ST_DELETED;
    }
    if (s && ret == 0) {
        s->updateTime = nowSec();
        reportSt(s);
        if (s->status == ST_DELETED) {
            free(s->json);
            free(s->assistant);
            *s = g_st[--g_nSt];
        }
    }
    unlock();
    return ret;
}

void loadSTList(StringCallBack cb)
{
    lock();
    for (int i = 0; i < g_nSt; i++) {
        if (ST_IS_GRID(g_st[i].type)) continue;
        char *out = stJson(&g_st[i]);
        if (cb) cb(out);
        free(out);
    }
    unlock();
}

/* The stand-in keeps no level trade data: every grid comes with an empty level array. */
void loadGridList(GridListCallBack cb)
{
    lock();
    for (int i = 0; i < g_nSt; i++) {
        Strategy *s = &g_st[i];
        if (!ST_IS_GRID(s->type)) continue;
        char *out = stJson(s);
        if (cb) cb(s->type, out, s->assistant ? s->assistant : "", s->createTime, s->status, NULL, 0);
        free(out);
    }
    unlock();
}

int updateAssistant(int64_t instId, int instType, const char *json, StringCallBack cb)
{
    (void)instType;
    lock();
    Strategy *s = findSt(instId);
    if (s) {
        free(s->assistant);
        s->assistant = strdup(json ? json : "");
        if (cb) cb(s->assistant);
    }
    unlock();
    return s != NULL;
}

/* ---------------------------------------------------------------- position sync, black list */

/* Empty lists let everything through; otherwise the code or its product must be one of the
 * tokens (split by , ; | or space) of either list. */
static int inList(const char *list, const char *word)
{
    size_t n = strlen(word);
    for (const char *p = list; p && *p;) {
        p += strspn(p, ",;| ");
        size_t len = strcspn(p, ",;| ");
        if (len == n && strncmp(p, word, n) == 0) return 1;
        p += len;
    }
    return 0;
}

static int passes(const char *classes, const char *symbols, Inst *in)
{
    int noClass = !classes || !classes[strspn(classes, ",;| ")];
    int noSymbol = !symbols || !symbols[strspn(symbols, ",;| ")];
    if (noClass && noSymbol) return 1;
    return inList(classes, in->d.productID) || inList(symbols, in->d.productID) || inList(symbols, in->d.code);
}

static int posVolume(Account *acc, const char *code, int isLong)
{
    Pos *p = findPos(acc, code, isLong, 0);
    if (!p) return 0;
    int t, h;
    double amount;
    posVolumes(acc, p, &t, &h, &amount);
    return t + h;
}

/* For each instrument and side: the target's wanted volume (master's times rate, sides swapped
 * when reversed) minus what it holds. With send set, orders at the opposite quote close the
 * excess and open what is missing. Returns how many (instrument, side) pairs differ. */
static int syncDiff(SyncAccountParam *p, const char *classes, const char *symbols, int send)
{
    Account *master = findAcc(p->masterAccId), *target = findAcc(p->targetAccId);
    if (!master || !target) return -1;
    int diff = 0;
    for (int i = 0; i < g_nInst; i++) {
        Inst *in = &g_inst[i];
        if (!passes(classes, symbols, in)) continue;
        for (int side = 0; side < 2; side++) {
            int masterSide = p->isReversed ? !side : side;
            int want = (int)floor(posVolume(master, in->d.code, masterSide) * (p->rate > 0 ? p->rate : 1) + 0.5);
            int have = posVolume(target, in->d.code, side);
            if (want == have) continue;
            diff++;
            if (!send) continue;
            SubmitOrderData s;
            memset(&s, 0, sizeof(s));
            COPY(s.accId, target->d.id);
            s.exchId = in->d.exchId;
            COPY(s.code, in->d.code);
            s.priceType = 1;
            int vol = want > have ? want - have : have - want;
            if (p->orderMaxVol > 0 && vol > p->orderMaxVol) vol = p->orderMaxVol;
            s.vol = vol;
            if (want > have) {
                s.isBuy = (unsigned char)side;
                s.offset = OFFSET_OPEN;
                placeOrder(&s);
            } else {
                Exch *e = findExch(in->d.exchId);
                Pos *pos = findPos(target, in->d.code, side, 0);
                int t = 0, h = 0;
                if (pos) closable(target, pos, &t, &h);
                s.isBuy = (unsigned char)!side;
                if (e && e->closeToday) {
                    int fromHis = vol <= h ? vol : h;
                    if (fromHis > 0) { s.vol = fromHis; s.offset = OFFSET_CLOSE; placeOrder(&s); }
                    if (vol - fromHis > 0) { s.vol = vol - fromHis; s.offset = OFFSET_CLOSE_TODAY; placeOrder(&s); }
                } else {
                    s.offset = OFFSET_CLOSE;
                    placeOrder(&s);
                }
            }
        }
    }
    return diff;
}

/* Runs the sync at once: status 1 (running), then 2 (done) or 4 (failed: an account unknown). */
int synAccountPosition(SyncAccountParam *param, const char *productClassWhiteList, const char *symbolWhiteList,
                       SynAccountPositionCallBack cb)
{
    if (!param) return 0;
    lock();
    SyncTask *task = NULL;
    for (int i = 0; i < g_nSync; i++)
        if (strcmp(g_sync[i].p.targetAccId, param->targetAccId) == 0) task = &g_sync[i];
    if (!task) {
        GROW(g_sync, g_nSync, g_capSync);
        task = &g_sync[g_nSync++];
    }
    task->p = *param;
    task->status = 1;
    SyncAccountParam p = *param;
    if (cb) cb(&p, 1);
    int diff = syncDiff(param, productClassWhiteList, symbolWhiteList, 1);
    task->status = diff < 0 ? 4 : 2;
    p = *param;
    if (cb) cb(&p, task->status);
    unlock();
    return diff >= 0;
}

int cmpAccountPosition(SyncAccountParam *param, const char *productClassWhiteList, const char *symbolWhiteList)
{
    lock();
    int diff = param ? syncDiff(param, productClassWhiteList, symbolWhiteList, 0) : -1;
    unlock();
    return diff < 0 ? 1 : diff;
}

void stopSynAccountPosition(const char *targetAccId)
{
    lock();
    for (int i = 0; i < g_nSync; i++) {
        if (strcmp(g_sync[i].p.targetAccId, targetAccId ? targetAccId : "") == 0) {
            g_sync[i] = g_sync[--g_nSync];
            break;
        }
    }
    unlock();
}

void joinBlackList(const char *code, int on)
{
    if (!code) return;
    lock();
    int found = -1;
    for (int i = 0; i < g_nBlack; i++)
        if (strcmp(g_black[i], code) == 0) found = i;
    if (on && found < 0) {
        GROW(g_black, g_nBlack, g_capBlack);
        g_black[g_nBlack++] = strdup(code);
    } else if (!on && found >= 0) {
        free(g_black[found]);
        g_black[found] = g_black[--g_nBlack];
    }
    unlock();
}

/* ---------------------------------------------------------------- risk triggers */

static const char *riskNames[] = { "绝对亏损", "日亏损", "累计亏损", "开仓时段限制" };

/* A value as the log shows it: no exponent, no trailing zeros (900000, 12.5). */
static const char *num(char *buf, size_t size, double v)
{
    snprintf(buf, size, "%.6f", v);
    char *end = buf + strlen(buf) - 1;
    while (*end == '0') *end-- = 0;
    if (*end == '.') *end = 0;
    return buf;
}

static void riskLog(int type, const char *accId, const char *msg)
{
    char t[32];
    nowText(t, sizeof(t), "%Y-%m-%d %H:%M:%S");
    if (cb_riskLog) cb_riskLog(t, type, accId ? accId : "", msg);
}

/* The loss rules of the account (after a fill or a quote): the absolute rule's loss or profit
 * line on the balance, the day rule's percentage of the day's starting balance lost, the
 * cumulative rule's percentage of its initial capital lost. A crossed line closes the account's
 * positions (the absolute rule with its price type and ticks, the others at the opposite quote),
 * says so in the risk log and switches the rule off until it is set again. */
static void checkRisk(Account *acc)
{
    for (int i = 0; i < g_nRisk; i++) {
        RiskTrigger *r = &g_risk[i];
        if (!r->enabled || r->type > 2 || strcmp(r->accId, acc->d.id) != 0) continue;
        AssetData a;
        fillAsset(acc, &a);
        double start = a.preBalance + a.deposit - a.withdraw;
        if (r->type == 0 ? !(r->v1 > 0 && a.balance <= r->v1) && !(r->v2 > 0 && a.balance >= r->v2)
            : r->type == 1 ? start - a.balance < start * r->v1 / 100 : a.balance > r->v1 * (1 - r->v2 / 100))
            continue;
        r->enabled = 0;
        char msg[128];
        snprintf(msg, sizeof(msg), "%s风控触发：权益 %.2f，全部平仓", riskNames[r->type], a.balance);
        riskLog(r->type, acc->d.id, msg);
        closeAll(acc, r->type == 0 ? r->i1 : 1, r->type == 0 ? r->v3 : 0);
    }
}

/* An open is refused from the start minute through the end minute (HHmm) of an open-limit rule
 * of the account (a window past midnight wraps), and the refusal is logged. */
static int openLimited(Account *acc, const char *code)
{
    char t[8], msg[128];
    nowText(t, sizeof(t), "%H%M");
    int now = atoi(t);
    for (int i = 0; i < g_nRisk; i++) {
        RiskTrigger *r = &g_risk[i];
        if (!r->enabled || r->type != 3 || strcmp(r->accId, acc->d.id) != 0) continue;
        if (r->i1 <= r->i2 ? now < r->i1 || now > r->i2 : now < r->i1 && now > r->i2) continue;
        snprintf(msg, sizeof(msg), "开仓时段限制风控：%04d-%04d 禁止开仓，%s 开仓已拒绝", r->i1, r->i2, code);
        riskLog(3, acc->d.id, msg);
        return 1;
    }
    return 0;
}

/* op 0 set, 1 disable, 2 delete; every change is written to the risk log callback, a set or
 * disable with the values the rule came with, after "：". Returns 1. */
static int setRisk(int type, int op, const char *accId, double v1, double v2, double v3,
                   int i1, int i2, int i3, int i4)
{
    lock();
    RiskTrigger *r = NULL;
    int idx = -1;
    for (int i = 0; i < g_nRisk; i++)
        if (g_risk[i].type == type && strcmp(g_risk[i].accId, accId ? accId : "") == 0) idx = i;
    if (op == 2) {
        if (idx >= 0) g_risk[idx] = g_risk[--g_nRisk];
    } else {
        if (idx < 0) {
            GROW(g_risk, g_nRisk, g_capRisk);
            idx = g_nRisk++;
        }
        r = &g_risk[idx];
        memset(r, 0, sizeof(*r));
        r->type = type;
        r->enabled = op == 0;
        COPY(r->accId, accId);
        r->v1 = v1; r->v2 = v2; r->v3 = v3;
        r->i1 = i1; r->i2 = i2; r->i3 = i3; r->i4 = i4;
    }
    {
        char msg[512], values[384], a[32], b[32], c[32];
        values[0] = 0;
        if (type == 0)
            snprintf(values, sizeof(values), "：亏损线 %s，盈利线 %s，价格类型 %d，加减 %s 个价位，报单超时 %d 毫秒，重试 %d 次",
                num(a, sizeof(a), v1), num(b, sizeof(b), v2), i1, num(c, sizeof(c), v3), i2, i3);
        else if (type == 1)
            snprintf(values, sizeof(values), "：日亏损 %s", num(a, sizeof(a), v1));
        else if (type == 2)
            snprintf(values, sizeof(values), "：初始资金 %s，累计亏损 %s", num(a, sizeof(a), v1), num(b, sizeof(b), v2));
        else
            snprintf(values, sizeof(values), "：禁止开仓时段 %04d-%04d", i1, i2);
        snprintf(msg, sizeof(msg), "%s风控%s%s", riskNames[type], op == 0 ? "已设置" : op == 1 ? "已停用" : "已删除",
            op == 2 ? "" : values);
        riskLog(type, accId, msg);
    }
    unlock();
    return 1;
}

int setAbcLoseRiskTrigger0(int op, const char *accId, double lose, double profit, int priceType,
                           double priceValue, int orderTimeout, int retryTimes)
{
    return setRisk(0, op, accId, lose, profit, priceValue, priceType, orderTimeout, retryTimes, 0);
}

int setDayLoseRiskTrigger(int op, const char *accId, double lose)
{
    return setRisk(1, op, accId, lose, 0, 0, 0, 0, 0, 0);
}

int setSumLoseRiskTrigger(int op, const char *accId, double init, double lose)
{
    return setRisk(2, op, accId, init, lose, 0, 0, 0, 0, 0);
}

int setOpenLimitRiskTrigger(int op, const char *accId, int startTime, int endTime)
{
    return setRisk(3, op, accId, 0, 0, 0, startTime, endTime, 0, 0);
}
