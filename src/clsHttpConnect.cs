/*
 * Sends HTTP requests and returns either the response body or the path of a downloaded file. Each
 * call first applies process-wide ServicePointManager settings through SetUp. It then builds and
 * disposes its own HttpClient, with redirects followed and certificate revocation checks off, and
 * adds the user agent and any custom headers to that client's default headers.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;


namespace Mac_MarcEdit {
	class clsHttpConnect {

		/// <summary>
		/// These settings apply to the whole process, not just this class. Any exception while
		/// setting them is swallowed, so the request still goes ahead.
		/// </summary>
		private void SetUp()
		{
			try {
				ServicePointManager.Expect100Continue = true;
				ServicePointManager.CheckCertificateRevocationList = false;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.SystemDefault;
			} catch {

			}
		}

		internal async Task<string> PostData(string sURL, string str_useragent = "MarcEdit 3.5 Client", List<KeyValuePair<string, string>> post_vals = null, Dictionary<string, string> customHeaders = null)
		{
			this.SetUp();
			using HttpClient httpClient = new HttpClient(new HttpClientHandler
			{
				AllowAutoRedirect = true,
				CheckCertificateRevocationList = false
			});
			// TryParseAdd does not throw on a user agent it cannot parse; it just does not add it.
			httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);
			if (customHeaders != null)
			{
				foreach (KeyValuePair<string, string> customHeader in customHeaders)
				{
					httpClient.DefaultRequestHeaders.Add( customHeader.Key, customHeader.Value);
				}
			}
			// With no form values the content stays null, and the POST is sent with no body.
			FormUrlEncodedContent formUrlEncodedContent = null;
			if (post_vals != null)
			{
				formUrlEncodedContent = new FormUrlEncodedContent(post_vals);
			}
			// The status code is not checked, so the body of an error response is returned like
			// any other.
			HttpResponseMessage httpResponseMessage = await httpClient.PostAsync(sURL, formUrlEncodedContent).ConfigureAwait(continueOnCapturedContext: false);
			return await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);
		}

		internal async Task<string> GetUrlString(string sURL, string str_useragent = "MarcEdit 3.5 Client", Dictionary<string, string> customHeaders = null)
		{
			this.SetUp();
			using HttpClient httpClient = new HttpClient(new HttpClientHandler
			{
				AllowAutoRedirect = true,
				CheckCertificateRevocationList = false
			});
			httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);
			if (customHeaders != null)
			{
				foreach (KeyValuePair<string, string> customHeader in customHeaders)
				{
					httpClient.DefaultRequestHeaders.Add( customHeader.Key, customHeader.Value);
				}
			}
			// GetStringAsync throws HttpRequestException on a non-success status instead of
			// returning the body.
			return await httpClient.GetStringAsync(sURL).ConfigureAwait(continueOnCapturedContext: false);
		}

		internal async Task<string> DownloadFile(string sURL, string str_useragent = "MarcEdit 3.5 Client", string sDest = "", Dictionary<string, string> customHeaders = null)
		{
			helpers hp = new helpers();
			this.SetUp();
			using HttpClient httpClient = new HttpClient(new HttpClientHandler
			{
				AllowAutoRedirect = true,
				CheckCertificateRevocationList = false
			});
			// A blank or whitespace destination is replaced by a generated temp file path. sDest
			// must not be null, because Trim is called on it.
			if (sDest.Trim().Length == 0) {
				sDest = hp.GenerateTempFile();
			}
			httpClient.DefaultRequestHeaders.UserAgent.TryParseAdd(str_useragent);
			if (customHeaders != null)
			{
				foreach (KeyValuePair<string, string> customHeader in customHeaders)
				{
					httpClient.DefaultRequestHeaders.Add( customHeader.Key, customHeader.Value);
				}
			}
			using Stream stream = await httpClient.GetStreamAsync(sURL).ConfigureAwait(continueOnCapturedContext: false);
			using System.IO.FileStream writer = new FileStream(sDest, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
			await stream.CopyToAsync(writer);
			writer.Close();
			return sDest;
		}
	}

}
