/*
 * Pairs a counter name with its CounterType as a plain settable data holder.
 */
namespace VellaTro.dll
{
    public class CounterNode
    {
        public string counterName { get; set; }
        public CounterType counterType { get; set; }
    }
}
