/*
 * Plain data holder for a broker: name, id, auth code, app id, an integer type and a list of
 * nested Address entries, each with a name, a type and trade strings.
 */
using System.Collections.Generic;

namespace VellaTro.tdcore
{
    public class BrokerObject
    {
        public string brokerName {set; get; }

        public string brokerID { set; get; }

        public string authCode { set; get; }

        public string appID { set; get; }

        public int brokerType { set; get; }

        public List<Address> address { set; get; }

        public class Address
        {

            public string name { set; get; }

            public string type { set; get; }

            public List<string> trade { set; get; }
        }

    }
}
