namespace IxneVia.Client.CommonUtils.Web
{
    using System;
    using System.Configuration;
    using System.IO;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading;
    using System.Threading.Tasks;

    using IxneVia.Client.CommonUtils.Logging;

    /// <summary>
    /// Sends a file to the upload server in order, one HTTP PUT a chunk to
    /// "&lt;server&gt;/&lt;upload type&gt;/&lt;owner&gt;/&lt;file name&gt;", each naming its bytes in a
    /// Content-Range header.
    /// </summary>
    public class ChunkedUploader
    {
        /// <summary>
        /// The host program's appSettings entry that holds the upload server's base address.
        /// </summary>
        private const string kUploadServerUrlSetting = "UploadServerUrl";

        private static readonly ILogger _logger = LogHelper.GetLogger();
        private static readonly HttpClient _httpClient = new HttpClient();
        private readonly Parameters _parameters;

        public class Parameters
        {
            public Parameters(string uploadType, FileInfo file, string owner, int chunkSize)
            {
                UploadType = uploadType;
                File = file;
                Owner = owner;
                ChunkSize = chunkSize;
            }

            public string UploadType { get; }
            public FileInfo File { get; }
            public string Owner { get; }
            public int ChunkSize { get; }
        }

        public ChunkedUploader(Parameters parameters)
        {
            _parameters = parameters;
        }

        /// <summary>
        /// Checks the token before each chunk and reports the whole percent sent after it.
        /// Returns the address that the server's answer to the last chunk carries, or null when
        /// the server answers an error status.
        /// </summary>
        public async Task<string> UploadFileAsync(CancellationToken? token, Action<int> onProgress)
        {
            var cancellationToken = token ?? CancellationToken.None;
            var server = ConfigurationManager.AppSettings[kUploadServerUrlSetting]
                ?? throw new ConfigurationErrorsException($"appSettings has no {kUploadServerUrlSetting}");
            var address = $"{server.TrimEnd('/')}/{Uri.EscapeDataString(_parameters.UploadType)}/{Uri.EscapeDataString(_parameters.Owner)}/{Uri.EscapeDataString(_parameters.File.Name)}";

            var buffer = new byte[_parameters.ChunkSize];
            string answer = null;
            using (var stream = _parameters.File.OpenRead())
            {
                var total = stream.Length;
                for (long sent = 0; sent < total;)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                    var content = new ByteArrayContent(buffer, 0, read);
                    content.Headers.ContentRange = new ContentRangeHeaderValue(sent, sent + read - 1, total);
                    using (var response = await _httpClient.PutAsync(address, content, cancellationToken))
                    {
                        if (!response.IsSuccessStatusCode)
                        {
                            _logger.LogError($"Upload of {_parameters.File.Name} refused at byte {sent}: {(int)response.StatusCode} {response.ReasonPhrase}");
                            return null;
                        }

                        answer = await response.Content.ReadAsStringAsync();
                    }

                    sent += read;
                    onProgress?.Invoke((int)(sent * 100 / total));
                }
            }

            return answer?.Trim();
        }
    }
}
