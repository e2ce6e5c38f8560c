/*
 * Turns a navigation parameter string such as a=1&b into a dictionary, splitting pairs on & and
 * keys from values on =.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ralrazo.Utilities
{
    public static class PageParameterHelper
    {
        /// <summary>
        /// Accepts only strings; anything else, including null, throws ArgumentException.
        /// </summary>
        public static Dictionary<string, string> MakeParams(object input)
        {
            if (input is string)
            {
                return MakeParams(input as string);
            }
            else throw new ArgumentException("Navigation parameter is not a string");
        }

        public static Dictionary<string, string> MakeParams(string input)
        {
            var dict = new Dictionary<string, string>();

            string[] pairs = input.Split(new[] { '&' });

            foreach (string pair in pairs)
            {
                string[] keyvalue = pair.Split(new[] { '=' });
                // Pairs with more than one = are skipped, a bare key gets an empty value, and a
                // repeated key makes Dictionary.Add throw.
                if (keyvalue.Count() == 2)
                {
                    dict.Add(keyvalue[0], keyvalue[1]);
                }
                if (keyvalue.Count() == 1)
                {
                    dict.Add(keyvalue[0], string.Empty);
                }
            }

            return dict;
        }
    }
}
