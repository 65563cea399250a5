namespace IxneVia.Client.CommonUtils.Utils
{
    using System;

    using IxneVia.Client.CommonUtils.Logging;
    using Newtonsoft.Json;

    public static class JsonUtils
    {
        private static readonly ILogger _logger = LogHelper.GetLogger();

        /// <summary>
        /// Reads a T from JSON; on bad JSON it throws when throwOnError is set, else it returns
        /// default(T), logging the failure when logError is set.
        /// </summary>
        public static T Deserialize<T>(string json, bool throwOnError, bool logError)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex)
            {
                if (logError)
                {
                    _logger.LogErrorEx($"Failed to deserialize {typeof(T).Name}", ex);
                }

                if (throwOnError)
                {
                    throw;
                }

                return default(T);
            }
        }
    }
}
