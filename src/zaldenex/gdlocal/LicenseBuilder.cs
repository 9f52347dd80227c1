/*
 * The content of a registration licence, read (DataContract JSON) from the text that
 * CryptoBuilder recovers with the public key: how many copy rules it allows, when it expires, and
 * the machine code and program version it is bound to.
 */
using System;

namespace zaldenex.gdlocal
{
    public class LicenseBuilder
    {
        public int GdCount { get; set; }
        public DateTime Expire { get; set; }
        public string MachineCode { get; set; }
        public string Version { get; set; }

        /// <summary>
        /// Whole days from today to the expiry day: 0 on the expiry day itself, negative after it.
        /// </summary>
        public int GetLeaveDay()
        {
            return (Expire.Date - DateTime.Now.Date).Days;
        }

        /// <summary>
        /// Valid only for this machine code and version, up to and including the expiry day.
        /// </summary>
        public bool IsVaild(string machineCode, string version)
        {
            if (String.IsNullOrEmpty(MachineCode) || MachineCode != machineCode)
                return false;
            if (Version != version)
                return false;
            return GetLeaveDay() >= 0;
        }
    }
}
