/*
 * Builds the display text for an account from a multi-binding: the account name is swapped for the
 * account's nick when SystemData finds a matching account, then a status suffix is appended for
 * codes 0, 1 and 3, and any other code returns the bare name.
 */
using System;
using System.Windows.Data;
using VellaTro.tdcore;

namespace zaldenex.tradecpsys
{
    public class AccountNameConverter : IMultiValueConverter
    {
        static System.Globalization.NumberFormatInfo fmtProvider = new System.Globalization.NumberFormatInfo();
        public object Convert(object[]values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The binding must supply the name string at index 0 and a boxed Int32 at index 1; a
            // boxed long or a null status makes the casts throw.
            string accountName = (string)values[0];
            Int32 connectStatus = (Int32)values[1];
            FutTradeAccount accData=SystemData.Current.findAccountData(accountName);
            if (accData != null)
            {
                accountName = accData.AccountNick;
            }

            switch (connectStatus)
            {
                case 0://离线
                    return accountName+"(离线)";
                case 3://连接错误
                    return accountName + "(错误)";
                case 1://在线
                    return accountName + "(在线)";
                default:
                    break;
            }

            return accountName;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
