/*
 * Builds a filter expression by collecting clauses in a list and joining them with " and " in
 * GetFilter. Each AddParam variant returns the clause it added, or an empty string when it adds
 * nothing. Single quotes in values are doubled before the values are quoted.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaRel.Service
{
    public class GqlHelper
    {
        public GqlHelper() { }


        private readonly List<string> _mListParam = new List<string>();

        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns "" and adds nothing when the key or the value is empty. The operator is inserted
        /// verbatim: AddParam("name", "O'Hara", "eq") gives (name eq 'O''Hara').
        /// </summary>
        public string AddParam(string key, string value, string @operator)
        {
            if (!(!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(value)))
            {
                return "";
            }

            _mListParam.Add("(" + key + " " + @operator + " '" + Escape(value) + "')");
            return _mListParam[_mListParam.Count - 1];
        }

        public string AddParam(string key, List<string> values, string _operator, string joint)
        {
            if (string.IsNullOrEmpty(key) || values == null || values.Count == 0)
            {
                return "";
            }
            // Several values joined by "or" with "eq" become one in clause: key with ["a", "b"]
            // gives key in ('a','b'), which has no outer parentheses.
            if (values.Count > 1 && "or".Equals(joint) && "eq".Equals(_operator))
            {
                return AddInParams(key, values);
            }

            return AddParamsList(key, values, _operator, joint);
        }


        public string AddParamsList(string key, List<string> values, string _operator, string joint)
        {
            if (string.IsNullOrEmpty(key) || values == null || values.Count == 0)
            {
                return "";
            }
            var _joint = " " + joint + " ";
            // Empty values are skipped; if all of them are empty, nothing is added.
            var listStr = (from value in values where !string.IsNullOrEmpty(value) select key + " " + _operator + " '" + Escape(value) + "'").ToArray();
            var myStr = string.Join(_joint, listStr);
            if (string.IsNullOrEmpty(myStr))
            {
                return "";
            }
            myStr = "(" + myStr + ")";
            _mListParam.Add(myStr);
            return myStr;
        }

        public string AddInParams(string key, List<string> values)
        {
            if (string.IsNullOrEmpty(key) || values == null || values.Count == 0)
            {
                return "";
            }
            // Unlike AddParamsList, empty or null values are kept here and become ''.
            var valueS = string.Join(",", (from value in values select "'" + Escape(value) + "'").ToArray());
            var strResult = key + " in (" + valueS + ")";
            _mListParam.Add(strResult);
            return strResult;
        }

        public string GetFilter()
        {
            var strFilter = "";
            // Returns "" when no clause was added; a single clause is returned unchanged.
            for (int i = 0; i < _mListParam.Count; i++)
            {
                if (i == 0)
                {
                    strFilter = _mListParam[i];
                }
                else
                {
                    strFilter = strFilter + " and " + _mListParam[i];
                }
            }
            return strFilter;
        }


    }
}
