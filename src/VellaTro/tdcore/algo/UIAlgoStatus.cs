/*
 * One status report of the engine for a client algo: the algo id and the status struct the
 * callback marshalled for that algo kind (AlgoManager.GetAlgoStatusType).
 */
namespace VellaTro.tdcore
{
    public class UIAlgoStatus
    {
        private object m_info;

        public UIAlgoStatus(long algoId, ref object info)
        {
            AlgoID = algoId;
            m_info = info;
        }

        public long AlgoID
        {
            get;
            private set;
        }

        /// <summary>
        /// The boxed struct; T must be the struct type of the algo kind.
        /// </summary>
        public T GetInfoObject<T>()
        {
            return (T)m_info;
        }
    }
}
