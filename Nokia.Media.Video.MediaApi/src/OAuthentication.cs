using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Nokia.Media.Video.MediaApi
{
    /// <summary>
    /// Helper class for OAuth
    /// </summary>
    public class OAuthentication
    {
        private static readonly Random Random = new Random();
        private static readonly string[] UriRfc3986CharsToEscape = new[] { "!", "*", "'", "(", ")" };
        private static readonly char[] HexUpperChars = new[]
            {
                '0', '1', '2', '3', '4', '5', '6', '7',
                '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
            };

        private const string OAuthVersion = "1.0";
        private const string Hmacsha1SignatureType = "HMAC-SHA1";

        private const string OAuthKeyPrefix = "oauth_";
        private const string OAuthRealmKey = "realm";
        private const string OAuthConsumerKeyKey = "oauth_consumer_key";
        private const string OAuthVersionKey = "oauth_version";
        private const string OAuthSignatureMethodKey = "oauth_signature_method";
        private const string OAuthSignatureKey = "oauth_signature";
        private const string OAuthTimestampKey = "oauth_timestamp";
        private const string OAuthNonceKey = "oauth_nonce";
        private const string OAuthTokenKey = "oauth_token";
        private const string OAuthTokenSecretKey = "oauth_token_secret";
        private const string OAuthVerifierKey = "oauth_verifier";

        private const string OAuthPostBodyKey = "post_body";

        /// <summary>
        /// Return the OAuth signature for a request with parameters.
        /// </summary>
        /// <param name="realmUriKey">The authentication Uri.</param>
        /// <param name="consumerKey">The consumer key.</param>
        /// <param name="consumerSecret">The consumer secret.</param>
        /// <param name="httpMethod">The request method.</param>
        /// <param name="normalizedUrl">The normalized Url.</param>
        /// <param name="queryString">The query string.</param>
        /// <param name="requestParameters">The parameters attached to the request, these will be added to the ones needed for OAuth.</param>
        /// <param name="secret">The user key.</param>
        /// <returns>An OAuth sign for the parameters expressed.</returns>
        private string GenerateSignature(string realmUriKey, string consumerKey, string consumerSecret, string httpMethod, string normalizedUrl, string queryString, IDictionary<string, string> requestParameters, string secret = null)
        {
            // These assignments write into the caller's dictionary, so the OAuth keys stay in it
            // after the call and are later read back to build the header.
            requestParameters[OAuthRealmKey] = realmUriKey;
            requestParameters[OAuthConsumerKeyKey] = consumerKey;
            requestParameters[OAuthVersionKey] = OAuthVersion;
            requestParameters[OAuthNonceKey] = GenerateNonce();
            requestParameters[OAuthTimestampKey] = GenerateTimeStamp();
            requestParameters[OAuthSignatureMethodKey] = Hmacsha1SignatureType;

            var signatureBase = GenerateSignatureBase(
                httpMethod,
                normalizedUrl,
                queryString,
                requestParameters);

            var algorithm = new HMACSHA1();
            // The key is the encoded consumer secret, an ampersand, then the encoded user secret;
            // with no secret it ends in a bare ampersand, e.g. "abc&".
            var key = string.Format("{0}&{1}",
                                    UrlEncode(consumerSecret),
                                    string.IsNullOrEmpty(secret) ? string.Empty : UrlEncode(secret));

            algorithm.Key = Encoding.UTF8.GetBytes(key);

            var signature = ComputeHash(signatureBase, algorithm);
            // Clears the key material held by the algorithm once the hash is taken.
            algorithm.Clear();

            return signature;
        }

        /// <summary>
        /// Return a nonce OAuth data.
        /// </summary>
        /// <returns>The nonce.</returns>
        public static string GenerateNonce()
        {
            // Upper bound is exclusive, so nonces range from 123456 to 9999998 and two requests in
            // the same second can repeat one.
            return Random.Next(123456, 9999999).ToString();
        }

        /// <summary>
        /// Return a current time stamp as OAuth data.
        /// </summary>
        /// <returns>The time stamp.</returns>
        public static string GenerateTimeStamp()
        {
            // Default implementation of UNIX time of the current UTC time
            var ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Whole seconds since the Unix epoch in UTC, rounded to the nearest second by
            // Convert.ToInt64.
            return Convert.ToInt64(ts.TotalSeconds).ToString();
        }


        /// <summary>
        /// Return a base string for OAuth sign generation.
        /// </summary>
        /// <param name="httpMethod">The request method.</param>
        /// <param name="normalizedUrl">The normalized Url.</param>
        /// <param name="queryString">The queryString, that will be added to the ones found in the Url.</param>
        /// <param name="requestParameters">The parameters that have went into the request.</param>
        /// <returns>OAuth sign base.</returns>
        public static string GenerateSignatureBase(string httpMethod, string normalizedUrl, string queryString, IDictionary<string, string> requestParameters)
        {
            // Query pairs are taken as they appear in the URL, without decoding or re-encoding
            // them.
            var parameters = new List<KeyValuePair<string, string>>(GetQueryParameters(queryString));
            // Each lookup throws KeyNotFoundException if the key is absent, so the OAuth keys must
            // be set before this call.
            parameters.Add(new KeyValuePair<string, string>(OAuthVersionKey, requestParameters[OAuthVersionKey]));
            parameters.Add(new KeyValuePair<string, string>(OAuthNonceKey, requestParameters[OAuthNonceKey]));
            parameters.Add(new KeyValuePair<string, string>(OAuthTimestampKey, requestParameters[OAuthTimestampKey]));
            parameters.Add(new KeyValuePair<string, string>(OAuthSignatureMethodKey, requestParameters[OAuthSignatureMethodKey]));
            parameters.Add(new KeyValuePair<string, string>(OAuthConsumerKeyKey, requestParameters[OAuthConsumerKeyKey]));

            if (requestParameters.ContainsKey(OAuthVerifierKey))
            {
                parameters.Add(new KeyValuePair<string, string>(OAuthVerifierKey, requestParameters[OAuthVerifierKey]));
            }

            if (requestParameters.ContainsKey(OAuthTokenKey))
            {
                parameters.Add(new KeyValuePair<string, string>(OAuthTokenKey, requestParameters[OAuthTokenKey]));
            }

            // Sorted by key, then by value for duplicate keys, in byte (ordinal) order as OAuth
            // requires.
            parameters.Sort(delegate(KeyValuePair<string, string> kvp1, KeyValuePair<string, string> kvp2)
            {
                return kvp1.Key == kvp2.Key ? string.CompareOrdinal(kvp1.Value, kvp2.Value) : string.CompareOrdinal(kvp1.Key, kvp2.Key);
            });

            var normalizedRequestParameters = BuildParameterString(parameters);

            // If a post_body is found, get it added as request parameter
            if (requestParameters.ContainsKey(OAuthPostBodyKey))
            {
                // The post body is appended after sorting, so it is not part of the sorted order.
                normalizedRequestParameters += "&" + requestParameters[OAuthPostBodyKey];
            }

            var signatureBase = new StringBuilder();
            // The method is used as given, so its case must match what the server expects.
            signatureBase.AppendFormat("{0}&", httpMethod);
            signatureBase.AppendFormat("{0}&", UrlEncode(normalizedUrl));
            signatureBase.AppendFormat("{0}", UrlEncode(normalizedRequestParameters));

            return signatureBase.ToString();
        }

        /// <summary>
        /// Parse the query string parameters, if there have been a query string.
        /// </summary>
        /// <param name="queryString">The query string, eg. "p1=abc&p2=abc&p3=abc".</param>
        /// <returns>An enumerable list of key/value pairs.</returns>
        private static IEnumerable<KeyValuePair<string, string>> GetQueryParameters(string queryString)
        {
            var kvps = new List<KeyValuePair<string, string>>();
            // Null or empty input yields an empty list.
            if (string.IsNullOrEmpty(queryString)) return kvps;
            // Trims leading and trailing question marks, as Uri.Query includes the leading one.
            queryString = queryString.Trim(new char[] { '?' });

            var tokens = queryString.Split(new[] { '&' });
            
            // Tokens without exactly one '=' are dropped, e.g. "a" or "a=b=c", and so are not
            // signed.
            return tokens.Select(pair => new {pair, bits = pair.Split(new[] {'='})}).Where(e => e.bits.Length == 2).Select(e => new KeyValuePair<string, string>(e.bits[0], e.bits[1])).ToArray();
        }

        /// <summary>
        /// Builds a string with key/value pairs in the format "key=value" between instances with '&amp;' character.
        /// </summary>
        /// <param name="parameters">The parameters to iterate into the string.</param>
        /// <returns>Joined string.</returns>
        private static string BuildParameterString(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var sb = new StringBuilder();

            foreach (var kvp in parameters)
            {
                if (sb.Length > 0)
                {
                    sb.Append('&');
                }

                sb.AppendFormat("{0}={1}", kvp.Key, kvp.Value);
            }

            return sb.ToString();
        }


        /// <summary>
        /// Encodes a string for URL escaping using RFC3986 guidelines. Uses Uri.EscapeDataString and then fixes exceptions.
        /// </summary>
        /// <param name="value">The original string.</param>
        /// <returns>The RFC3986 UrlEncoded string.</returns>
        /// <remarks>see http://msdn.microsoft.com/en-us/library/system.uri.escapedatastring.aspx</remarks>
        public static string UrlEncode(string value)
        {
            // Uri.EscapeDataString leaves these characters unescaped here, so they are replaced
            // with percent codes afterwards.
            var result = new StringBuilder(Uri.EscapeDataString(value));
            foreach (var u in UriRfc3986CharsToEscape)
            {
                result.Replace(u, HexEscape(u[0]));
            }
            return result.ToString();
        }


        /// <summary>
        /// Convert a plain character into an escaped Hex value
        /// </summary>
        /// <param name="character">The character to convert.</param>
        /// <returns>A string fragment with the Hex notation of the character.</returns>
        /// <remarks>See: http://msdn.microsoft.com/en-us/library/kx5b1hz0(VS.80).aspx</remarks>
        public static string HexEscape(char character)
        {
            var escaped = new char[3];
            var pos = 0;
            EscapeAsciiChar(character, escaped, ref pos);
            return new string(escaped);
        }

        /// <summary>
        /// Converts a character into a Hex value that can be attached to an URL.
        /// </summary>
        /// <param name="ch">The char to convert.</param>
        /// <param name="to">The array to save data in.</param>
        /// <param name="pos">The starting position on the destination array.</param>
        private static void EscapeAsciiChar(char ch, char[] to, ref int pos)
        {
            to[pos++] = '%';
            // Only the low eight bits are encoded, so this holds for ASCII characters only; e.g.
            // '(' becomes "%28".
            to[pos++] = HexUpperChars[(ch & 240) >> 4];
            to[pos++] = HexUpperChars[ch & 15];
        }

        /// <summary>
        /// Compute the hash value for data.
        /// </summary>
        /// <param name="data">The data to hash.</param>
        /// <param name="hashAlgorithm">The algorithm to hash the data with.</param>
        /// <returns>A hashed string of data with the assigned algorithm.</returns>
        private static string ComputeHash(string data, HashAlgorithm hashAlgorithm)
        {
            var input = Encoding.UTF8.GetBytes(data);
            var hash = hashAlgorithm.ComputeHash(input);

            return Convert.ToBase64String(hash);
        }

        /// <summary>
        /// Generate an OAuth Authorization HTTP header.
        /// </summary>
        /// <param name="realmUriKey">The authentication Uri.</param>
        /// <param name="consumerKey">The consumer key.</param>
        /// <param name="consumerSecret">The consumer secret.</param>
        /// <param name="httpMethod">The request method.</param>
        /// <param name="requestUrl">The normalized Url.</param>
        /// <param name="requestParameters">The parameters attached to the request, these will be added to the ones needed for OAuth.</param>
        /// <returns>Authorization header.</returns>
        public string GenerateAuthorizationHeader(string realmUriKey, string consumerKey, string consumerSecret, string httpMethod, string requestUrl, IDictionary<string, string> requestParameters = null)
        {
            if (requestParameters == null)
            {
                requestParameters = new Dictionary<string, string>();
            }
            // Throws UriFormatException when requestUrl is not an absolute URI.
            Uri normalizeUrl = new Uri(requestUrl);
            string normalizedUrl = requestUrl;

            // Strip the query if there is any
            if (!string.IsNullOrEmpty(normalizeUrl.Query))
            {
                // Cuts the URL at the question mark that starts the query, leaving the base URL,
                // whether or not the query is written escaped.
                normalizedUrl = requestUrl.Substring(0, requestUrl.IndexOf('?'));
            }

            string secret = string.Empty;

            var signature = GenerateSignature(
                 realmUriKey,
                 consumerKey,
                 consumerSecret,
                 httpMethod,
                 normalizedUrl,
                 normalizeUrl.Query,
                 requestParameters, 
                 secret);

            // Need to url encode the signature
            requestParameters[OAuthSignatureKey] = UrlEncode(signature);

            // Request parameters are a generic list parameters that can include
            // both the OAuth parameters as well as the request parameters
            var requestParameterSb = new StringBuilder();
            foreach (var kvp in requestParameters)
            {
                // Only OAuth keys and keys starting with "realm" are emitted; other request
                // parameters are signed but left out of the header.
                if ((kvp.Key.StartsWith(OAuthKeyPrefix)) ||
                    (kvp.Key.StartsWith(OAuthRealmKey)))
                {
                    if (requestParameterSb.Length > 0)
                    {
                        requestParameterSb.Append(",");
                    }

                    // Header pairs follow the dictionary's enumeration order, which need not match
                    // the signing order.
                    requestParameterSb.Append(kvp.Key + "=\"" + kvp.Value + "\"");
                }
            }

            return "OAuth " + requestParameterSb;
        }
    }
}
