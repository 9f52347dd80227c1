/*
 * Stores a list of risk rules as JSON in a file whose path comes from the given name. GetConfig
 * reads the whole file into a new ObservableCollection, and returns an empty one when the file
 * content is empty. SaveConfig overwrites the file with the serialized collection.
 */
using VellaTro.utility;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using zaldenex.core;

namespace zaldenex.ui_risk
{
    /// <summary>
    /// 风控规则 文件读写类
    /// </summary>
    class RiskConfigFile
    {
        private string _filePath;
        public RiskConfigFile(string name) 
        {
            _filePath = ConfigFile.GetRiskConfigPath(name);
        }
        /// <summary>
        /// 读取配置
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public ObservableCollection<T> GetConfig<T>()
        {
            ObservableCollection<T> configList = new ObservableCollection<T>();
            string jsonStr = ConfigFile.ReadFileContent(_filePath);
            if (!string.IsNullOrEmpty(jsonStr))
            {
                // The JSON array that SaveConfig writes is read back as a List<T>, then copied
                // item by item into the observable collection.
                var config= JsonTools.JsonToObject<List<T>>(jsonStr);
                foreach (var it in config) 
                {
                    configList.Add(it);
                }
            }
            return configList;
        }
        /// <summary>
        /// 保存风控配置
        /// </summary>
        public void SaveConfig<T>(ObservableCollection<T> data) 
        {
            ConfigFile.WriteFile(_filePath, JsonTools.Obj2Json(data, false));
        }
    }
}
