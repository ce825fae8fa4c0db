/*
 * Sends an HTTP GET, or a form-encoded POST, through WebRequestWithProxy and returns the response
 * body as a string. Both paths build the request with CreateWebRequest, which tells the server
 * gzip and deflate are accepted. Each then wraps the response stream in the matching decompression
 * stream when the Content-Encoding header names one.
 */
using System;
using System.Text;
using System.IO;
using System.Net;
using System.IO.Compression;

namespace Proto.Core.Utilities
{
	public static class ProtoWebRequest
	{
		public static string Get(string url)
		{
			HttpWebRequest request = CreateWebRequest(url);
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				using (Stream str = response.GetResponseStream())
				{
					Stream data = str;
					// Content-Encoding is matched case-insensitively by substring. If it names
					// neither scheme, the raw stream is read as it is.
					if (response.ContentEncoding.ToLower().Contains("gzip"))
						data = new GZipStream(str, CompressionMode.Decompress);
					else if(response.ContentEncoding.ToLower().Contains("deflate"))
						data = new System.IO.Compression.DeflateStream(str, CompressionMode.Decompress);
					using (StreamReader reader = new StreamReader(data))
						return reader.ReadToEnd();
				}
			}
		}

		private static HttpWebRequest CreateWebRequest(string url)
		{
			HttpWebRequest request = (HttpWebRequest)WebRequestWithProxy.Create(url);
			request.Headers.Add(HttpRequestHeader.AcceptEncoding, "gzip,deflate");
			return request;
		}

		public static string Post(string url)
		{
			string[] arr = url.Split('?');
			string address = arr[0];
			string paramz = arr[1];
			HttpWebRequest request = CreateWebRequest(address);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			// ContentLength is a character count. It matches the byte count because the writer
			// below encodes as ASCII, one byte per character.
			request.ContentLength = paramz.Length;
			// The body is written and its stream closed before GetResponse is called.
			using (StreamWriter writer = new StreamWriter(request.GetRequestStream(), Encoding.ASCII))
			{
				writer.Write(paramz);
			}

			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			{
				using (Stream str = response.GetResponseStream())
				{
					Stream data = str;
					if (response.ContentEncoding.ToLower().Contains("gzip"))
						data = new GZipStream(str, CompressionMode.Decompress);
					else if (response.ContentEncoding.ToLower().Contains("deflate"))
						data = new System.IO.Compression.DeflateStream(str, CompressionMode.Decompress);
					using (StreamReader reader = new StreamReader(data))
						return reader.ReadToEnd();
				}
			}
		}
	}
}
