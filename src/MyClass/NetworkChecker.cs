/*
 * Checks network reachability with HTTP GET requests through one static HttpClient, whose 5-second
 * timeout applies to every request. CheckAnyUrlAsync tries URLs in order and stops at the first
 * one that TryReachUrlWithRetriesAsync reaches.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace seltalor.MyClass
{
    public class NetworkChecker
    {
        // 共用 HttpClient（靜態，只會建立一次）
        private static readonly HttpClient _httpClient = new HttpClient()
        {
            Timeout = TimeSpan.FromSeconds(5) // 每次請求限制 5 秒
        };

        /// <summary>
        /// 嘗試多次連線到指定 URL（maxRetries 次），只要有一次成功就回傳 true
        /// </summary>
        public static async Task<bool> TryReachUrlWithRetriesAsync(string url, int maxRetries = 3, int delayMs = 500)
        {
            var attempt = 1;
            // With the defaults, one URL gets at most 3 GETs and two 500 ms pauses, about 16
            // seconds at worst. A maxRetries of 0 or less returns false without sending any
            // request.
            while (attempt <= maxRetries)
            {
                try
                {
                    using (var response = await _httpClient.GetAsync(url).ConfigureAwait(false))
                    {
                        // A non-success status such as 404 does not throw, but it still counts as
                        // a failed attempt.
                        if (response.IsSuccessStatusCode)
                        {
                            return true; // 只要有一次成功就回傳 true
                        }
                    }
                }
                catch
                {
                    // 無論發生什麼錯誤（DNS、Timeout、5xx、4xx 等）都視為失敗，嘗試下一次
                }

                // 如果還沒到最後一次，就等待一段時間再重試
                if (attempt < maxRetries)
                {
                    await Task.Delay(delayMs).ConfigureAwait(false);
                }
                attempt++;
            }
            return false; // 全部嘗試都失敗
        }

        /// <summary>
        /// 嘗試列舉一組 URL（例如本地端 IP），
        /// 只要其中任何一個通過 TryReachUrlWithRetriesAsync 就立刻回傳 true。
        /// 若全部失敗則回傳 false。
        /// </summary>
        public static async Task<bool> CheckAnyUrlAsync(IEnumerable<string> urls, int maxRetries = 3, int delayMs = 500)
        {
            // URLs are tried one after another, not in parallel; an empty sequence returns false.
            foreach (var url in urls)
            {
                if (await TryReachUrlWithRetriesAsync(url, maxRetries, delayMs).ConfigureAwait(false))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
