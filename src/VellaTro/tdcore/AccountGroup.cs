/*
 * Account groups (账户分组): named sets of trading accounts, saved as a JSON list in zcfg/tg.json
 * and read when first asked for.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using zaldenex.core;

namespace VellaTro.tdcore
{
    /// <summary>
    /// Keeps named groups of account ids in the one shared manager, Current. Add and Remove change
    /// only the in-memory list, so Save must follow them for the change to persist.
    /// </summary>
    public class AccountGroup
    {
        public string GroupName { get; set; }

        public List<string> AccountIds { get; set; } = new List<string>();
    }

    public class AccountGroupManager
    {
        public static AccountGroupManager Current = new AccountGroupManager();

        private List<AccountGroup> m_groups;

        public List<AccountGroup> GroupList
        {
            get
            {
                // The list is loaded only once; after that, edits made to the file elsewhere are
                // not seen.
                if (m_groups == null)
                {
                    m_groups = new List<AccountGroup>();
                    string path = ConfigFile.GetAccountGroupFilePath();
                    if (File.Exists(path))
                    {
                        var list = JsonConvert.DeserializeObject<List<AccountGroup>>(File.ReadAllText(path));
                        // A file holding just null deserializes to null, so the empty list is
                        // kept.
                        if (list != null)
                            m_groups = list;
                    }
                }
                return m_groups;
            }
        }

        public void Add(AccountGroup group)
        {
            GroupList.Add(group);
        }

        public void Remove(AccountGroup group)
        {
            // AccountGroup does not override Equals, so only the same object is removed.
            GroupList.Remove(group);
        }

        public void Save()
        {
            // Calling Save before any read loads the file first and writes it back unchanged.
            File.WriteAllText(ConfigFile.GetAccountGroupFilePath(), JsonConvert.SerializeObject(GroupList, Formatting.Indented));
        }
    }
}
