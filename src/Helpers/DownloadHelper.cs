/*
 * Wraps the two network operations the installer needs: fetching a small text response into a
 * result model, and downloading a file to disk with optional progress reporting. Neither method
 * throws; failures come back as a status in the model or as a false return.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace DrataLix.Helpers
{
    public static class DownloadHelper
    {
        /// <summary>
        /// The body is read only on a success status, so any other status leaves it as the empty
        /// default; an exception instead sets SeeOther and stores the exception.
        /// </summary>
        public static async Task<WebRequestResponseModel> GetAsync(string url)
        {
            WebRequestResponseModel responseModel = new WebRequestResponseModel();

            using (HttpClient client = new HttpClient())
            {
                try
                {
                    HttpResponseMessage response = await client.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {
                        responseModel.ResponseBody = await response.Content.ReadAsStringAsync();
                    }

                    responseModel.ResponseStatusCode = response.StatusCode;
                }
                catch (Exception ex)
                {
                    responseModel.ResponseStatusCode = HttpStatusCode.SeeOther;
                    responseModel.Exception = ex;
                }
            }

            return responseModel;
        }

        public static async Task<bool> DownloadFileAsync(string url, string destinationPath, IProgress<int> progress = null)
        {
            using (WebClient client = new WebClient())
            {
                try
                {
                    if (progress != null)
                    {
                        // ProgressPercentage runs from 0 to 100 and is passed through unchanged to
                        // the caller's progress handler.
                        client.DownloadProgressChanged += (sender, e) =>
                        {
                            progress.Report(e.ProgressPercentage);
                        };
                    }

                    await client.DownloadFileTaskAsync(url, destinationPath);

                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public class WebRequestResponseModel
        {
            public string ResponseBody { get; set; } = string.Empty;
            public HttpStatusCode ResponseStatusCode { get; set; }
            public Exception Exception { get; set; }
        }
    }
}
