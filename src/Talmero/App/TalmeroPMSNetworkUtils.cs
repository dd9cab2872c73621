/*
 * Turns PMS web server responses into client objects and converts times between the server and the
 * local zone. The two Convert methods walk the JSON tree of patients, cases and files, copying
 * each parent's server IDs onto its children and parsing timestamps through ConvertToLocalTime.
 * HandleRequestState maps a request outcome to a PMSRestResult and logs it. ConvertToServerTime
 * formats a DateTime as text to send back to the server.
 */
using System;
using System.Collections.Generic;
using Talmero.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Talmero.App
{
	/// <summary>
	/// Web 버전 PMS 서버와 통신위한 도우미 메서드를 정의하는 클래스
	/// </summary>
	public static class TalmeroPMSNetworkUtils
	{
		/// <summary>
		/// 서버 api 응답 json 데이터를 WebPatientInfo 클래스로 변환
		/// — 단일 patient 객체
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static PMSWebPatientInfo ConvertToPatient(JObject data)
		{
			// Expects a single patient object under "result", with a "cases" array on it and a
			// "files" array on each case. Unlike ConvertToPatientList, it sets no
			// OrganizationServerID at any level.
			var result = data["result"];
			// Birthdate is read with local set to false, so it keeps the clock time as written;
			// the other timestamps are shifted into the local zone.
			var patient = new PMSWebPatientInfo()
			{
				PatientServerID = (string)result["id"],
				SerialNumber    = (string)result["serialNumber"],
				Name            = result["name"]?.Value<string>(),
				Gender          = result["gender"]?.Value<string>(),
				BirthDate       = ConvertToLocalTime(result["birthdate"]?.Value<string>(), false),
				CreatedAt       = ConvertToLocalTime((string)result["createdAt"]),
				UpdatedAt       = ConvertToLocalTime((string)result["updatedAt"]),
				Cases           = new List<ICaseInfo>()
			};

			var cases = (JArray)result["cases"];
			foreach (var jCase in cases)
			{
				var webCase = new PMSWebCaseInfo()
				{
					PatientServerID = (string)result["id"],
					CaseServerID    = (string)jCase["id"],
					Note            = jCase["note"]?.Value<string>(),
					TreatmentDate   = ConvertToLocalTime(jCase["treatmentDate"]?.Value<string>()),
					CreatedAt       = ConvertToLocalTime((string)jCase["createdAt"]),
					UpdatedAt       = ConvertToLocalTime((string)jCase["updatedAt"]),
				};
				patient.Cases.Add(webCase);

				var files = (JArray)jCase["files"];
				foreach (var jFile in files)
				{
					var webFile = new PMSWebFileInfo()
					{
						PatientServerID = (string)result["id"],
						CaseServerID = (string)jCase["id"],
						FileName        = (string)jFile["name"],
						FileType        = (string)jFile["type"],
						FileHash        = (string)jFile["hash"],
						CreatedAt       = ConvertToLocalTime((string)jFile["createdAt"]),
						UpdatedAt       = ConvertToLocalTime((string)jFile["updatedAt"]),
					};
					webCase.Files.Add(webFile);
				}
			}

			return patient;
		}

		/// <summary>
		/// 서버 api 응답 json 데이터를 WebPatientInfo 클래스로 변환
		/// — 링크된 Organization 정보를 포함한 patient 객체 연결리스트
		/// </summary>
		/// <param name="data"></param>
		/// <returns></returns>
		public static List<(PMSWebOrganizationInfo, List<PMSWebPatientInfo>)> ConvertToPatientList(JObject data)
		{
			// "result" is an array of organization groups, each with organizationId,
			// organizationName and a "patients" array. One tuple is returned per group, in
			// response order, and the group's ID is copied onto every patient, case and file under
			// it. For example, two groups with three and zero patients give two tuples, and the
			// second holds an empty list.
			var results = (JArray)data["result"];
			var list = new List<(PMSWebOrganizationInfo, List<PMSWebPatientInfo>)>(20);

			if (results.Count == 0)
				return list;
			
			foreach (var result in results)
			{
				var patients = (JArray)result["patients"];
				
				var orgID = (string)result["organizationId"];
				var orgName = (string)result["organizationName"];
				var orgData = new PMSWebOrganizationInfo()
				{
					OrganizationServerID = orgID,
					OrganizationName = orgName
				};

				var patientList = new List<PMSWebPatientInfo>();
				foreach (var jPatient in patients)
				{
					var patientID = (string)jPatient["id"];
					
					var patient = new PMSWebPatientInfo()
					{
						OrganizationServerID = orgID,
						PatientServerID = patientID,
						SerialNumber    = (string)jPatient["serialNumber"],
						Name            = jPatient["name"]?.Value<string>(),
						Gender          = jPatient["gender"]?.Value<string>(),
						BirthDate       = ConvertToLocalTime(jPatient["birthdate"]?.Value<string>(), false),
						CreatedAt       = ConvertToLocalTime((string)jPatient["createdAt"]),
						UpdatedAt       = ConvertToLocalTime((string)jPatient["updatedAt"]),
						Cases           = new List<ICaseInfo>()
					};

					var cases = (JArray)jPatient["cases"];
					foreach (var jCase in cases)
					{
						var caseID = (string)jCase["id"];
						var webCase = new PMSWebCaseInfo()
						{
							OrganizationServerID = orgID,
							PatientServerID = patientID,
							CaseServerID    = caseID,
							Note            = jCase["note"]?.Value<string>(),
							TreatmentDate   = ConvertToLocalTime(jCase["treatmentDate"]?.Value<string>()),
							CreatedAt       = ConvertToLocalTime((string)jCase["createdAt"]),
							UpdatedAt       = ConvertToLocalTime((string)jCase["updatedAt"]),
						};
						patient.Cases.Add(webCase);

						var files = (JArray)jCase["files"];
						foreach (var jFile in files)
						{
							var webFile = new PMSWebFileInfo()
							{
								OrganizationServerID = orgID,
								PatientServerID = patientID,
								CaseServerID = caseID,
								FileName        = (string)jFile["name"],
								FileType        = (string)jFile["type"],
								FileHash        = (string)jFile["hash"],
								CreatedAt       = ConvertToLocalTime((string)jFile["createdAt"]),
								UpdatedAt       = ConvertToLocalTime((string)jFile["updatedAt"]),
							};
							webCase.Files.Add(webFile);
						}
					}
					
					patientList.Add(patient);
				}
				
				list.Add((orgData, patientList));
			}

			return list;
		}


		/// <summary>
		/// Web 서버에 대한 웹리퀘스트 결과값으로부터 PMSRestResult 결과값을 도출
		/// </summary>
		/// <param name="res"></param>
		/// <returns></returns>
		public static PMSRestResult HandleRequestState(TalmeroResponse res)
		{
			var statusCode = res.StatusCode;
			// A null ErrorMessage becomes empty, so the string checks below never see null.
			var message = res.ErrorMessage ?? string.Empty;

			switch (res.Status)
			{
				case TalmeroRequestStatus.Success:
				{
					TalmeroDebug.Log($"Request success \n Status code : {statusCode}");
					return PMSRestResult.Success;
				}

				case TalmeroRequestStatus.HttpError:
				{
					var body = res.RawText;
					TalmeroDebug.LogError($"Request failed \n Status code : {statusCode}\n Body : {body}");

					// 500 미만 상태코드의 경우 에러 응답 본문을 파싱
					if (statusCode < 500)
					{
						// Only bodies of responses below 500 are parsed. The body's "errorCode"
						// must spell a PMSRestResult member exactly, including case. A 400 whose
						// code names a member returns that member. A 503, an unknown or missing
						// code, or an unparsable body ends at UNKNOWN_ERROR, and parse exceptions
						// are logged, not rethrown.
						try
						{
							var errorJson = SerializeObject.Deserialize(body ?? string.Empty);
							var responseError = (string)errorJson["errorCode"];
							if (!string.IsNullOrEmpty(responseError) && Enum.TryParse<PMSRestResult>(responseError, out var error))
								return error;

						}
						catch (Exception exc)
						{
							TalmeroDebug.LogError($"Error parsing error response: {exc}");
						}
					}

					return PMSRestResult.UNKNOWN_ERROR;
				}

				case TalmeroRequestStatus.NetworkError:
				{
					// "abort" is tested first, so a message holding both "aborted" and "timeout"
					// returns REQUEST_ABORTED. "Connection timed out" returns
					// REQUEST_CONNECTION_TIMEDOUT, and any other text, empty included, returns
					// REQUEST_ERROR.
					var msg = message.ToLowerInvariant();
					TalmeroDebug.LogError("Request failed with Connection Error: " + msg);

					if (msg.Contains("abort"))
						return PMSRestResult.REQUEST_ABORTED;
					
					if (msg.Contains("timed") || msg.Contains("timeout"))
						return PMSRestResult.REQUEST_CONNECTION_TIMEDOUT;
					
					return PMSRestResult.REQUEST_ERROR;
				}

				case TalmeroRequestStatus.DecodeError:
				{
					TalmeroDebug.LogError("Data processing error: " + message);
					return PMSRestResult.PARSE_ERROR;
				}

				default:
				{
					TalmeroDebug.LogError($"Unhandled request state: {res.Status} (HTTP {statusCode}) {message}");
					return PMSRestResult.REQUEST_UNHANDLED_STATE;
				}
			}
		}

		/// <summary>
		/// DateTime 구조체로부터 서버 전달용 날짜 문자열 출력
		/// yyyy-MM-ddTHH:mm:sszzz
		/// </summary>
		/// <param name="dateTime"></param>
		/// <param name="utc">true 인 경우 UTC 기준 시간으로 변환하여 전달</param>
		/// <returns></returns>
		public static string ConvertToServerTime(DateTime? dateTime, bool utc = true)
		{
			if (dateTime == null)
				return "";

			if (utc)
			{
				// DateTimeOffset takes its offset from the value's Kind: UTC values get zero,
				// while Local and Unspecified values get the machine's offset. After conversion to
				// UTC, 14:30 local on a +09:00 machine goes out as 05:30+00:00.
				var dto = new DateTimeOffset(dateTime.Value);
				var utcTimeZone = TimeZoneInfo.Utc;
				var dtoUTC = TimeZoneInfo.ConvertTime(dto, utcTimeZone);
				return dtoUTC.ToString("yyyy-MM-ddTHH:mm:sszzz");
			}
			
			// With utc false, the machine's offset stays in the text, so the same value gives
			// 14:30+09:00.
			var dtoLocal = new DateTimeOffset(dateTime.Value);
			return dtoLocal.ToString("yyyy-MM-ddTHH:mm:sszzz");
		}

		/// <summary>
		/// UTC(혹은 ISO8601) 형식의 dateTime string 을 로컬 타임을 기준으로한 DateTime 형식으로 변환
		/// </summary>
		/// <param name="utcString"></param>
		/// <returns></returns>
		public static DateTime? ConvertToLocalTime(string utcString, bool local = true)
		{
			// Only null or empty input becomes null; other text that DateTimeOffset.Parse cannot
			// read throws FormatException.
			if (string.IsNullOrEmpty(utcString))
				return null;
			
			if (local)
			{
				// DateTime.Parse 대신 DateTimeOffset.Parse를 사용해야 타임존을 고려한 시간변환이 가능합니다.
				var localOff = DateTimeOffset.Parse(utcString);
	
				// 시스템 로컬 타임존을 기준으로 시간 변환
				var localTime = TimeZoneInfo.Local;
				// Parse uses any offset in the string and treats a string without one as local.
				// The result is returned with Kind Local, so 05:30Z reads as 14:30 on a +09:00
				// machine.
				var convertedTime = TimeZoneInfo.ConvertTime(localOff, localTime);
				return convertedTime.LocalDateTime;
			}
			else
			{
				// Drops the offset and keeps the written clock time with Kind Unspecified. A
				// midnight +09:00 birthdate therefore stays on its day on a machine behind UTC
				// instead of moving to the previous day.
				var localOff = DateTimeOffset.Parse(utcString);
				return localOff.DateTime;
			}
		}
	}
}
