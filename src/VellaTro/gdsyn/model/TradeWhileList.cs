/*
 * A filter list of product classes (e.g. "rb") and single instruments (e.g. "rb2501"), used as the
 * copy rule's white list and, through TradeBlackList, as the trade black list. Its text form
 * "prod1,prod2;code1,code2" is what the rule JSON and bl.json store; it never holds a '!'.
 */
using System;
using System.Collections.Generic;
using VellaTro.tdcore;

namespace VellaTro.gdsyn.model
{
    public class TradeWhileList
    {
        public HashSet<string> ProductClassSet { get; } = new HashSet<string>();
        public HashSet<string> TargetSet { get; } = new HashSet<string>();

        public void AddProductClass(string productClass)
        {
            if (!String.IsNullOrWhiteSpace(productClass))
                ProductClassSet.Add(productClass.Trim());
        }

        public void AddTarget(string target)
        {
            if (!String.IsNullOrWhiteSpace(target))
                TargetSet.Add(target.Trim());
        }

        public bool IsEmpty()
        {
            return ProductClassSet.Count == 0 && TargetSet.Count == 0;
        }

        /// <summary>
        /// True when the instrument's product class or its own code is in the list.
        /// </summary>
        public bool IsMatch(UIInstrumentData inst)
        {
            if (inst == null) return false;
            return (inst.productID != null && ProductClassSet.Contains(inst.productID))
                || (inst.code != null && TargetSet.Contains(inst.code));
        }

        /// <summary>
        /// Comma-joined product classes, the form synAccountPosition and cmpAccountPosition take.
        /// </summary>
        public string ToProductClassString()
        {
            return String.Join(",", ProductClassSet);
        }

        /// <summary>
        /// Comma-joined instrument codes.
        /// </summary>
        public string ToProductString()
        {
            return String.Join(",", TargetSet);
        }

        public override string ToString()
        {
            return ToProductClassString() + ";" + ToProductString();
        }

        /// <summary>
        /// Replaces the content with what ToString wrote; null or empty text empties the list.
        /// </summary>
        public void FromString(string text)
        {
            ProductClassSet.Clear();
            TargetSet.Clear();
            if (String.IsNullOrEmpty(text)) return;

            string[] parts = text.Split(';');
            foreach (string p in parts[0].Split(','))
            {
                AddProductClass(p);
            }
            if (parts.Length > 1)
            {
                foreach (string t in parts[1].Split(','))
                {
                    AddTarget(t);
                }
            }
        }
    }
}
