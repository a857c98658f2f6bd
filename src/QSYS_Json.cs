/*
 * Plain data classes that Newtonsoft.Json maps onto JSON-RPC messages; each property name, or its
 * JsonProperty attribute, gives the JSON key it reads or writes. Several request and reply shapes
 * repeat the same envelope of a version string, an id or method, and a nested params or result
 * object.
 */
using Crestron.SimplSharp;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace QSYSControlV4_2
{
	public class JSON
	{
		public JSON()
		{ }
	}
	public class ResultGetStatus
	{
		/// <summary>
		/// The "json-rpc" key has a hyphen, so it is mapped onto a legal C# name; JSONResult below
		/// reads the plain "jsonrpc" key instead.
		/// </summary>
		[JsonProperty("json-rpc")]
		public string jsonrpc { get; set; }
		public string method { get; set; }
		[JsonProperty("params")]
		public ParamsGetStatusResult Params { get; set; }
	}
	public class ParamsGetStatusResult
	{
		public string Platform { get; set; }
		public string State { get; set; }
		public string DesignName { get; set; }
		public string DesignCode { get; set; }
		public bool IsRedundant { get; set; }
		public bool IsEmulator { get; set; }
		[JsonProperty("Status")]
		public ParamsGetStatus Status { get; set; }
	}
	public class ParamsGetStatus
	{
		public int Code { get; set; }
		public string String { get; set; }
	}
	public class JSONResult
	{
		public string jsonrpc { get; set; }
		public int id { get; set; }
		[JsonProperty("result")]
		public JSONResultList result { get; set; }
	}

	public class JSONResultList
	{
		public string Name { get; set; }
		/// <summary>
		/// Both are decimal, so a reply that lacks either key leaves it at 0.
		/// </summary>
		public decimal Value { get; set; }
		public decimal Position { get; set; }
		/// <summary>
		/// The reply key "String" is held as sValue.
		/// </summary>
		[JsonProperty("String")]
		public string sValue { get; set; }
		/// <summary>
		/// When serializing, a null Choices list is left out of the output entirely.
		/// </summary>
		[JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
		public List<string> Choices { get; set; }
	}

	/// <summary>
	/// Text and Color match the keys that QSYSNamedControl reads from list choices given as
	/// objects.
	/// </summary>
	public class JSONListChoicesFormatted
	{
		public string Text { get; set; }
		public string Color { get; set; }
		public string Icon { get; set; }
	}

	public class JSONBoolResult
	{
		public string jsonrpc { get; set; }
		public int id { get; set; }
		public bool result { get; set; }
	}

	public class JSONPollGroupResponse
	{
		[JsonProperty("json-rpc")]
		public string jsonrpc { get; set; }
		public string method { get; set; }
		[JsonProperty("params")]
		public JSONPollGroupResponseParams @params { get; set; }
	}
	public class JSONPollGroupResponseParams
	{
		public string Id { get; set; }
		/// <summary>
		/// Each change carries the same Name, Value, Position, String and Choices fields as a
		/// single result.
		/// </summary>
		public List<JSONResultList> Changes { get; set; }
	}
	public class JSONErrorResponse
	{
		[JsonProperty("json-rpc")]
		public string jsonrpc { get; set; }
		public int id { get; set; }
		public JSONErrorArgs error { get; set; }
	}
	public class JSONErrorArgs
	{
		public int code { get; set; }
		public string message { get; set; }
	}
	public class CreateDestroyChangeGroup
	{
		[JsonProperty("json-rpc")]
		public string jsonrpc { get; set; }
		public int id { get; set; }
		public string method { get; set; }
		[JsonProperty("params")]
		public ParamsCreateDestroyChangeGroup @params { get; set; }

	}
	public class ParamsCreateDestroyChangeGroup
	{
		public string Id { get; set; }
	}
}
