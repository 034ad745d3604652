/*
 * Collects one capture group from every match of a pattern.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace AlviRo.Components
{
    public class RegHelper
    {
        /// <summary>
        /// Singleline lets "." cross newlines. For "a1b2" with pattern "([a-z])(\d)" and tag 2, the
        /// result is {"1","2"}. A tag past the last group yields empty strings.
        /// </summary>
        public static string[] GetMatch(string source, string reg,int tag)
        {


            Regex regex = new Regex(reg, RegexOptions.Singleline);
            
            var ms = regex.Matches(source);
            var lists = new List<string>();

            foreach (Match m in ms)
            {
                lists.Add(m.Groups[tag].Value);
            }

            return lists.ToArray();
        }

        

    }
}
