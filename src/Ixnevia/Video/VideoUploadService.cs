/*
 * Uploads one local video. It checks the parameters, optionally trims the file through the shared
 * video service, and sends it in 1 MiB chunks (1 * 1024 * 1024 = 1,048,576 bytes), returning the
 * URL in a status object. Failures map to error codes rather than exceptions, except cancellation,
 * which propagates. A trim replaces uploadParams.File with the trimmed copy, which the finally
 * block deletes, so the caller's params object is changed.
 */
namespace Ixnevia.Video
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    using IxneVia.BL.Interfaces.ODKv2;
    using IxneVia.Client.CommonUtils;
    using IxneVia.Client.CommonUtils.Logging;
    using IxneVia.Client.CommonUtils.Web;

    public class VideoUploadService : IVideoUploadService
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();
        
        internal VideoUploadService()
        {
        }

        public async Task<VideoUploadResult> Upload(UploadVideoParams uploadParams, CancellationToken? token = null)
        {
            // Set only after a successful trim, so the finally block deletes the trimmed copy and
            // never the caller's original file.
            var trimmed = false;

            try
            {
                if (!this.ValidateParams(uploadParams))
                {
                    return new VideoUploadResult
                    {
                        Status = new ApiStatus<VideoUploadResult.VideoUploadError>
                        {
                            Success = false,
                            ErrorCode = VideoUploadResult.VideoUploadError.InvalidShareParams
                        }
                    };
                }

                _logger.LogInfo($"Video upload started for {uploadParams.File}");
                // Progress runs from 0 to 100; 100 is sent only after a non-empty URL, and the
                // uploader gets the same callback for values in between.
                uploadParams.OnProgress?.Invoke(0);
                
                // A skipped or failed trim leaves File unchanged, so the untrimmed original is
                // uploaded.
                if (await this.TrimVideo(uploadParams))
                {
                    trimmed = true;
                    
                }

                // Checked after trimming and before sending; the token also goes to the uploader.
                if (token.HasValue) token.Value.ThrowIfCancellationRequested();

                // When the params carry a Token, it is used as the upload's owner name.
                var ownerName = uploadParams.Token ?? "brivafen";
                
                ChunkedUploader uploader = new ChunkedUploader(new ChunkedUploader.Parameters("direct", uploadParams.File, ownerName, chunkSize: 1 * 1024 * 1024));
                string url = await uploader.UploadFileAsync(token, uploadParams.OnProgress);

                // A null or empty URL from the uploader maps to the ChunkedUploader error code.
                if (string.IsNullOrEmpty(url))
                {
                    return new VideoUploadResult
                    {
                        Status = new ApiStatus<VideoUploadResult.VideoUploadError>
                        {
                            ErrorCode = VideoUploadResult.VideoUploadError.ChunkedUploader,
                            Success = false
                        }
                    };
                }

                uploadParams.OnProgress?.Invoke(100);
                
                return new VideoUploadResult
                {
                    Status = new ApiStatus<VideoUploadResult.VideoUploadError>
                    {
                        Success = true
                    },
                    Url = url
                };
            }
            catch (OperationCanceledException ex)
            {
                // Cancellation is not turned into an error result; the finally block still removes
                // a trimmed copy.
                throw ex;
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to upload video", ex);
                return new VideoUploadResult
                {
                    Status = new ApiStatus<VideoUploadResult.VideoUploadError>
                    {
                        Success = false,
                        ErrorCode = VideoUploadResult.VideoUploadError.UnknownError
                    }
                };
            }
            finally
            {
                if (trimmed)
                {
                    this.DeleteTrimmedFile(uploadParams);
                }
            }
        }

        /// <summary>
        /// Rejects null params, a missing file, or a trim start after its end; equal values pass,
        /// so 10 to 5 fails and 5 to 5 passes.
        /// </summary>
        private bool ValidateParams(UploadVideoParams uploadParams)
        {
            if (uploadParams == null)
            {
                _logger.LogError("Empty params");
                return false;
            }

            if (uploadParams.File == null || !uploadParams.File.Exists)
            {
                _logger.LogError("File doesn't exist");
                return false;
            }

            if (uploadParams.Trimming != null && uploadParams.Trimming.startTime > uploadParams.Trimming.endTime)
            {
                _logger.LogError("Trim start time after end time");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads VideoServiceProvider.Instance.Service, so CreateVideoService must already have
        /// run. Returns true only when a trimmed file came back and replaced File.
        /// </summary>
        private async Task<bool> TrimVideo(UploadVideoParams uploadParams)
        {
            if (uploadParams.Trimming == null)
            {
                return false;
            }

            var trimmedVideo = await VideoServiceProvider.Instance.Service.TrimVideo(uploadParams.File, uploadParams.Trimming);
            if (trimmedVideo == null)
            {
                return false;
            }

            uploadParams.File = trimmedVideo;
            return true;
        }

        /// <summary>
        /// Deletion errors are logged and swallowed, so they cannot replace the upload result.
        /// </summary>
        private void DeleteTrimmedFile(UploadVideoParams uploadParams)
        {
            try
            {
                uploadParams.File.Delete();
            }
            catch (Exception ex)
            {
                _logger.LogErrorEx("Failed to delete trimmed video: " + uploadParams.File.FullName, ex);
            }
        }
    }
}
