/*
 * Sends an operation code and its payload to one fixed server URL through the shared
 * HttpCommunication instance, parses the JSON reply into a ResponseVO, and passes its error code
 * and data to the caller's callback along with the original operation code. The string overload
 * posts op and data as form fields. The byte overload puts op in the query string and sends data
 * as a byte field. One lazily created instance is returned by GetInstance.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;

public class Http {

	/** HTTP 请求回调委托 */
	public delegate void HttpCallback(int optCode, int errCode, object responseData);

	/** HTTP 请求回调委托 */
	public delegate void HttpCallback<T>(int optCode, int errCode, T responseData);

	private const string RequestUrl = "http://www.game-server.example/magicgirl/index.php";

	private static Http _instance;

	/// <summary>
	/// 将操作码和发送数据一并上传到服务器
	/// </summary>
	/// <param name="optCode">操作码</param>
	/// <param name="jsonData">发送的json格式数据</param>
	/// <param name="callback">回调方法</param>
	public void Send(int optCode, string jsonData, HttpCallback callback)
	{
		HttpCommunication httpC = HttpCommunication.GetInstance();

		httpC.Post(RequestUrl, new Dictionary<string,string>() {
			{"op", optCode.ToString()},
			{"data", jsonData}
		}, (www) => {
			Debug.Log(string.Format("Respond : {0}", www.text));
			Hashtable data = www.text.hashtableFromJson();
			ResponseVO rs = ResponseVO.GetNew(data);
			
			// When ResponseVO.GetNew returns null, the callback is never invoked, so the caller
			// gets no reply for that request.
			if (rs != null) callback(optCode, rs.err, rs.data);
		});
	}
	/// <summary>
	/// 将操作码和发送数据一并上传到服务器
	/// 		数据用字节数组传输，主要传图片
	/// </summary>
	/// <param name="optCode">操作码</param>
	/// <param name="jsonData">发送的Json格式数据</param>
	/// <param name="callback">回调方法</param>
	public void Send(int optCode, byte[] jsonData, HttpCallback callback)
	{
		HttpCommunication httpC = HttpCommunication.GetInstance();
		// For example, optCode 5 yields "...index.php?op=5".
		string url = RequestUrl + "?op=" + optCode;
		
		httpC.Post(url, new Dictionary<string,byte[]>() {
			{"data", jsonData}
		}, (www) => {
			Debug.Log(string.Format("Respond : {0}", www.text));
			Hashtable data = www.text.hashtableFromJson();
			ResponseVO rs = ResponseVO.GetNew(data);
			if (rs != null) callback(optCode, rs.err, rs.data);
		});
	}

	public static Http GetInstance()
	{
		if(_instance == null)
		{
			_instance = new Http();
		}
		return _instance;
	}
}
