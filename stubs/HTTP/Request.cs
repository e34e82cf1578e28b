// Replacement for the HTTP client library the client uses (HTTP.Request / HTTP.Response).
// Not the library: a small working replacement over System.Net.Http. Send starts the request in the
// background; isDone turns true when it ends, with either a response (status, bytes) or an exception.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace HTTP
{
	public class Response
	{
		public int status;
		public byte[] Bytes;
	}

	public class Request
	{
		static readonly HttpClient sClient = new HttpClient();

		readonly string mMethod;
		readonly string mUri;
		volatile bool mDone;

		public Request(string method, string uri)
		{
			mMethod = method;
			mUri = uri;
		}

		public bool isDone { get { return mDone; } }
		public Response response { get; private set; }
		public Exception exception { get; private set; }

		public void Send()
		{
			Task.Run(async () =>
			{
				try
				{
					using (HttpResponseMessage message = await sClient.SendAsync(new HttpRequestMessage(new HttpMethod(mMethod), mUri)))
						response = new Response { status = (int)message.StatusCode, Bytes = await message.Content.ReadAsByteArrayAsync() };
				}
				catch (Exception e)
				{
					exception = e;
				}
				mDone = true;
			});
		}
	}
}
