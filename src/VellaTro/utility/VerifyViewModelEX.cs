/*
 * Connects VerifyViewModelBase to WPF IDataErrorInfo validation. Each per-property lookup goes to
 * the overridable VerifyField, where null means valid, and Error is always null.
 */
using System.ComponentModel;

namespace VellaTro.utility {
    public class VerifyViewModelEX : VerifyViewModelBase, IDataErrorInfo {
        public string Error {
            get {
                return null;
            }
        }
        public string this[string columnName] {
            get {
                return VerifyField(columnName);
            }
        }

        protected virtual string VerifyField(string columnName) {
            return null;
        }
    }
}
