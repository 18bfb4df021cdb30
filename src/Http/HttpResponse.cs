using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.ExceptionServices;
using XLog.Formatters;

namespace Core.Http
{
    /// <summary>
    /// Http response.
    /// </summary>
    /// <typeparam name="T">Deserialized response type.</typeparam>
    public class HttpResponse<T>
    {
        /// <summary>
        /// The constructor that ran decides the flags: exactly one of IsSuccessful, IsCanceled and
        /// IsFailed is true.
        /// </summary>
        readonly T _result;
        readonly ExceptionDispatchInfo _exceptionInfo;

        public readonly HttpRequest Request;
        /// <summary>
        /// Time in ms.
        /// </summary>
        public readonly long ResponseTime;
        /// <summary>
        /// Http status code.
        /// </summary>
        public readonly HttpStatusCode? StatusCode;

        /// <summary>
        /// No request exception occured.
        /// </summary>
        public readonly bool IsSuccessful;
        /// <summary>
        /// Request was canceled.
        /// </summary>
        public readonly bool IsCanceled;
        /// <summary>
        /// Request failed.
        /// </summary>
        public readonly bool IsFailed;
        /// <summary>
        /// Local exception.
        /// </summary>
        public readonly bool IsLocalException;
        /// <summary>
        /// Request exception. If request succeed <c>Null</c>,
        /// use <see cref="EnsureSuccess"/> to throw previous exception when you get <see cref="GetResult"/>.
        /// </summary>
        public readonly Exception Exception;

        /// <summary>
        /// Canceled response.
        /// </summary>
        public HttpResponse(HttpRequest request)
        {
            // ResponseTime -1 means nothing was measured. StatusCode and Exception stay null, and
            // cancellation counts as a local exception.
            Request = request;
            ResponseTime = -1;
            IsSuccessful = false;
            IsCanceled = true;
            IsFailed = false;
            IsLocalException = true;
        }

        /// <summary>
        /// Success response.
        /// </summary>
        public HttpResponse(HttpRequest request, T result, long responseTime, HttpStatusCode statusCode)
        {
            Request = request;
            _result = result;
            ResponseTime = responseTime;
            StatusCode = statusCode;
            IsSuccessful = true;
            IsCanceled = false;
            // A success leaves IsLocalException false and Exception null.
            IsFailed = false;
        }

        /// <summary>
        /// Failed response.
        /// </summary>
        public HttpResponse(HttpRequest request, Exception e, long responseTime, HttpStatusCode? statusCode = null)
        {
            Request = request;
            Exception = e;
            // Capture keeps the original stack trace, so EnsureSuccess rethrows it as if from the
            // failing call. A null e makes Capture throw here.
            _exceptionInfo = ExceptionDispatchInfo.Capture(e);
            ResponseTime = responseTime;

            // No status code means no response arrived, so the failure counts as local. A 404
            // while the device reports no network is also local, and StatusCode then stays null.
            if (!statusCode.HasValue || (statusCode.Value == HttpStatusCode.NotFound && !NetworkInterface.GetIsNetworkAvailable()))
                IsLocalException = true;
            else
                StatusCode = statusCode;

            IsSuccessful = false;
            IsCanceled = false;
            IsFailed = true;
        }

        /// <summary>
        /// Get response result. Throw if operation failed or canceled.
        /// </summary>
        /// <returns></returns>
        public T GetResult()
        {
            // Throws OperationCanceledException for a canceled response and rethrows the captured
            // exception for a failed one.
            EnsureSuccess();
            return _result;
        }

        /// <summary>
        /// Result can be empty even if request succeed. Check it in application.
        /// </summary>
        public T GetResultSafe() => _result;

        public void EnsureSuccess()
        {
            if (IsSuccessful) return;

            if (IsCanceled)
                throw new OperationCanceledException("HttpRequest canceled.");

            // Reached only for failed responses, the one case in which _exceptionInfo is set.
            _exceptionInfo.Throw();
        }

        public string GetExceptionSafe()
        {
            // Returns empty for success and canceled responses.
            return _exceptionInfo == null ? string.Empty : _exceptionInfo.SourceException.ToString();
        }

        public override string ToString()
        {
            // The builder must go back to the pool with its key. The finally block does this even
            // if a ToString call throws.
            var stringBuilder = FixedStringBuilderPool.Get(out var key);

            try
            {
                stringBuilder.AppendFormat("Uri: {0}", Request.Uri);
                stringBuilder.AppendLine();
                if (!string.IsNullOrEmpty(Request.Query))
                {
                    stringBuilder.AppendFormat("Form: {0}", Request.Query);
                    stringBuilder.AppendLine();
                }

                stringBuilder.Append("Response ");
                if (StatusCode != null)
                    stringBuilder.AppendFormat("({0})", (int)StatusCode);
                stringBuilder.AppendLine(": ");
                if (_result != null)
                    stringBuilder.AppendLine(_result.ToString());
                if (_exceptionInfo != null)
                    stringBuilder.AppendLine("Exception --> " + _exceptionInfo.SourceException);

                return stringBuilder.ToString();
            }
            finally
            {
                FixedStringBuilderPool.Return(key, stringBuilder);
            }
        }
    }
}
