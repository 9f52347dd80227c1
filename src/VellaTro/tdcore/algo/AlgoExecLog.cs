/*
 * One line of an algo's run log (算法运行日志): time text and message.
 */
namespace VellaTro.tdcore
{
    public class AlgoExecLog
    {
        public string UpdateTime
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }

        /// <summary>
        /// The log window shows the whole entry through {Binding}.
        /// </summary>
        public override string ToString()
        {
            return UpdateTime + " " + Message;
        }
    }
}
