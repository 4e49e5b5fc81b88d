/*
 * Provides static helpers that turn JSON fields and stored setting strings into typed values, make
 * four-digit verification codes, and send HTTP POSTs. The setting helpers wait synchronously on
 * App.Database calls. The SMS and API methods each create their own HttpClient for a single POST
 * and throw on a non-success status instead of returning a failure value. Each method's catch
 * block rethrows whatever it catches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using M.Models;
using Xamarin.Forms;

namespace M.Common
{
    public static class Helper
    {
        /// <summary>
        /// A missing key or blank text yields default(T), e.g. 0 for int or null for int?;
        /// otherwise the token's text is converted to T.
        /// </summary>
        public static T GetJObjectValue<T>(this JObject input, string key)
        {
            try
            {
                if (input[key] == null)
                {
                    return default(T);
                }
                else
                {
                    var val = input[key].ToString();
                    if (string.IsNullOrWhiteSpace(val))
                    {
                        return default(T);
                    }
                    var t = typeof(T);
                    // Convert.ChangeType cannot target Nullable<T>, so the underlying type is used
                    // instead: "42" read as int? converts to int 42, which then casts back to
                    // int?.
                    var u = Nullable.GetUnderlyingType(t);
                    if (u != null)
                        t = u;
                    // Uses the current culture; text that does not parse as the target type
                    // throws, and the exception is rethrown.
                    return (T)Convert.ChangeType(val, t);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        // A code from 1000 to 9998 for the SMS verification, from a cryptographic generator.
        public static int NewVerificationCode()
        {
            // Four random bytes, read below as an unsigned 32-bit number.
            var _bytes = new byte[4];
            using (var _rnd = System.Security.Cryptography.RandomNumberGenerator.Create())
            {
                _rnd.GetBytes(_bytes);
            }
            // The remainder runs from 0 to 8998; e.g. a raw value of 9000 leaves 1, giving code
            // 1001.
            return 1000 + (int)(BitConverter.ToUInt32(_bytes, 0) % 8999);
        }

        /// <summary>
        /// Called as an extension on a key, e.g. CONS.CNF_USER_ID.GetConfigValue&lt;int&gt;(), and
        /// blocks on .Result until the database lookup finishes.
        /// </summary>
        public static T GetConfigValue<T>(this string key)
        {

            try
            {

                //Check if key is present or not
                var _config = App.Database.GetConfigByKeyAsync(key).Result;
                // An absent row or a null VALUE both give default(T), so callers cannot tell
                // "never set" from "set to empty".
                if (_config == null)
                    return default(T);
                else if (_config.VALUE != null)
                {
                    var t = typeof(T);
                    var u = Nullable.GetUnderlyingType(t);
                    if (u != null)
                        t = u;

                    // VALUE is stored as text by SetConfigValue and converted back with the same
                    // Nullable unwrapping as GetJObjectValue.
                    return (T)Convert.ChangeType(_config.VALUE, t);
                }
                else
                    return default(T);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Saves value.ToString() under the key. A round trip works only when that text converts
        /// back through GetConfigValue, e.g. true is stored as "True" and reads back as true.
        /// </summary>
        public static void SetConfigValue<T>(this string key, T value)
        {
            try
            {
                // A null value is silently ignored, so this method cannot clear a setting.
                if (value == null)
                    return;
                var val = value.ToString();
                var _savestatus = App.Database.SaveConfigAsync(
                    new CONFIG()
                    {
                        KEY = key,
                        VALUE = val,
                    }
                    ).Result;
                // A save count of zero or less counts as failure; the message is the same text as
                // CONS.ERROR_SAVING_TO_DATABASE_FAILED.
                if (_savestatus <= 0)
                {
                    throw new Exception("Saving to Database Failed.");
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Posts the SMS fields form-encoded to CONS.SMS_URI. A success status returns true and
        /// anything else throws, so the method never returns false.
        /// </summary>
        public async static Task<bool> SendSMSAsyn(string mobiles, string message)
        {
            try
            {
                
                var _smsParams = new List<KeyValuePair<string, string>>();
                _smsParams.Add(new KeyValuePair<string, string>(CONS.KEY_AUTHKEY, CONS.SMS_API_KEY));
                _smsParams.Add(new KeyValuePair<string, string>(CONS.KEY_MOBILES, mobiles));
                _smsParams.Add(new KeyValuePair<string, string>(CONS.KEY_SENDER, CONS.SMS_SENDER_CODE));
                _smsParams.Add(new KeyValuePair<string, string>(CONS.KEY_MESSAGE, message));
                //Transactional SMS
                _smsParams.Add(new KeyValuePair<string, string>(CONS.KEY_ROUTE, CONS.VALUE_ROUTE_TRANS));

                var _returnStatus = false;
                using (var httpClient = new HttpClient())
                {

                    HttpRequestMessage httpContent = new HttpRequestMessage(HttpMethod.Post, CONS.SMS_URI);
                    // Turning off Expect: 100-continue sends the body with the headers instead of
                    // waiting for an interim server reply.
                    httpContent.Headers.ExpectContinue = false;
                    httpContent.Content = new FormUrlEncodedContent(_smsParams);

                    var response = await httpClient.SendAsync(httpContent);
                    if (response.IsSuccessStatusCode)
                    {
                        // The reply body is read but not inspected, so any success status counts
                        // as sent whatever the body says.
                        await response.Content.ReadAsStringAsync();
                        _returnStatus = true;
                    }
                    else
                        throw new Exception(CONS.ERROR_UNABLE_TO_PROCESS_REQUEST);
                    response.Dispose();
                    httpContent.Dispose();
                }
                return _returnStatus;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// POSTs param to action, resolved against servername, and deserializes a successful reply
        /// body into T.
        /// </summary>
        public async static Task<T> PostAPIAsync<T, TP>(string servername, string action, TP param)
        {

            HttpContent _apiparams = null;
            try
            {
                T _returnObject;
                using (var _httpClient = new HttpClient())
                {
                    _httpClient.BaseAddress = new Uri(servername);
                    _httpClient.DefaultRequestHeaders.Accept.Clear();
                    _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
                    // The credential goes out exactly as CONS.API_AUTH_ID holds it.
                    _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", CONS.API_AUTH_ID);


                    if (param != null)
                    {
                        // A string param becomes one form field with an empty name, giving the
                        // body "=value"; other types are sent as JSON. A null param posts with no
                        // body.
                        if (typeof(TP) == typeof(string))
                        {
                            _apiparams = new FormUrlEncodedContent(new[]
                            {
                                new KeyValuePair<string, string>("",param as string),
                            });
                        }
                        else
                        {
                            _apiparams = new StringContent(JsonConvert.SerializeObject(param), Encoding.UTF8, "application/json");
                        }

                    }
                    var _httpResponse = await _httpClient.PostAsync(action, _apiparams);
                    if (_httpResponse.IsSuccessStatusCode)
                    {
                        // A 204 reply is treated as an error: its body text becomes the exception
                        // message, and Source "API" lets callers tell server-sent messages from
                        // other failures.
                        if (_httpResponse.StatusCode == System.Net.HttpStatusCode.NoContent)
                        {
                            var result = await _httpResponse.Content.ReadAsStringAsync();
                            throw new Exception(result) { Source = "API" };
                        }
                        var result1 = await _httpResponse.Content.ReadAsStringAsync();
                        // A body that does not fit T throws during deserialization.
                        _returnObject = JsonConvert.DeserializeObject<T>(result1);
                    }
                    else
                        throw new Exception(CONS.ERROR_UNABLE_TO_PROCESS_REQUEST);
                    _httpResponse.Dispose();
                }
                return _returnObject;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

    }
}
