/*
 * Contracts for turning a string-keyed parameter dictionary into one string and back, plus a
 * serializer for ordered name/value string pairs exposed through the parser.
 */
using System;
using System.Collections.Generic;

namespace Cofe.Core.Utils
{
  public interface IParamParser : ICofeService
  {
    IPropertySerializer Serializer { get; }
    string DictionaryToString(Dictionary<string, string> paramDic);
    Dictionary<string, string> StringToDictionary(string paramString);
  }

  public interface IPropertySerializer
  {
    string PropertyToString(IEnumerable<Tuple<string, string>> properties);
    IEnumerable<Tuple<string, string>> StringToProperty(string propertyString);
  }
}
