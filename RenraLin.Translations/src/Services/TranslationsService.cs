/*
 * Posts the text and target language as JSON to a caller-supplied URL and returns the deserialized
 * TranslationResult. Any failure, including a null URL, an unsuccessful response or an exception,
 * returns null; errors other than timeouts go to the optional logger.
 */
using RenraLin.Logging.Abstractions;
using RenraLin.Translations.Abstractions;
using RenraLin.Translations.Models;
using RestSharp;
using System;
using System.Threading.Tasks;

namespace RenraLin.Translations.Services
{
    public class TranslationsService : ITranslationsService
    {
        private readonly ILoggingService _loggingService;

        public TranslationsService(ILoggingService loggingService)
        {
            _loggingService = loggingService;
        }

        public async Task<TranslationResult> Translate(string requestUrl, string inputText, string to, int? timeout)
        {
            try
            {
                // No client can be built without a URL.
                if (requestUrl == null)
                {
                    return null;
                }

                var client = new RestClient(requestUrl);
                var request = new RestRequest(Method.POST);
                request.AddJsonBody(new TranslationItem()
                {
                    InputText = inputText,
                    To = to,
                });

                // Null keeps RestSharp's default timeout.
                if (timeout != null)
                {
                    request.Timeout = timeout.Value;
                }

                var response = await client.ExecuteAsync<TranslationResult>(request);

                if (!response.IsSuccessful)
                {
                    // Timeouts are not logged, but they still yield null.
                    if (response.ResponseStatus != ResponseStatus.TimedOut)
                    {
                        _loggingService?.LogException(response.ErrorException, null);
                    }
                    return null;
                }

                // The body is returned as deserialized, so Success and Error reflect the
                // endpoint's own reply.
                return response.Data;
            }
            catch (Exception exception)
            {
                _loggingService?.LogException(exception, null);

                return null;
            }
        }
    }
}
