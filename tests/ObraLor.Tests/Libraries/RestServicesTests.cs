/*
 * Tests three REST clients, LoginService, TranslationsService and ImageRecognitionService, against
 * local TestHttpServer instances that record each request's path, method and body. Each server
 * builds its JSON reply from the posted body, so an assertion can tell which field the client
 * sent. Servers that answer 500 or 404, a null URL, a malformed URL and a missing file all check
 * that the services return null instead of throwing. RecordingLogger keeps only exceptions so that
 * a test can count them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ObraLor.Tests.Support;
using RenraLin.ImageRecognition.Imagga.Services;
using RenraLin.ImageRecognition.Models;
using RenraLin.Logging.Abstractions;
using RenraLin.Login.Models;
using RenraLin.Login.Services;
using RenraLin.Translations.Services;
using Xunit;

namespace ObraLor.Tests.Libraries
{
    public class RestServicesTests
    {
        class RecordingLogger : ILoggingService
        {
            public List<Exception> Exceptions { get; } = new List<Exception>();
            public void LogException(Exception exception, IDictionary<string, string> properties = null) => Exceptions.Add(exception);
            public void LogEvent(string name, IDictionary<string, string> properties = null) { }
            public void LogEvent(string name, string param, string value) { }
        }

        [Fact]
        public async Task Login_PostsItemAndReadsResult_NullOnHttpError()
        {
            // Only the password "secret" is accepted; any other password gets status 200 with
            // Success false and an error text.
            using var server = new TestHttpServer((request, body) =>
                JObject.Parse(body).Value<string>("Password") == "secret"
                    ? (200, "{\"Success\":true,\"UserId\":\"u1\",\"TokenId\":\"t1\"}")
                    : (200, "{\"Success\":false,\"Error\":\"bad password\"}"));
            var logger = new RecordingLogger();
            var service = new LoginService(logger);

            var ok = await service.Login(server.Url, new LoginItem { Email = "a@b.c", Password = "secret", Provider = "p" }, "en");
            Assert.True(ok.Success);
            Assert.Equal("u1", ok.UserId);
            // The language argument travels in the query string as "lang=en", while the
            // credentials go in the JSON body.
            Assert.Contains("lang=en", server.Requests[0].Path);
            Assert.Equal("a@b.c", JObject.Parse(server.Requests[0].Body).Value<string>("Email"));

            var refused = await service.Login(server.Url, new LoginItem { Email = "a@b.c", Password = "wrong" });
            // A refused login still returns the parsed result, carrying the server's error text.
            Assert.False(refused.Success);
            Assert.Equal("bad password", refused.Error);
            // Exactly one exception is logged across both calls, and it comes from the refused
            // login.
            Assert.Single(logger.Exceptions);

            using var failing = new TestHttpServer((r, b) => (500, ""));
            Assert.Null(await service.Login(failing.Url, new LoginItem()));
            // A null URL also returns null.
            Assert.Null(await service.Login(null, new LoginItem()));
        }

        [Fact]
        public async Task Translate_ReturnsText_NullOnHttpErrorOrBadUrl()
        {
            using var server = new TestHttpServer((request, body) =>
                (200, $"{{\"Success\":true,\"TranslatedText\":\"{JObject.Parse(body).Value<string>("InputText").ToUpperInvariant()}\"}}"));
            var service = new TranslationsService(new RecordingLogger());

            var result = await service.Translate(server.Url, "glass", "es", 5000);
            Assert.Equal("GLASS", result.TranslatedText);
            // The target language is sent in the body's "To" field.
            Assert.Equal("es", JObject.Parse(server.Requests[0].Body).Value<string>("To"));

            using var failing = new TestHttpServer((r, b) => (404, ""));
            Assert.Null(await service.Translate(failing.Url, "glass", "es", null));
            // A string that is not a URL gives null as well.
            Assert.Null(await service.Translate("not a url", "glass", "es", null));
        }

        [Fact]
        public async Task ImageRecognition_UploadsPicture_ThenSendsCorrection()
        {
            // A POST is answered with two categories; any other method, such as the PUT from
            // SaveResult, echoes the posted Correction.
            using var server = new TestHttpServer((request, body) => request.HttpMethod == "POST"
                ? (200, "{\"Success\":true,\"Categories\":[{\"Id\":\"paper\",\"Confidence\":40},{\"Id\":\"glass\",\"Confidence\":90}]}")
                : (200, "{\"Success\":true,\"Correction\":\"" + JObject.Parse(body).Value<string>("Correction") + "\"}"));
            var service = new ImageRecognitionService(new RecordingLogger());
            var picture = Path.GetTempFileName();
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });

            var result = await service.GetResult(picture, "imagga", server.Url, "token");
            // The highest Confidence wins, 90 over 40, so "glass" is picked even though "paper"
            // comes first in the reply.
            Assert.Equal("glass", result.GetMostConfidentCategory().Id);
            // The file's bytes are kept on the result's item.
            Assert.Equal(new byte[] { 1, 2, 3 }, result.ImageRecognitionItem.Image);
            // The upload body carries only the file name, not the full temporary path.
            Assert.Equal(Path.GetFileName(picture), JObject.Parse(server.Requests[0].Body).Value<string>("ImageName"));

            result.Correction = "paper";
            var saved = await service.SaveResult(result, server.Url);
            // Saving a correction uses PUT, and the returned result carries the echoed correction.
            Assert.Equal("PUT", server.Requests[1].Method);
            Assert.Equal("paper", saved.Correction);

            // An empty result is expected to give null when saved.
            Assert.Null(await service.SaveResult(new ImageRecognitionResult(), server.Url));
            using var failing = new TestHttpServer((r, b) => (500, ""));
            Assert.Null(await service.GetResult(picture, "imagga", failing.Url, null));
            // A picture path that does not exist also gives null.
            Assert.Null(await service.GetResult(picture + ".missing", "imagga", server.Url, null));
        }
    }
}
