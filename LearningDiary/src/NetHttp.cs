/*
 * Talks to the diary web API and keeps the app signed in to it. Tokens come from OAuth 2 password
 * and refresh_token grants posted to "/token". Each one is saved through DatabaseManager settings
 * with a seconds timestamp and copied into AccessToken, which every later request sends as a
 * bearer header. The request methods send JSON GET, POST and PUT calls or multipart uploads of a
 * JSON part plus media and thumbnails, resolving paths against BaseUri, and most report the
 * outcome in a dictionary under "data" or "error" instead of throwing. A token must be loaded
 * first, through GetToken, RefreshToken, RefreshTokenIfExpired or IsTokenExpired, or calls go out
 * with an empty bearer value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

/// <summary>
/// The network http.
/// </summary>
namespace LearningDiary
{
    /// <summary>
    /// Network class used for network calls
    /// </summary>
    public class NetHttp
    {
        /// <summary>
        /// Read once per instance. The LEARNINGDIARY_API_URL environment variable wins when set;
        /// otherwise the fixed host is used. Every HttpClient and HttpWebRequest here resolves
        /// relative paths against it.
        /// </summary>
        private string BaseUri = Environment.GetEnvironmentVariable("LEARNINGDIARY_API_URL") ?? "https://api.journalhost.example/";
        /// <summary>
        /// The token used to authenticate user.
        /// </summary>
        public string AccessToken;
        /// <summary>
        /// Epoch for the stored token timestamps: LastAcessTickSecs and the expiry checks all count
        /// whole seconds since this moment, so changing it invalidates saved timestamps.
        /// </summary>
        public static DateTime ParentMinDate = new DateTime(2016, 1, 1);
        /// <summary>
        /// Marked volatile so the unlocked first null check in Instance never sees a partly built
        /// object from another thread.
        /// </summary>
        private static volatile NetHttp instance;
        private static object syncRoot = new object();

        /// <summary>
        /// Singleton NetHttp instance.
        /// </summary>
        /// <value>The instance.</value>
        public static NetHttp Instance
        {
            get
            {
                // Double-checked locking: the lock is taken only while no instance exists yet, and
                // the second check inside it stops two threads that both saw null from each
                // creating one.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            instance = new NetHttp();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        /// The status code.
        /// </summary>
        public HttpStatusCode statusCode;

        /// <summary>
        /// Gets the token.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="username">Username.</param>
        /// <param name="password">Password.</param>
        public async Task<bool> GetToken(string username, string password)
        {

            // Form body of an OAuth 2 password grant, sent url-encoded by FormUrlEncodedContent.
            var keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("grant_type", "password"));
            keyValues.Add(new KeyValuePair<string, string>("username", username));
            keyValues.Add(new KeyValuePair<string, string>("password", password));
            // A new HttpClient per call, disposed at the end of the using block. Nothing is reused
            // between requests.
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseUri);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
                httpClient.Timeout = new TimeSpan(0, 0, 60);
                FormUrlEncodedContent content = new FormUrlEncodedContent(keyValues);
                try
                {
                    // The leading slash makes "/token" resolve from the root of BaseUri, so any
                    // path segment in BaseUri is replaced rather than extended.
                    using (HttpResponseMessage response = await httpClient.PostAsync(new Uri("/token", UriKind.Relative), content))
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            var responseValue = await response.Content.ReadAsStringAsync();
                            JObject resultObject = JObject.Parse(responseValue);
                            // Existing settings are updated in place so their other fields
                            // survive; a fresh Settings is made only when none are stored yet.
                            Settings settings = DatabaseManager.GetSettings();
                            if (settings == null)
                            {
                                settings = new Settings();
                            }
                            // A response missing any of these three keys throws here, and the
                            // catch below turns that into false with nothing saved.
                            settings.AccessToken = resultObject["access_token"].ToString();
                            settings.RefresshToken = resultObject["refresh_token"].ToString();
                            settings.TokenExpirendSecs = (int)resultObject["expires_in"];
                            // Converts now to whole seconds since ParentMinDate in local time. For
                            // example, 90061.7 s elapsed is stored as 90061 because the cast drops
                            // the fraction.
                            long tickLongValue = DateTime.Now.Ticks - ParentMinDate.Ticks;
                            TimeSpan timeSpan = new TimeSpan(tickLongValue);
                            tickLongValue = (long)timeSpan.TotalSeconds;
                            settings.LastAcessTickSecs = tickLongValue;

                            DatabaseManager.SaveSettings(settings);
                            AccessToken = settings.AccessToken;

                            return true;
                        }
                        else
                        {
                            // Any non-200 status, including other 2xx codes, counts as failure and
                            // leaves the stored settings and AccessToken untouched.
                            return false;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // The exception is caught and its message read but not reported, so callers
                    // only see false.
                    var exMessage = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Refreshes the token if expired.
        /// </summary>
        /// <returns>The token if expired.</returns>
        public Task<bool> RefreshTokenIfExpired()
        {
            // Assumes stored settings exist. The result is either the refresh task or an already
            // completed true.
            Settings settings = DatabaseManager.GetSettings();
            long tickLongValue = DateTime.Now.Ticks - ParentMinDate.Ticks;
            TimeSpan timeSpan = new TimeSpan(tickLongValue);
            tickLongValue = (long)timeSpan.TotalSeconds;
            // Refreshes a day early: 86400 seconds are taken off the token lifetime. Example:
            // TokenExpirendSecs 100000 and LastAcessTickSecs 1000 give a threshold of 13600, so at
            // second 14600 the elapsed 13600 meets it and a refresh starts. At second 14599 the
            // stored token is kept.
            if (tickLongValue - settings.LastAcessTickSecs >= settings.TokenExpirendSecs - 86400)
            {
                // Hands back the refresh task directly, so the caller's result is RefreshToken's
                // true or false.
                return RefreshToken(settings.RefresshToken);
            }
            else
            {
                AccessToken = settings.AccessToken;
            }
            // The method is not async, so an already completed task is built by hand to return
            // true on the path that needs no network call.
            var tcs = new TaskCompletionSource<bool>();
            tcs.SetResult(true);

            return tcs.Task;
        }

        /// <summary>
        /// Check whether token issued has expired.
        /// </summary>
        /// <returns><c>true</c>, if token expired was ised, <c>false</c> otherwise.</returns>
        public bool IsTokenExpired()
        {
            // Unlike RefreshTokenIfExpired, this never contacts the server; it only compares
            // stored values.
            Settings settings = DatabaseManager.GetSettings();
            long tickLongValue = DateTime.Now.Ticks - ParentMinDate.Ticks;
            TimeSpan timeSpan = new TimeSpan(tickLongValue);
            tickLongValue = (long)timeSpan.TotalSeconds;
            // Uses the full lifetime with no one-day margin. With TokenExpirendSecs 100000 and
            // LastAcessTickSecs 1000, the token counts as expired from second 101000.
            if (tickLongValue - settings.LastAcessTickSecs >= settings.TokenExpirendSecs)
            {
                return true;
            }
            else
            {
                // Loading the token into AccessToken here means a simple expiry check also primes
                // the instance for later requests.
                AccessToken = settings.AccessToken;
            }

            return false;
        }

        /// <summary>
        /// Refreshes the token.
        /// </summary>
        /// <returns>The token.</returns>
        /// <param name="refreshToken">Refresh token.</param>
        public async Task<bool> RefreshToken(string refreshToken)
        {

            // OAuth 2 refresh_token grant. Apart from this body, the request and the saving of the
            // reply match GetToken step for step.
            var keyValues = new List<KeyValuePair<string, string>>();
            keyValues.Add(new KeyValuePair<string, string>("grant_type", "refresh_token"));
            keyValues.Add(new KeyValuePair<string, string>("refresh_token", refreshToken));
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseUri);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/x-www-form-urlencoded"));
                httpClient.Timeout = new TimeSpan(0, 0, 60);
                FormUrlEncodedContent content = new FormUrlEncodedContent(keyValues);
                try
                {
                    using (HttpResponseMessage response = await httpClient.PostAsync(new Uri("/token", UriKind.Relative), content))
                    {
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            var responseValue = await response.Content.ReadAsStringAsync();
                            JObject resultObject = JObject.Parse(responseValue);
                            Settings settings = DatabaseManager.GetSettings();
                            if (settings == null)
                            {
                                settings = new Settings();
                            }
                            settings.AccessToken = resultObject["access_token"].ToString();
                            // The server's new refresh token replaces the old one, so the next
                            // refresh must use this value.
                            settings.RefresshToken = resultObject["refresh_token"].ToString();
                            settings.TokenExpirendSecs = (int)resultObject["expires_in"];
                            long tickLongValue = DateTime.Now.Ticks - ParentMinDate.Ticks;
                            TimeSpan timeSpan = new TimeSpan(tickLongValue);
                            tickLongValue = (long)timeSpan.TotalSeconds;
                            settings.LastAcessTickSecs = tickLongValue;

                            DatabaseManager.SaveSettings(settings);
                            AccessToken = settings.AccessToken;

                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                catch (Exception ex)
                {
                    var exMessage = ex.Message;
                    return false;
                }
            }
        }

        /// <summary>
        /// Perform get operation with the request url
        /// </summary>
        /// <returns>The get.</returns>
        /// <param name="request">Request url.</param>
        public async Task<Dictionary<string, object>> CallGet(string request)
        {

            // Exactly one of "data" (the raw body string) or "error" ends up set. Callers parse
            // the JSON themselves.
            Dictionary<string, object> resultDict = new Dictionary<string, object>();
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseUri);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                // The Authorization header is added only for a non-empty token; otherwise the
                // request goes out unauthenticated.
                if (AccessToken != null && AccessToken.Length > 0)
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", "bearer " + AccessToken);
                }
                httpClient.Timeout = new TimeSpan(0, 0, 60);
                try
                {
                    using (HttpResponseMessage response = await httpClient.GetAsync(request))
                    {
                        // Recorded for any response received, success or not, so callers can read
                        // the code after an error. On an exception it keeps the value from the
                        // previous call.
                        statusCode = response.StatusCode;
                        if (response.IsSuccessStatusCode)
                        {
                            string result = await response.Content.ReadAsStringAsync();
                            resultDict["data"] = result;
                        }
                        else
                        {
                            // Example error text: "NotFound Not Found", the enum name followed by
                            // the server's reason phrase.
                            resultDict["error"] = string.Format("{0} {1}", response.StatusCode, response.ReasonPhrase);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Network failures, timeouts and invalid request URIs all end up here as plain
                    // message text under "error".
                    resultDict["error"] = ex.Message;
                }
            }

            return resultDict;
        }

        /// <summary>
        /// Perform POST operation
        /// </summary>
        /// <returns>The post.</returns>
        /// <param name="request">Request uri.</param>
        /// <param name="parameters">Parameters (row of data).</param>
        public async Task<Dictionary<string, object>> CallPost(string request, string parameters)
        {
            // Passing "POST" routes through the shared HttpWebRequest path in CallRequest, which
            // writes parameters as the JSON body.
            return await CallRequest(request, "POST", parameters);
        }

        /// <summary>
        /// Perform Get operation
        /// </summary>
        /// <returns>The get.</returns>
        /// <param name="request">Request uri.</param>
        /// <param name="parameters">Parameters (row of data).</param>
        public async Task<Dictionary<string, object>> CallGet(string request, string parameters)
        {
            // Same shared path with "GET". A non-blank parameters string is still written as a
            // request body.
            return await CallRequest(request, "GET", parameters);
        }

        /// <summary>
        /// Calls the post for image
        /// </summary>
        /// <returns>The post.</returns>
        /// <param name="request">Request.</param>
        /// <param name="jsonValue">Json value.</param>
        /// <param name="medias">List of medias.</param>
        public async Task<Dictionary<string, object>> CallPost(string request, string jsonValue, Media[] medias)
        {
            // Unlike the HttpClient methods, the full URI is built here because HttpWebRequest has
            // no base address.
            Uri uri = new Uri(new Uri(BaseUri), request);
            // Boundary text is eight dashes followed by the current tick count in hex (255 ticks
            // would give "ff"). The same string must appear in the header and the multipart
            // content.
            string boundary = "--------" + DateTime.Now.Ticks.ToString("x");
            Dictionary<string, object> result = new Dictionary<string, object>();

            try
            {
                HttpWebRequest httpRequest = System.Net.WebRequest.Create(uri) as HttpWebRequest;
                httpRequest.Method = "POST";
                // This header boundary matches the one given to MultipartFormDataContent below. If
                // the two differed, the server could not split the parts.
                httpRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                httpRequest.Headers["Authorization"] = "bearer " + AccessToken;

                // The request stream is opened first. The whole multipart body is then copied into
                // it, and it is closed to complete the body, before the response is requested.
                var stream = await httpRequest.GetRequestStreamAsync();
                var mediaManager = DependencyService.Get<IMediaManager>(DependencyFetchTarget.GlobalInstance);
                using (var content = new MultipartFormDataContent(boundary))
                {
                    var jsonContent = new StringContent(jsonValue, Encoding.UTF8, "application/json");

                    // The JSON payload is always the first part, named "jsonContent" with file
                    // name "jsonContent.json".
                    content.Add(jsonContent, "jsonContent", "jsonContent.json");

                    if (medias != null)
                    {
                        foreach (var media in medias)
                        {
                            // Media supplies its own part, headers included. Each media is
                            // followed by its thumbnail, so parts arrive in media, thumbnail
                            // pairs.
                            var resourceContentMedia = media.GetStreamContent();
                            content.Add(resourceContentMedia);
                            string mediafilePath = media.GetFullPath();
                            string mediaThumbnailFile = media.ThumbnailFile;
                            var thumbnailsFullPath = media.GetThumbsPath();
                            // Thumbnail bytes come from the platform media manager and are wrapped
                            // in memory, so the whole thumbnail is held at once.
                            var resourceContentMediaThumb = new StreamContent(new MemoryStream(mediaManager.GetThumbnail(thumbnailsFullPath)));
                            
                            resourceContentMediaThumb.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                            // Part name and file name both come from ThumbnailFile. For example,
                            // "clip1.jpg" gives name "clip1" and file name "clip1.jpg".
                            resourceContentMediaThumb.Headers.ContentDisposition.Name = Path.GetFileNameWithoutExtension(mediaThumbnailFile);
                            resourceContentMediaThumb.Headers.ContentDisposition.FileName = Path.GetFileName(mediaThumbnailFile);
                            resourceContentMediaThumb.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                            content.Add(resourceContentMediaThumb);
                        }
                    }
                    // All parts are serialized into the request stream, which must be closed
                    // before GetResponseAsync or the body is incomplete.
                    await content.CopyToAsync(stream);
                    stream.Close();
                }
                // HttpWebRequest throws for non-success statuses, so reaching this block means the
                // server accepted the upload. statusCode is not updated here.
                using (var response = (HttpWebResponse)await httpRequest.GetResponseAsync())
                {
                    using (Stream dataStream = response.GetResponseStream())
                    using (var reader = new StreamReader(dataStream))
                    {
                        result["data"] = reader.ReadToEnd();
                    }
                }

            }
            catch (System.Exception ex)
            {
                // A server error status reaches here as the exception message. The response body
                // is not read.
                result["error"] = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Calls the put.
        /// </summary>
        /// <returns>The put.</returns>
        /// <param name="request">Request.</param>
        /// <param name="parameters">Parameters.</param>
        public async Task<string> CallPut(string request, string parameters)
        {
            // Returns a string, not a dictionary. Errors are encoded as small JSON objects, except
            // for exceptions.
            using (var httpClient = new HttpClient())
            {
                httpClient.BaseAddress = new Uri(BaseUri);
                httpClient.DefaultRequestHeaders.Accept.Clear();
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                if (AccessToken != null && AccessToken.Length > 0)
                {
                    httpClient.DefaultRequestHeaders.Add("Authorization", "bearer " + AccessToken);
                }
                httpClient.Timeout = new TimeSpan(0, 0, 60);
                // parameters is sent unchanged as the UTF-8 JSON body.
                var content = new StringContent(parameters, Encoding.UTF8, "application/json");
                HttpResponseMessage response = null;
                try
                {
                    response = await httpClient.PutAsync(new Uri(request, UriKind.Relative), content);
                    statusCode = response.StatusCode;
                    // Only 200 returns the server body. Other success codes such as 204 fall to
                    // the generic error shape.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return await response.Content.ReadAsStringAsync();
                    }
                    else if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // A 404 gets a fixed description, so callers see the same text whatever
                        // the server sent.
                        return "{\"ErrorCode\": 404, \"ErrorDescription\": \"Registration service unavailable.\"}";
                    }
                    else
                    {
                        // Doubled braces are escapes for string.Format. A 500 produces
                        // {"ErrorCode": 500, "ErrorDescription": ""}.
                        return string.Format("{{\"ErrorCode\": {0}, \"ErrorDescription\": \"\"}}", (int)response.StatusCode);
                    }
                }
                catch (Exception ex)
                {
                    // Here the raw exception message is returned rather than JSON, so callers
                    // parsing the result must allow for that.
                    return ex.Message;
                }
            }
        }

        /// <summary>
        /// Perform call with various types
        /// </summary>
        /// <returns>The request.</returns>
        /// <param name="request">Request url.</param>
        /// <param name="method">GET/POST/DELETE methods.</param>
        /// <param name="parameters">Parameters (one row).</param>
        private async Task<Dictionary<string, object>> CallRequest(string request, string method, string parameters)
        {
            // Shared by CallPost and the two-argument CallGet. The method string is passed
            // straight to HttpWebRequest.
            Uri uri = new Uri(new Uri(BaseUri), request);
            string result = "";
            string exMessage = "";
            Dictionary<string, object> resultDict = new Dictionary<string, object>();
            try
            {
                HttpWebRequest httpRequest = System.Net.WebRequest.Create(uri) as HttpWebRequest;
                // ContentType and the bearer header are set on every call, even when there is no
                // body.
                httpRequest.Method = method;
                httpRequest.ContentType = "application/json";
                httpRequest.Headers["Authorization"] = "bearer " + AccessToken;
                // The body is written only for non-blank parameters. Disposing the writer closes
                // the request stream, which must happen before the response is requested.
                if (!String.IsNullOrWhiteSpace(parameters))
                {
                    using (var streamWriter = new StreamWriter(await httpRequest.GetRequestStreamAsync()))
                    {
                        streamWriter.Write(parameters);
                    }
                }
                // A non-success status throws a WebException and jumps to the catch, so statusCode
                // is set here only for successful responses.
                using (var response = (HttpWebResponse)await httpRequest.GetResponseAsync())
                {
                    statusCode = response.StatusCode;
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        result = streamReader.ReadToEnd();
                        // An empty success body adds no key, so the dictionary can come back with
                        // neither "data" nor "error".
                        if (!string.IsNullOrEmpty(result))
                        {
                            resultDict["data"] = result;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // The message is stored only when it is non-empty, which is another way an empty
                // dictionary can result.
                exMessage = ex.Message;
                if (!string.IsNullOrEmpty(exMessage))
                {
                    resultDict["error"] = exMessage;
                }
            }

            return resultDict;
        }

        /// <summary>
        /// Same request building as CallRequest, but the raw HttpWebResponse is handed back. The
        /// caller must dispose it and read its stream.
        /// </summary>
        public async Task<HttpWebResponse> SendRequest(string request, string method, string parameters)
        {
            Uri uri = new Uri(new Uri(BaseUri), request);
            Dictionary<string, object> resultDict = new Dictionary<string, object>();
            try
            {
                HttpWebRequest httpRequest = System.Net.WebRequest.Create(uri) as HttpWebRequest;
                httpRequest.Method = method;
                httpRequest.ContentType = "application/json";
                httpRequest.Headers["Authorization"] = "bearer " + AccessToken;
                if (!String.IsNullOrWhiteSpace(parameters))
                {
                    using (var streamWriter = new StreamWriter(await httpRequest.GetRequestStreamAsync()))
                    {
                        streamWriter.Write(parameters);
                    }
                }
                // A failed status throws instead of returning, so a non-null result always comes
                // from a successful exchange.
                HttpWebResponse response = await httpRequest.GetResponseAsync() as HttpWebResponse;
                return response;
            }
            catch (System.Exception ex)
            {
                var exMessage = ex.Message;


            }

            // Any exception, including error statuses, gives null. No details reach the caller.
            return null;
        }

        /// <summary>
        /// Registers this device for push notifications with one tag per parent, pupil branch pair.
        /// Nothing happens without both a device notification token and a stored UserGUID.
        /// </summary>
        public async Task SubscribeForNotification()
        {
            var mediaImpl = DependencyService.Get<IMediaManager>();
            // Assumes settings exist. Both conditions must be non-blank before any tags are built.
            if (!String.IsNullOrWhiteSpace(mediaImpl.GetTokenForNotification()) && !String.IsNullOrWhiteSpace(DatabaseManager.GetSettings().UserGUID))
            {
                var parentPupils = DatabaseManager.GetAllParentPupils();
                List<string> tags = new List<string>();
                foreach (var parentPupil in parentPupils)
                {
                    var pupil = DatabaseManager.GetPupilByPupilID(parentPupil.PupilID);
                    // Tag format is "user_" + BranchID + "_" + UserID in upper case. For example,
                    // BranchID 7 and UserID "ab12" give "user_7_AB12".
                    string tag = "user_" + pupil.BranchID.ToString() + "_" + parentPupil.UserID.ToUpperInvariant();
                    // Two pupils in the same branch under the same user would produce the same
                    // tag, so duplicates are skipped and each tag is sent once.
                    if (!tags.Contains(tag))
                    {
                        tags.Add(tag);
                    }
                }
                // The whole tag set is passed in one call. If no parent pupils are stored, an
                // empty array is sent.
                await mediaImpl.SubscribeForNotifications(tags.ToArray());
            }
        }


        /// <summary>
        /// Perform a post action to the server by sending parameters with list of medias.
        /// </summary>
        /// <returns>The post async.</returns>
        /// <param name="request">Request uri.</param>
        /// <param name="jsonValue">Json value.</param>
        /// <param name="medias">List of medias.</param>
        public async Task<Dictionary<string, object>> CallPostNew(string request, string jsonValue, Media[] medias)
        {
            // Builds the same multipart layout as the HttpWebRequest CallPost, but sends it with
            // HttpClient and returns only the status.
            Uri uri = new Uri(new Uri(BaseUri), request);
            string boundary = "--------" + DateTime.Now.Ticks.ToString("x");
            Dictionary<string, object> result = new Dictionary<string, object>();

            try
            {
                using (var httpClient = new HttpClient())
                {
                    HttpRequestMessage message = new HttpRequestMessage(HttpMethod.Post, uri);
                    httpClient.BaseAddress = new Uri(BaseUri);
                    httpClient.DefaultRequestHeaders.Accept.Clear();
                    httpClient.DefaultRequestHeaders.Add("Authorization", "bearer " + AccessToken);
                    // A one-hour timeout, against 60 seconds elsewhere, allows large media uploads
                    // to finish.
                    httpClient.Timeout = new TimeSpan(1, 0, 0);

                    var mediaManager = DependencyService.Get<IMediaManager>(DependencyFetchTarget.GlobalInstance);

                    using (var content = new MultipartFormDataContent(boundary))
                    {
                        var jsonContent = new StringContent(jsonValue, Encoding.UTF8, "application/json");
                        // The JSON part comes first under the same name and file name as in
                        // CallPost, so the server sees identical part layouts from both methods.
                        content.Add(jsonContent, "jsonContent", "jsonContent.json");

                        if (medias != null)
                        {
                            foreach (var media in medias)
                            {
                                var resourceContentMedia = media.GetStreamContent();
                                content.Add(resourceContentMedia);
                                string mediafilePath = media.GetFullPath();
                                string mediaThumbnailFile = media.ThumbnailFile;
                                var thumbnailsFullPath = media.GetThumbsPath();
                                var resourceContentMediaThumb = new StreamContent(new MemoryStream(mediaManager.GetThumbnail(thumbnailsFullPath)));

                                resourceContentMediaThumb.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data");
                                resourceContentMediaThumb.Headers.ContentDisposition.Name = Path.GetFileNameWithoutExtension(mediaThumbnailFile);
                                resourceContentMediaThumb.Headers.ContentDisposition.FileName = Path.GetFileName(mediaThumbnailFile);
                                // The thumbnail is a JPEG whatever the media kind. If none of the
                                // three flags is set, it carries no content type.
                                if(media.IsAudio)
                                {
                                    resourceContentMediaThumb.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                                }
                                else if(media.IsPhoto)
                                {
                                    resourceContentMediaThumb.Headers.ContentType = new MediaTypeHeaderValue("image/jpg");
                                }
                                else if(media.IsVideo)
                                {
                                    resourceContentMediaThumb.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                                }


                                content.Add(resourceContentMediaThumb);
                            }
                        }

                        // HttpClient does not throw for error statuses, so failed uploads still
                        // come back through "data" rather than "error".
                        using (var response = await httpClient.PostAsync(uri, content))
                        {
                            // Stores the HttpStatusCode value itself, not a body string, so
                            // callers must cast "data" differently than for the other methods.
                            result["data"] = response.StatusCode;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Only transport failures, timeouts and media read errors arrive here.
                result["error"] = ex.Message;
            }

            return result;
        }

    }
}
