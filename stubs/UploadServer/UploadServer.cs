// Stand-in for the sharing site's upload server, which cannot be had here. It takes the chunked
// PUTs of ChunkedUploader on 127.0.0.1, writes each chunk at the offset its Content-Range names,
// answers the chunk that completes a file with the address of that file, and serves the file's
// bytes to a GET of that address. No accounts and no checks beyond what an upload needs.
namespace UploadServer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    public class UploadServer : IDisposable
    {
        private static readonly Regex kContentRange = new Regex(@"^bytes (\d+)-(\d+)/(\d+)$");

        private readonly string _folder;
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, long> _received = new Dictionary<string, long>();
        private readonly HashSet<string> _complete = new HashSet<string>();

        /// <summary>
        /// Listens on 127.0.0.1 at the port and stores the uploads under the folder.
        /// </summary>
        public UploadServer(int port, string folder)
        {
            _folder = folder;
            _listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            _listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: UploadServer.exe <port> <folder>");
                Environment.Exit(2);
            }

            new UploadServer(int.Parse(args[0]), args[1]);
            Console.WriteLine($"Upload server listening on http://127.0.0.1:{args[0]}/, storing in {args[1]}");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return; // closed
                }

                try
                {
                    Handle(context.Request, context.Response);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine($"{context.Request.HttpMethod} {context.Request.Url}: {ex}");
                    context.Response.StatusCode = 500;
                }

                context.Response.Close();
            }
        }

        private void Handle(HttpListenerRequest request, HttpListenerResponse response)
        {
            var relativePath = request.Url.AbsolutePath.Trim('/');
            var file = Path.Combine(new[] { _folder }.Concat(relativePath.Split('/').Select(Uri.UnescapeDataString)).ToArray());

            if (request.HttpMethod == "GET")
            {
                if (!_complete.Contains(relativePath))
                {
                    response.StatusCode = 404;
                    return;
                }

                var bytes = File.ReadAllBytes(file);
                response.ContentLength64 = bytes.Length;
                response.OutputStream.Write(bytes, 0, bytes.Length);
                return;
            }

            var range = kContentRange.Match(request.Headers["Content-Range"] ?? string.Empty);
            if (request.HttpMethod != "PUT" || !range.Success)
            {
                response.StatusCode = 400;
                return;
            }

            var first = long.Parse(range.Groups[1].Value);
            var total = long.Parse(range.Groups[3].Value);
            if (first == 0)
            {
                // A new upload of this path starts over.
                _received[relativePath] = 0;
                _complete.Remove(relativePath);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
            }

            using (var stream = new FileStream(file, FileMode.OpenOrCreate, FileAccess.Write))
            {
                stream.Seek(first, SeekOrigin.Begin);
                request.InputStream.CopyTo(stream);
                _received.TryGetValue(relativePath, out var received);
                _received[relativePath] = received += stream.Position - first;
                if (received < total)
                {
                    response.StatusCode = 202;
                    return;
                }

                stream.SetLength(total);
            }

            _complete.Add(relativePath);
            var address = Encoding.UTF8.GetBytes(request.Url.GetLeftPart(UriPartial.Path));
            response.StatusCode = 201;
            response.OutputStream.Write(address, 0, address.Length);
        }
    }
}
