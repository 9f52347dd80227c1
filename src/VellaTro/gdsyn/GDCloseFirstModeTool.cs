/*
 * Maps an integer close-first mode to two predicates and a display label: 0 is synchronized
 * open/close, 1 closes yesterday's position first, 2 closes first, and any other value is shown as
 * unknown.
 */
namespace VellaTro.gdsyn
{
    public class GDCloseFirstModeTool
    {
        public static bool IsCloseYestodayFirst(int mode)
        {
            return mode == 1;
        }

        public static bool IsCloseFirst(int mode)
        {
            return mode == 2;
        }

        public static string GetModeString(int mode)
        {
            if (mode == 0)
            {
                return "同步开平";
            }
            else if (mode == 1)
            {
                return "平昨仓优先";
            }
            else if (mode == 2)
            {
                return "平仓优先";
            }
            else
            {
                return "未知";
            }
        }
    }
}
