/*
 * Decides whether a failed ClickHouse call is worth retrying by testing the exception against
 * three groups. The first is HTTP throttling and server or gateway statuses. The second is
 * transport failures, found by message text or by the exception types it contains. The third is
 * ClickHouse overload and timeout errors matched by text or error code. A match in any group makes
 * the result true; otherwise it is false.
 */
using SELDANOR.Framework.Common.Utils;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using ServiceStack;

namespace SELDANOR.Framework.DataBase.Utils.ClickHouse
{
    public static class ClickHouseRetryPolicy
    {
        /// <summary>
        /// Every text check is a case-insensitive substring search over the same string, so a match
        /// can come from anywhere in it. For example, text containing "Code: 2521" also contains
        /// "Code: 252" and counts as retryable.
        /// </summary>
        public static bool IsRetryByException(Exception ex)
        {
            // Exception.ToString includes the type name, message, inner exceptions and stack
            // trace, so the text checks below also see wording from nested exceptions.
            var msg = ex.ToString();

            // ----- 1) HTTP retries (429/50x) -----
            var http = ex.GetStatus();
            // Only these five statuses count here. Other codes, such as 400 or 404, can still
            // return true if the text or type checks below match.
            var isHttpRetry =
                http == HttpStatusCode.TooManyRequests ||      // 429
                http == HttpStatusCode.InternalServerError ||  // 500
                http == HttpStatusCode.BadGateway ||           // 502
                http == HttpStatusCode.ServiceUnavailable ||   // 503
                http == HttpStatusCode.GatewayTimeout;         // 504

            // ----- 2) Transport hiccups (keep-alive stale, abort, DNS/socket issues) -----
            var isTransportHiccup =
                msg.Contains("connect error", StringComparison.OrdinalIgnoreCase) ||
                msg.Contains("connection reset", StringComparison.OrdinalIgnoreCase) ||
                msg.Contains("transport failure", StringComparison.OrdinalIgnoreCase) ||
                msg.Contains("timeout", StringComparison.OrdinalIgnoreCase) ||
                ex.HasExceptionOfType<HttpRequestException>() ||              // e.g., "The connection was aborted byt he peer"
                ex.HasExceptionOfType<SocketException>() ||                   // e.g., "invalid socket handle"
                ex.HasExceptionOfType<TimeoutException>();                    // host-thrown timeouts

            // ----- 3) Known ClickHouse error text/codes worth retrying -----
            var isClickHouseSoft =
                // overload / pressure style messages (often come with 429 but sometimes as text)
                msg.Contains("too many simultaneous queries", StringComparison.OrdinalIgnoreCase) ||
                msg.Contains("too many requests", StringComparison.OrdinalIgnoreCase) ||
                msg.Contains("memory limit", StringComparison.OrdinalIgnoreCase) ||
                msg.Contains("timeout exceeded", StringComparison.OrdinalIgnoreCase) ||
                // known codes (text contains "Code: NNN")
                msg.Contains("Code: 252", StringComparison.OrdinalIgnoreCase) || // TOO_MANY_SIMULTANEOUS_QUERIES
                msg.Contains("Code: 241", StringComparison.OrdinalIgnoreCase) || // MEMORY_LIMIT_EXCEEDED
                msg.Contains("Code: 210", StringComparison.OrdinalIgnoreCase) || // NETWORK_ERROR
                msg.Contains("Code: 159", StringComparison.OrdinalIgnoreCase) || // TIMEOUT_EXCEEDED
                msg.Contains("Code: 160", StringComparison.OrdinalIgnoreCase) || // TOO_SLOW
                msg.Contains("Code: 202", StringComparison.OrdinalIgnoreCase) || // ALL_CONNECTION_TRIES_FAILED
                msg.Contains("Code: 209", StringComparison.OrdinalIgnoreCase) || // SOCKET_TIMEOUT
                msg.Contains("temporarily unavailable", StringComparison.OrdinalIgnoreCase);

            // All three flags are computed before they are combined, so every check runs even
            // after an earlier one matches. For example, a 503 with no matching text still returns
            // true through isHttpRetry alone.
            return isHttpRetry || isTransportHiccup || isClickHouseSoft;
        }
    }
}
