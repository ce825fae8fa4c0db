/*
 * Converts a value from one unit or number base to another. Fixed lambdas handle the conversions
 * between number bases and between Fahrenheit and Celsius, while a caller-supplied dictionary maps
 * "from->to" keys to factor strings. The constructor fills the handlers first, then derives
 * Conversions, the list of units each unit can reach. ConvertFromTo tries a direct handler first.
 * Failing that, it runs a depth-first search over the factor dictionary, collecting multipliers
 * and divisors, and applies them to the parsed value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Proto.Plugins.Calculator
{
    public class ValueConverter
    {
        /// <summary>
        /// Every key, both built-in and supplied, is split on this text into exactly a source and a
        /// target, e.g. "hex-&gt;dec".
        /// </summary>
        public static String Splitter = "->";
        public Dictionary<String, String[]> Conversions;
        private delegate String ConvertLambda(String value);
        /// <summary>
        /// Keyed "from-&gt;to"; each lambda takes the input text and returns the result text.
        /// </summary>
        private Dictionary<String, ConvertLambda> conversionHandlers;
        private Dictionary<String, String> unitConversions;

        public ValueConverter(Dictionary<String, String> unitConversions)
        {
            conversionHandlers = new Dictionary<string, ConvertLambda>();
            this.unitConversions = unitConversions;
            // Handlers must be registered first, because CreateSupportedConversions reads their
            // keys.
            CreateConversionHandlers();
            CreateSupportedConversions();

        }

        private void CreateSupportedConversions()
        {
            Conversions = new Dictionary<string, string[]>();
            // The first pass records each key in its stated direction only; Union drops keys
            // present in both dictionaries.
            foreach (String key in conversionHandlers.Keys.Union(unitConversions.Keys))
            {
                // A key lacking Splitter, or with an empty side such as "->m", splits into one
                // part, and split[1] then throws IndexOutOfRangeException.
                var split = key.Split(new string[]{Splitter}, StringSplitOptions.RemoveEmptyEntries);
                String from  = split[0];
                String to = split[1];
                AddAvailableConversion(from, to);
            }
            // The second pass makes factor pairs usable both ways and links each endpoint to the
            // targets already listed for the other one, so which links exist depends on key order.
            foreach (String key in unitConversions.Keys)
            {
                var split = key.Split(new string[] { Splitter }, StringSplitOptions.RemoveEmptyEntries);
                String from = split[0];
                String to = split[1];
                AddAvailableConversion(from, to);
                AddAvailableConversion(to, from);
                // The loop walks the array as it was when fetched; AddAvailableConversion swaps in
                // a resized copy instead of growing it in place, so adding during the loop does
                // not disturb it.
                foreach (String ito in Conversions[from])
                {
                    AddAvailableConversion(ito, to);
                    AddAvailableConversion(to, ito);
                }
                foreach (String ito in Conversions[to])
                {
                    AddAvailableConversion(ito, from);
                    AddAvailableConversion(from, ito);
                }
            }
        }

        /// <summary>
        /// Appends a target without duplicates, e.g. "m" with ["km"] plus "cm" gives ["km","cm"];
        /// Array.Resize makes a new array, so it must be stored back.
        /// </summary>
        private void AddAvailableConversion(String from, String to)
        {
            if (Conversions.Keys.Contains(from))
            {
                var targets = Conversions[from];
                if (!targets.Contains(to))
                {
                    Array.Resize(ref targets, targets.Length + 1);
                    targets[targets.Length - 1] = to;
                    Conversions[from] = targets;
                }
            }
            else
            {
                Conversions[from] = new[] { to };
            }
        }

        private void CreateConversionHandlers()
        {
            // Input is parsed as Int64, so text that isn't valid in the source base throws, which
            // ConvertFromTo turns into "conversion failed"; e.g. "ff" hex->dec gives "255", and
            // negative numbers print in two's complement in bases 2, 8 and 16.
            conversionHandlers["hex" + Splitter+"dec"] = value => { return Convert.ToString(Convert.ToInt64(value, 16), 10); };
            conversionHandlers["hex" + Splitter+"bin"] = value => { return Convert.ToString(Convert.ToInt64(value, 16), 2); };
            conversionHandlers["hex" + Splitter+"oct"] = value => { return Convert.ToString(Convert.ToInt64(value, 16), 8); };
            conversionHandlers["dec" + Splitter+"bin"] = value => { return Convert.ToString(Convert.ToInt64(value, 10), 2); };
            conversionHandlers["dec" + Splitter+"hex"] = value => { return Convert.ToString(Convert.ToInt64(value, 10), 16); };
            conversionHandlers["dec" + Splitter+"oct"] = value => { return Convert.ToString(Convert.ToInt64(value, 10), 8); };
            conversionHandlers["bin" + Splitter+"dec"] = value => { return Convert.ToString(Convert.ToInt64(value, 2), 10); };
            conversionHandlers["bin" + Splitter+"hex"] = value => { return Convert.ToString(Convert.ToInt64(value, 2), 16); };
            conversionHandlers["bin" + Splitter+"oct"] = value => { return Convert.ToString(Convert.ToInt64(value, 2), 8); };
            conversionHandlers["oct" + Splitter+"dec"] = value => { return Convert.ToString(Convert.ToInt64(value, 8), 10); };
            conversionHandlers["oct" + Splitter+"hex"] = value => { return Convert.ToString(Convert.ToInt64(value, 8), 16); };
            conversionHandlers["oct" + Splitter+"bin"] = value => { return Convert.ToString(Convert.ToInt64(value, 8), 2); };

            // For example, 212 f->c gives (212-32)*5/9 = "100"; parsing and printing use the
            // current culture, and no unit suffix is added.
            conversionHandlers["f" + Splitter + "c"] = value => { return ((Convert.ToDouble(value) - 32)*5/9).ToString(); };
            conversionHandlers["c" + Splitter + "f"] = value => { return (Convert.ToDouble(value)*9/5 + 32).ToString(); };
        }

        /// <summary>
        /// Equal units return the input untouched, even if the unit is unknown. Handler results are
        /// bare text, factor-chain results end in " " plus the target unit, and null means no path.
        /// A bad value on the factor path throws, because no exception is caught there.
        /// </summary>
        public String ConvertFromTo(String from, String to, String value)
        {
            if (from == to)
            {
                return value;
            }
           
            String key = String.Format("{0}{1}{2}", from, Splitter, to);
            if (conversionHandlers.ContainsKey(key))
            {
                try
                {
                    return conversionHandlers[key](value);
                }
                catch
                {
                    return "conversion failed";
                }
               
            }
            else
            {
                var visited = new List<string>();
                var valuesToMultiplyBy = new List<string>();
                var valuesToDivideBy = new List<string>();
                bool found = ConvertFromTo(from, to, valuesToMultiplyBy, valuesToDivideBy, visited);
                if (found)
                {
                    double doubleValue = Convert.ToDouble(value);
                    // All multipliers are applied before the divisors, whatever order the path
                    // took; the product is the same up to floating-point rounding.
                    foreach (String s in valuesToMultiplyBy)
                    {
                        doubleValue *= Convert.ToDouble(s);
                    }
                    foreach (String s in valuesToDivideBy)
                    {
                        doubleValue /= Convert.ToDouble(s);
                    }
                    return doubleValue.ToString() + " " + to;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// The search returns on the first path found, not the shortest one, and pushes each factor
        /// as the recursion unwinds. The visited list is shared across branches, so each unit is
        /// expanded at most once and cycles end. For example, with
        /// {"km-&gt;m":"1000","m-&gt;cm":"100"}, a search from cm to km finds no direct key,
        /// follows "m-&gt;cm" backwards to m, and there finds "km-&gt;m" reversed. Both 1000 and
        /// 100 become divisors, so 5 cm gives 0.00005.
        /// </summary>
        private bool ConvertFromTo(String from, String to, List<String> valuesToMultiplyBy, List<String> valuesToDivideBy, List<String> visited)
        {
            if (visited.Contains(from))
            {
                return false;
            }
            visited.Add(from);
            String key = String.Format("{0}{1}{2}", from, Splitter, to);
            String reversed = String.Format("{2}{1}{0}", from, Splitter, to);

            if (unitConversions.ContainsKey(key))
            {
                valuesToMultiplyBy.Add(unitConversions[key]);
                return true;
            }
            else if (unitConversions.ContainsKey(reversed))
            {
                valuesToDivideBy.Add(unitConversions[reversed]);
                return true;
            }

            // Forward edges leave from this unit, so their factor multiplies; the prefix includes
            // Splitter, so "m" does not match keys starting "km->".
            foreach (String subKey in unitConversions.Keys.Where(s=>s.StartsWith(from+Splitter)))
            {
                var split = subKey.Split(new string[] { Splitter }, StringSplitOptions.RemoveEmptyEntries);
                String mid = split[1];
                var found = ConvertFromTo(mid, to, valuesToMultiplyBy, valuesToDivideBy, visited);
                if (found)
                {
                    valuesToMultiplyBy.Add(unitConversions[subKey]);
                    return true;
                }
            }
            // Backward edges enter this unit, so reaching the target through one divides by its
            // factor.
            foreach (String subKey in unitConversions.Keys.Where(s => s.EndsWith(Splitter+from)))
            {
                var split = subKey.Split(new string[] { Splitter }, StringSplitOptions.RemoveEmptyEntries);
                String mid = split[0];
                var found = ConvertFromTo(mid, to, valuesToMultiplyBy, valuesToDivideBy, visited);
                if (found)
                {
                    valuesToDivideBy.Add(unitConversions[subKey]);
                    return true;
                }
            }
            return false;
        }
    }

}
