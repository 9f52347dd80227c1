/*
 * A watchlist (自选) file: a JSON object of instrument code → exchange name, e.g.
 * {"rb2605":"SHFE"}, in the order the codes were added. A missing file is an empty list.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace VellaTro.tdcore
{
    public class CustomProduct
    {
        private string m_path;
        private Dictionary<string, string> m_products = new Dictionary<string, string>();

        public CustomProduct(string jsonPath)
        {
            m_path = jsonPath;
        }

        /// <summary>
        /// Reads the file again and returns a copy of the list.
        /// </summary>
        public Dictionary<string, string> load()
        {
            m_products = new Dictionary<string, string>();
            if (File.Exists(m_path))
            {
                var list = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(m_path));
                if (list != null)
                    m_products = list;
            }
            return new Dictionary<string, string>(m_products);
        }

        /// <summary>
        /// A code already listed keeps its place and takes the new exchange.
        /// </summary>
        public void add(string code, string exch, bool save)
        {
            m_products[code] = exch;
            if (save)
                Save();
        }

        public void remove(string code, bool save)
        {
            m_products.Remove(code);
            if (save)
                Save();
        }

        private void Save()
        {
            File.WriteAllText(m_path, JsonConvert.SerializeObject(m_products, Formatting.Indented));
        }
    }
}
