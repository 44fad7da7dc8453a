/*
 * Defines the JSON-RPC 2.0 message shapes for the extension commands, plus an exception that
 * carries an RPC error code. Requests nest by inheritance: jsonrpc and id, then method, then
 * params holding version and data. JsonProperty Order keeps that field order in serialized output.
 */
using Common.SuiteTools;
using Newtonsoft.Json;
using System;

namespace Common.Imc
{
    internal class ImcRpcException : Exception
    {
        /// <summary>
        /// The message is the code's name, followed by ": message" when one is given, for example
        /// "InvalidRequest: Invalid Side".
        /// </summary>
        public ImcRpcException(ImcRpcErrorCode code, string message = null) : base(string.Format("{0}", code) + (!string.IsNullOrEmpty(message) ? ": " + message : "")) { Code = code; }

        public ImcRpcErrorCode Code { get; }
    }

    internal class ImcRpcHeader
    {
        public const string RpcVersion = "2.0";

        [JsonProperty(Order = 1)]
        public string jsonrpc { get; private set; } = RpcVersion;

        /// <summary>
        /// Left out of serialized output when null.
        /// </summary>
        [JsonProperty(Order = 2, NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }
    }

    internal class ImcRpcRequestHeader : ImcRpcHeader
    {
        [JsonProperty(Order = 3)]
        public string method { get; set; }
    }

    internal class ImcRpcParam<TParamData>
    {
        [JsonProperty(Order = 1)]
        public string version { get; set; } = "1.0.0";

        [JsonProperty(Order = 2)]
        public TParamData data { get; set; }
    }

    internal class ImcRpcRequest<TParams> : ImcRpcRequestHeader
    {
        [JsonProperty(Order = 4)]
        public ImcRpcParam<TParams> @params { get; set; }
    }
}
