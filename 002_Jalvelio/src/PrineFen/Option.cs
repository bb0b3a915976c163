/*
 * Holds one configurable setting of one of several kinds: a number kept between min and max, a
 * choice from a string list where value is the index, or a free string that can be shown masked as
 * a password. StringValueView turns whichever field applies into display text. Plus and Minus step
 * the integer value within its bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen
{
    public class Option
    {
        public string name;
        public OptionType optionType;
        public int min;
        public int max;
        public int value;
        public List<String> items;
        public string stringValue;

        /// <summary>
        /// This property is kept out of content serialization because it is derived from the other
        /// fields.
        /// </summary>
        [ContentSerializerIgnore]
        public string StringValueView
        {
            get {
                switch (optionType)
                {
                    case OptionType.Numeric:
                        return value.ToString();
                    case OptionType.StringList:
                        return items[value];
                    case OptionType.String:
                        return stringValue;
                    // Password text is replaced by one asterisk per character, so "abc" displays
                    // as "***".
                    case OptionType.Password:
                        string passw = "";
                        for (int i=0; i<stringValue.Length; i++) {
                            passw += "*";
                        }
                        return passw;
                    default:
                        return "";
                }
            }
        }

        public Option() { }

        public Option(string name, int min, int max, int defaultValue)
        {
            optionType = OptionType.Numeric;
            this.name = name;
            this.min = min;
            this.max = max;
            value = defaultValue;
        }

        public Option(string name, List<String> items, int defaultIndex)
        {
            optionType = OptionType.StringList;
            this.name = name;
            // The item list is copied, so later changes to the caller's list do not affect this
            // option. max is the last valid index, so 3 items allow values 0 to 2.
            this.items = new List<String>(items);
            min = 0;
            max = items.Count - 1;
            value = defaultIndex;
        }

        public Option(string name, string defaultString, OptionType optionType)
        {
            this.optionType = optionType;
            this.name = name;
            stringValue = defaultString;
        }

        public void Plus()
        {
            // The step is clamped: with value 10 and max 10, Plus leaves 10. Minus likewise stops
            // at min.
            value = Math.Min(value + 1, max);
        }

        public void Minus()
        {
            value = Math.Max(value - 1, min);
        }

    }
}
