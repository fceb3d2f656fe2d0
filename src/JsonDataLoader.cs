using System;
using System.Collections.Generic;
using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Security.Cryptography;

    public static class JsonDataLoader
    {
        #region LoadDataJson
        /// <summary>
        /// Resources/data 폴더 내 Json 파일을 List에 Deserialize합니다.
        /// </summary>
        /// <typeparam name="T">Data Class</typeparam>
        /// <param name="fileName">Json파일 이름</param>
        /// <returns>T class List</returns>
        public static List<T> LoadJsonList<T>(string fileName)
        {
            try
            {
                // The path is relative to a Resources folder and has no extension. For example,
                // "items" loads Resources/data/items.json.
                var file = Resources.Load(string.Format("data/{0}", fileName), typeof(TextAsset)) as TextAsset;
                // A missing asset passes null text. That ends either in the null check or in the
                // catch, and both return an empty list, so callers never get null.
                var result = JsonConvert.DeserializeObject<List<T>>(file != null ? file.text : null, new StringEnumConverter());
                
                if (result == null)
                {
                    Debug.LogError(string.Format("Cannot load definition file <data/{0}.json>", fileName));
                    return new List<T>();
                }
                return result;
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
                return new List<T>();
            }
        }
        /// <summary>
        /// Resources/data 폴더 내 Json 파일을 T에 Deserialize합니다.
        /// </summary>
        /// <typeparam name="T">Data Class</typeparam>
        /// <param name="fileName">Json파일 이름</param>
        /// <returns>T class</returns>
        public static T LoadJsonObject<T>(string fileName)
        {
            try
            {
                // Looks up the same Resources/data path as LoadJsonList.
                var file = Resources.Load(string.Format("data/{0}", fileName), typeof(TextAsset)) as TextAsset;
                var result = JsonConvert.DeserializeObject<T>(file != null ? file.text : null);
                // On any failure this returns default(T), which is null for reference types, so
                // callers must check it.
                if (result == null)
                {
                    Debug.LogError(string.Format("Cannot load definition file <data/{0}.json>", fileName));
                }
                return result;
            }
            catch (Exception e)
            {
                Debug.Log(e);
                return default(T);
            }
        }
        #endregion
        /// <summary>
    /// T를 json형태 string으로 Serialize합니다. NullValueHandling = NullValueHandling.Ignore
    /// </summary>
    /// <param name="data">Serialize할 T입니다.</param>
    /// <param name="formatting">포맷 형태를 지정합니다.</param>
    /// <returns>Serialize된 json string입니다.</returns>
	public static string SerializeToJson<T>(T data, Formatting formatting = Formatting.None)
	{
		// Null members are left out of the output, so reading it back leaves them at their
		// defaults.
		return JsonConvert.SerializeObject(data, formatting, new JsonSerializerSettings
		{
			NullValueHandling = NullValueHandling.Ignore
		});
	}

	/// <summary>
	/// Json String을 T형태로 Deserialize합니다. T에 누락된 멤버가 있을 수 있으므로 주의합니다.
	/// </summary>
	/// <param name="json">Deserilaize될 Json String입니다.</param>
	/// <returns>T에 Deserialize된 데이터입니다.</returns>
	public static T ParseJsonAs<T>(string json)
	{
		return JsonConvert.DeserializeObject<T>(json);
	}

	/// <summary>
	/// Json String을 지정한 Type 형태로 Deserialize합니다. Type에 누락된 멤버가 있을 수 있으므로 주의합니다.
	/// </summary>
	/// <param name="json">Deserilaize될 Json String입니다.</param>
	/// <param name="type">Deserialize할 Type입니다.</param>
	/// <returns>Type에 Deserialize된 데이터입니다.</returns>
	public static object ParseJsonWithType(string json, Type type = null)
	{
		// When type is null, this behaves like the untyped ParseJsonAs.
		return JsonConvert.DeserializeObject(json, type);
	}

	/// <summary>
	/// Json String을 object 형태로 Deserialize합니다.
	/// </summary>
	/// <param name="json">Deserilaize될 Json String입니다.</param>
	/// <returns>Deserialize된 데이터입니다.</returns>
	public static object ParseJsonAs(string json)
	{
		return JsonConvert.DeserializeObject(json);
	}
}
