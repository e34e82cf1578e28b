// Stand-in for the Facebook sign-in SDK (Facebook.Unity). It never signs in: Init completes, a login
// answers with an error, and every Graph API call and app request answers with an error. Only the
// members the client calls are here.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public enum HttpMethod
	{
		GET,
		POST,
		DELETE
	}

	public interface IResult
	{
		string Error { get; }
		string RawResult { get; }
		bool Cancelled { get; }
		IDictionary<string, object> ResultDictionary { get; }
	}

	public interface IGraphResult : IResult
	{
	}

	public interface ILoginResult : IResult
	{
	}

	public interface IAppRequestResult : IResult
	{
		string RequestID { get; }
		IEnumerable<string> To { get; }
	}

	/// <summary>
	/// What every call of the stand-in answers: an error in the SDK's JSON form, no data.
	/// </summary>
	class FacebookUnavailableResult : IGraphResult, ILoginResult, IAppRequestResult
	{
		public const string cError = "Facebook is not available";

		public string Error { get { return cError; } }
		public string RawResult { get { return "{\"error\":{\"message\":\"" + cError + "\",\"code\":2}}"; } }
		public bool Cancelled { get { return false; } }
		public IDictionary<string, object> ResultDictionary { get { return new Dictionary<string, object>(); } }
		public string RequestID { get { return null; } }
		public IEnumerable<string> To { get { return new string[0]; } }
	}

	public class AccessToken
	{
		/// <summary>
		/// Null: nobody is signed in.
		/// </summary>
		public static AccessToken CurrentAccessToken { get { return null; } }

		public string UserId { get; private set; }
	}

	public static class FB
	{
		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn { get { return false; } }

		public static void Init(Action onInitComplete)
		{
			IsInitialized = true;
			if (onInitComplete != null)
				onInitComplete();
		}

		public static void ActivateApp()
		{
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log("Facebook stand-in: login refused, " + FacebookUnavailableResult.cError);
			if (callback != null)
				callback(new FacebookUnavailableResult());
		}

		public static void LogOut()
		{
		}

		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
		{
			if (callback != null)
				callback(new FacebookUnavailableResult());
		}

		public static void AppRequest(string message, IEnumerable<string> to, IEnumerable<object> filters, IEnumerable<string> excludeIds, int? maxRecipients,
			string data, string title, FacebookDelegate<IAppRequestResult> callback)
		{
			if (callback != null)
				callback(new FacebookUnavailableResult());
		}
	}

	/// <summary>
	/// The SDK example's helpers for a Graph user's picture.
	/// </summary>
	public static class GraphUtil
	{
		/// <summary>
		/// The URL in a Graph user object's picture.data.url, or null.
		/// </summary>
		public static string DeserializePictureURL(object userObject)
		{
			IDictionary<string, object> user = userObject as IDictionary<string, object>;
			object picture, data, url;
			if (user == null || !user.TryGetValue("picture", out picture) || !(picture is IDictionary<string, object>)
				|| !((IDictionary<string, object>)picture).TryGetValue("data", out data) || !(data is IDictionary<string, object>)
				|| !((IDictionary<string, object>)data).TryGetValue("url", out url))
				return null;
			return url as string;
		}

		/// <summary>
		/// Pictures come only from Facebook, which the stand-in never reaches: the callback gets no
		/// texture.
		/// </summary>
		public static void LoadImgFromURL(string imgURL, Action<Texture> callback)
		{
			callback(null);
		}
	}
}
