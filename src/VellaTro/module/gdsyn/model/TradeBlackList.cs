/*
 * Keeps the trade blacklist as a singleton built on TradeWhileList, saves it to a text file
 * together with an enabled flag, and pushes its entries onto instrument data and the trading
 * library.
 */
using System;
using System.Data.SQLite;
using System.IO;
using VellaTro.gdsyn.model;

namespace VellaTro.module.gdsyn.model
{
    public class TradeBlackList :  TradeWhileList
    {
        public static TradeBlackList Current = new TradeBlackList();
        public bool IsEnabled { get; set; }

        /// <summary>
        /// The file holds the flag, a '!', then the base ToString text, so "1!..." means enabled. A
        /// missing or empty file leaves the current state untouched, and only the first two
        /// '!'-separated parts are read.
        /// </summary>
        public void LoadFromFile(string filePath)
        {
            string msg = File.Exists(filePath) ? File.ReadAllText(filePath) : "";
            if(String.IsNullOrEmpty(msg))
            {
                return;
            }
            var arr = msg.Split('!');
            this.IsEnabled = (utility.Helper.toInt(arr[0]) == 1);
            this.FromString(arr[1]);
        }
        public void SaveToFile(string filePath)
        {
            string msg = (this.IsEnabled ? "1!" : "0!") + this.ToString();
            File.WriteAllText(filePath, msg);
        }

        /// <summary>
        /// Each instrument of every product in ProductClassSet gets the flag both locally and
        /// through joinBlackList, while instruments in TargetSet get only the local InBlackList
        /// flag. Unknown product or instrument IDs are skipped.
        /// </summary>
        public void SetInstrumentBlackFlag(bool isTrue)
        {
            foreach (var productID in this.ProductClassSet)
            {
                tdcore.UIProductData prod = tdcore.SystemData.Current.FindProductData(productID);
                if (prod != null)
                {
                    foreach (var inst in prod.CodeMap)
                    {
                        inst.Value.InBlackList = isTrue;
                        dll.AlvofenDll.joinBlackList(inst.Value.code, isTrue);
                    }
                }
            }
            foreach (var instID in this.TargetSet)
            {
                var instData = tdcore.SystemData.Current.findInst(instID);
                if (instData != null)
                {
                    instData.InBlackList = isTrue;
                }
            }
        }
    }
}
