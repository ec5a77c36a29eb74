/*
 * Handles one resource request for the main browser. It adds the configured extra headers before
 * the request is sent and copies the response body through a pass-through filter into a private
 * buffer. When the finished response has MIME type application/x-ica, it hands the decoded body
 * and URL to the options callback. Null options disable both the headers and the callback.
 */
using CefSharp;
using CefSharp.ResponseFilter;
using Lanrora.Browsers;
using Dazzle.Logger;
using System.IO;
using System.Text;

namespace Lanrora.Browsers.Handlers
{
    public class ResourceRequestHandler : CefSharp.Handler.ResourceRequestHandler
    {
        private BrowserOptions options;
        /// <summary>
        /// The MemoryStream in which we'll store the data for the duration of the request
        /// </summary>
        private readonly MemoryStream memoryStream = new MemoryStream();

        public ResourceRequestHandler(BrowserOptions options)
        {
            this.options = options;
        }

        protected override CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request, IRequestCallback callback)
        {
            if (options?.additionalHeaders != null)
            {
                var headers = request.Headers;
                // Indexer assignment replaces any value already under that header name rather than
                // adding a second one; the edited collection is then assigned back to the request.
                foreach (var data in options.additionalHeaders)
                    headers[data.Key] = data.Value;
                request.Headers = headers;
            }
            return CefReturnValue.Continue;
        }

        protected override IResponseFilter GetResourceResponseFilter(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response)
        {
            return new StreamResponseFilter(memoryStream);
        }

        protected override void OnResourceLoadComplete(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, IResponse response, UrlRequestStatus status, long receivedContentLength)
        {
            if (response.MimeType == "application/x-ica")
            {
                if (options?.icaFileDownloadCallback != null)
                {
                    // The buffer holds only this request's body because the handler is created per
                    // request; the bytes are decoded as UTF-8 whatever charset the response
                    // declares.
                    var bytes = memoryStream.ToArray();
                    string responseData = Encoding.UTF8.GetString(bytes);
                    options.icaFileDownloadCallback(responseData, request.Url);
                }
            }
        }
    }
}
