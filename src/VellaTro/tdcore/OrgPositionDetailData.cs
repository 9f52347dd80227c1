/*
 * Wraps a position-detail record, taken either from an existing record or built from a trade fill,
 * and tracks its open volume against its closed volume. Update copies both volumes from a newer
 * snapshot of the same detail and reports how much more was closed. Close takes volume from this
 * detail and returns whatever part of the request it could not cover.
 */
using static VellaTro.dll.AlvofenDll;

namespace VellaTro.tdcore
{
    public class OrgPositionDetailData
    {
        public PositionDetailData _data;
        public UIInstrumentData Instrument;

        public string Id
        {
            get { return _data.id; }
        }

        public bool IsLong
        {
            get { return _data.isLong == 1; }
        }

        public int Position
        {
            get { return _data.volume; }
        }

        public OrgPositionDetailData(ref PositionDetailData item, UIInstrumentData inst)
        {
            _data = item;
            Instrument = inst;
        }

        public OrgPositionDetailData(UITradeData tradeData)
        {
            Instrument = tradeData.Instrument;
            _data.id = tradeData.id;
            _data.time = tradeData.DataUpdateTime;
            _data.srcId = tradeData.srcId;
            _data.exchId = tradeData.exchId;
            _data.code = tradeData.code;
            // isBuy is narrowed to a byte, so IsLong reads true only when it equals 1.
            _data.isLong = (byte) tradeData.isBuy;
            _data.volume = tradeData.vol;
            _data.price = tradeData.price;
            _data.closeVol = 0;
        }

        public int Update(OrgPositionDetailData detailData)
        {
            // The difference is taken before closeVol is overwritten; for example, an old closeVol
            // of 2 and a new one of 5 return 3, and a smaller new value gives a negative result.
            var d = detailData._data.closeVol - _data.closeVol;
            _data.volume = detailData._data.volume;
            _data.closeVol = detailData._data.closeVol;
            return d;
        }

        /// <summary>
        /// For example, with volume 3, Close(5) moves 3 into closeVol, sets volume to 0 and returns
        /// 2 for the caller to take from another detail.
        /// </summary>
        public int Close(int vol)
        {
            if (_data.volume >= vol)
            {
                _data.volume -= vol;
                _data.closeVol += vol;
                return 0;
            }

            var left = vol - _data.volume;
            _data.closeVol += _data.volume;
            _data.volume = 0;

            return left;
        }
    }
}
