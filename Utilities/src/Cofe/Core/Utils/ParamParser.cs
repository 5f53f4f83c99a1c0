/*
 * Converts between a string-keyed dictionary of parameters and a single string, leaving the string
 * format entirely to the injected property serializer. Dictionaries become key/value tuples for
 * the serializer, and parsed tuples are collected back into a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Cofe.Core.Utils
{
    public class ParamParser : IParamParser, ICofeService
    {
        /// <summary>
        /// The serializer is stored without a null check, so both conversion methods throw
        /// NullReferenceException if it is null.
        /// </summary>
        public ParamParser(IPropertySerializer serializer)
        {
            Serializer = serializer;
        }

        #region IDictionaryParamParser Members

        public string DictionaryToString(Dictionary<string, string> paramDic)
        {
            // Pairs are passed in the dictionary's own enumeration order.
            return Serializer.PropertyToString(paramDic.Keys.Select((p) => new Tuple<string,string>(p,paramDic[p])));
        }

        public Dictionary<string, string> StringToDictionary(string paramString)
        {
            var paramDic = new Dictionary<string, string>();
            var props = Serializer.StringToProperty(paramString);

            // If the serializer yields the same key twice, the later value replaces the earlier
            // one, so only the last occurrence survives.
            foreach (var item in props)
            {
                if (!paramDic.ContainsKey(item.Item1))
                {
                    paramDic.Add(item.Item1, item.Item2);
                }
                else
                {
                    paramDic[item.Item1] = item.Item2; //overrride
                }
            }

            return paramDic;
        }


        #endregion


        public IPropertySerializer Serializer { get; private set; }
    }
}
