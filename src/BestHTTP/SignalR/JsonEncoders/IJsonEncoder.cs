/*
 * SignalR JSON coder: encodes any object and decodes a message into a string-keyed dictionary.
 */
using System.Collections.Generic;

namespace BestHTTP.SignalR.JsonEncoders
{
  public interface IJsonEncoder
  {
    string Encode(object obj);

    IDictionary<string, object> DecodeMessage(string json);
  }
}
