/*
 * Sends each error, exception or assert that Unity logs to the server, together with device
 * details. A stack trace is remembered only after the server replies without error, so a report
 * that failed is sent again when the same trace recurs.
 */
using UnityEngine;
using System.Collections.Generic;

public class ErrorReporter : MonoBehaviour {
	List<string> stackTraceList = new List<string>();

	// Use this for initialization
	void Start () {
		DontDestroyOnLoad(this.gameObject);
		Application.RegisterLogCallback(CaptureLog);
	}

	void CaptureLog(string condition, string stacktrace, LogType type)
	{
		if(type == LogType.Exception || type == LogType.Error || type == LogType.Assert){
			// Traces the server has already acknowledged are not reported again.
			if(stackTraceList.Contains(stacktrace)){
				return;
			}

			string deviceModel = SystemInfo.deviceModel;
			string deviceName = SystemInfo.deviceName;
			string deviceID = SystemInfo.deviceUniqueIdentifier;
			string operatingSystem = SystemInfo.operatingSystem;

			MonoSingleton<ServerHelper>.Instance.ErrorReport(deviceModel, deviceName, deviceID,
			                                                 operatingSystem, condition, stacktrace, type.ToString(),
			                                                 delegate(JSONObject requestJSON, string error) {
				// Reply from the server
				if(error == null ){
					stackTraceList.Add(stacktrace);
				}
			});
		}
	}
}
