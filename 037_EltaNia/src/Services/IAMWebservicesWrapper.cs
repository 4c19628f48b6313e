/*
 * Requests an OAuth2 client-credentials token by posting a form-encoded grant to the configured
 * token endpoint and reading the JSON reply into a string dictionary. A per-instance semaphore
 * lets only one request run at a time, and any failure is logged and returns null.
 */
using BaseServices.Services;
using Common;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Net.Http;
using Applications.Core;
using WebServices.REST;

namespace EltaNia.Services
{
	internal class IAMWebservicesWrapper : WebServiceWrapper
	{
		// 🔒 One single instance only
		private readonly SemaphoreSlim _semaphore_lock = new SemaphoreSlim(1, 1);

		internal IAMWebservicesWrapper(IWebServiceConfiguration configuration) : base(Guid.Empty, configuration, new RestFulWebservice()) { }

		internal async System.Threading.Tasks.Task<Dictionary<string, string>> RequestClientCredAuthorizationToken()
		{
			Dictionary<string, string> _authToken = null;
			await _semaphore_lock.WaitAsync(); // 🚦 ensures only ONE instance at a time
			try
			{
                // If the configuration is not an Oauth2ClientCredentialWebServiceConfiguration,
                // these casts give null and the property reads throw, which the catch logs and
                // turns into a null result.
                var payLoad = new FormUrlEncodedContent(new Dictionary<string, string> {
                    { "grant_type", "client_credentials" }
                    , { "scope", (_webServiceConfiguration as Oauth2ClientCredentialWebServiceConfiguration).AuthScope }
                    , { "client_secret", (_webServiceConfiguration as Oauth2ClientCredentialWebServiceConfiguration).ClientSecret }
                    , { "client_id", (_webServiceConfiguration as Oauth2ClientCredentialWebServiceConfiguration).ClientId }
                });

                var cfg = _webServiceConfiguration as Oauth2ClientCredentialWebServiceConfiguration;
                // The two parts are joined with one slash, so "auth" and "oauth2/token" give
                // "auth/oauth2/token".
                var authenticatePath = cfg.TokenGenerationEndpoint + "/" + cfg.TokenEndpoint;

                var requestData = new WebServiceRequestData()
                {
                    EndPointURI = authenticatePath,
                    ExpectedResponseDataType = ResponseDataType.JSON,
                    MethodType = RequestMethod.POST,
                    HttpPayloadContent = payLoad
                };
                var response = await ((_webService as RestFulWebservice).ExecuteAPI(requestData, null));
                // A failed, empty or missing response leaves the token null rather than throwing.
                if (response != null && response.Success && response.Data != null)
                {
                    _authToken = JsonConvert.DeserializeObject<Dictionary<string, string>>(response.Data.OutputString);
                }

            }
			catch (Exception ex)
			{
				MsgLogger.Instance.Log(ex, LogLevel.Error);
			}
			finally
			{
				_semaphore_lock.Release(); // Release regardless of what happens
			}

			// The semaphore is already released here, so a caller waiting on it can proceed.
			return _authToken;
		}
	}
}
