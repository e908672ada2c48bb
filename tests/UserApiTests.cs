/*
 * Runs the real API in-process through WebApplicationFactory against the in-memory MongoDB server
 * of StubServer, then drives the user endpoints over HTTP and checks status codes and JSON bodies.
 * One ApiFixture, and with it one database server and one factory, is shared by all tests in the
 * class. For that reason each test registers a fresh random email and stays independent of the
 * other tests' data. Helpers build requests under api/User, attach a Bearer token when one is
 * given, and parse every answer as JSON.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using MongoServer;
using ObsaVex.IService;
using ObsaVex.ViewModels;
using Xunit;

namespace ObsaVex.Tests
{
    /// <summary>
    /// The real program against the MongoDB stand-in, started on a free port
    /// </summary>
    public class ApiFixture
    {
        public ApiFixture()
        {
            // Port 0 lets the operating system choose a free port; the server reports the chosen
            // one through Port, which goes into the connection string that overrides DBSettings.
            var mongo = new StubServer(0);
            Factory = new WebApplicationFactory<Program>().WithWebHostBuilder(builder =>
                builder.UseSetting("DBSettings:ConnectionString", $"mongodb://127.0.0.1:{mongo.Port}"));
        }

        public WebApplicationFactory<Program> Factory { get; }
    }

    public class UserApiTests : IClassFixture<ApiFixture>
    {
        private readonly WebApplicationFactory<Program> _factory;
        private readonly HttpClient _client;

        public UserApiTests(ApiFixture fixture)
        {
            _factory = fixture.Factory;
            _client = _factory.CreateClient();
        }

        [Fact]
        public async Task Register_StoresUserWithoutPassword_AndRefusesTakenEmail()
        {
            string email = Email();
            // Path "" posts to api/User itself, which is Register.
            var (status, body) = await Send(HttpMethod.Post, "", new { FirstName = "Ada", Email = email, Password = "secret" });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(email, body.GetProperty("data").GetProperty("email").GetString());
            // JSON names are camelCase; the absence of passwordHash shows that the answer is a
            // UserModel without the hash.
            Assert.False(body.GetProperty("data").TryGetProperty("passwordHash", out _));

            (status, body) = await Send(HttpMethod.Post, "", new { FirstName = "Bob", Email = email, Password = "other" });
            // The same email a second time is refused with 422 and this exact message, even with
            // another name and password.
            Assert.Equal(HttpStatusCode.UnprocessableEntity, status);
            Assert.Equal("Record Already exists.", body.GetProperty("message").GetString());
        }

        [Fact]
        public async Task ListAndRead_ShowStoredUsers_AndNotFoundForUnknownId()
        {
            string email = Email();
            long id = await Register(email);
            string token = (await SignIn(email)).GetProperty("jwtToken").GetString()!;

            var (status, body) = await Send(HttpMethod.Get, "", token: token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Contains(body.GetProperty("data").EnumerateArray(), u => u.GetProperty("id").GetInt64() == id);

            (status, body) = await Send(HttpMethod.Get, $"/{id}", token: token);
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(email, body.GetProperty("data").GetProperty("email").GetString());

            (status, _) = await Send(HttpMethod.Get, "/999999", token: token);
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public async Task Update_KeepsIdAndPassword_AndNewPasswordSignsIn()
        {
            string email = Email();
            long id = await Register(email);
            string token = (await SignIn(email)).GetProperty("jwtToken").GetString()!;

            // The update body has no Password, yet the old password must still sign in afterwards,
            // so an update without a password keeps the stored hash.
            var (status, _) = await Send(HttpMethod.Put, $"/{id}", new { FirstName = "Grace", Email = email }, token);
            Assert.Equal(HttpStatusCode.OK, status);
            var (_, body) = await Send(HttpMethod.Get, $"/{id}", token: token);
            Assert.Equal("Grace", body.GetProperty("data").GetProperty("firstName").GetString());
            Assert.Equal(id, body.GetProperty("data").GetProperty("id").GetInt64());
            await SignIn(email);

            // A new password replaces the old one: "secret" now gets 401 and "changed" signs in.
            await Send(HttpMethod.Put, $"/{id}", new { FirstName = "Grace", Email = email, Password = "changed" }, token);
            (status, _) = await Send(HttpMethod.Post, "/SignIn", new { Email = email, Password = "secret" });
            Assert.Equal(HttpStatusCode.Unauthorized, status);
            await SignIn(email, "changed");
        }

        [Fact]
        public async Task Delete_RemovesUser()
        {
            string email = Email();
            long id = await Register(email);
            string token = (await SignIn(email)).GetProperty("jwtToken").GetString()!;

            var (status, _) = await Send(HttpMethod.Delete, $"/{id}", token: token);
            Assert.Equal(HttpStatusCode.OK, status);
            (status, _) = await Send(HttpMethod.Get, $"/{id}", token: token);
            Assert.Equal(HttpStatusCode.NotFound, status);
        }

        [Fact]
        public async Task SignIn_AnswersTokens_AndRefusesWrongPasswordAndEmptyField()
        {
            string email = Email();
            await Register(email);

            var data = await SignIn(email);
            Assert.Equal(email, data.GetProperty("user").GetProperty("email").GetString());
            Assert.False(string.IsNullOrEmpty(data.GetProperty("jwtToken").GetString()));
            Assert.False(string.IsNullOrEmpty(data.GetProperty("refreshToken").GetString()));

            var (status, _) = await Send(HttpMethod.Post, "/SignIn", new { Email = email, Password = "wrong" });
            Assert.Equal(HttpStatusCode.Unauthorized, status);
            (status, _) = await Send(HttpMethod.Post, "/SignIn", new { Email = email, Password = "" });
            // An empty password is expected to be refused with 400, unlike the 401 for a wrong
            // one.
            Assert.Equal(HttpStatusCode.BadRequest, status);
        }

        [Fact]
        public async Task RefreshToken_RotatesToken_AndRefusesReplacedOne()
        {
            string email = Email();
            await Register(email);
            string first = (await SignIn(email)).GetProperty("refreshToken").GetString()!;

            var (status, body) = await Send(HttpMethod.Post, "/RefreshToken", new { RefreshToken = first });
            Assert.Equal(HttpStatusCode.OK, status);
            Assert.Equal(email, body.GetProperty("data").GetProperty("user").GetProperty("email").GetString());
            string second = body.GetProperty("data").GetProperty("refreshToken").GetString()!;

            (status, body) = await Send(HttpMethod.Post, "/RefreshToken", new { RefreshToken = first });
            Assert.Equal(HttpStatusCode.BadRequest, status);
            Assert.Equal("Invalid token", body.GetProperty("message").GetString());
            (status, _) = await Send(HttpMethod.Post, "/RefreshToken", new { RefreshToken = second });
            Assert.Equal(HttpStatusCode.OK, status);
        }

        [Fact]
        public async Task BearerToken_IsRecognised_AndMissingOrTamperedOneIsRefused()
        {
            string email = Email();
            await Register(email);
            string token = (await SignIn(email)).GetProperty("jwtToken").GetString()!;
            // Swaps the sixth character from the end so that the token no longer validates: 'A'
            // becomes 'B' and anything else becomes 'A', e.g. an ending "Abcdef" turns into
            // "Bbcdef".
            string tampered = token[..^6] + (token[^6] == 'A' ? 'B' : 'A') + token[^5..];

            Assert.Equal(HttpStatusCode.OK, (await Send(HttpMethod.Get, "", token: token)).Status);
            // No header and a tampered token both leave CurrentUser null, so both are answered
            // with 401.
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "")).Status);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Send(HttpMethod.Get, "", token: tampered)).Status);
        }

        [Fact]
        public async Task GenericDelete_ArchivesOrRemoves_AndGetAllWithNoMatchIsNotFound()
        {
            long id = await Register(Email(), isActive: true);
            // IUserService is registered as scoped, so the generic methods are called on an
            // instance resolved from a scope created here, bypassing HTTP.
            using var scope = _factory.Services.CreateScope();
            var users = scope.ServiceProvider.GetRequiredService<IUserService>();

            Assert.Equal(HttpStatusCode.OK, (await users.Get<UserModel>(id)).StatusCode);
            // A plain Delete hides the user from Get (404), while GetAll filtered on its id still
            // finds it (200); only isPermanent: true makes GetAll answer 404 as well.
            Assert.Equal(HttpStatusCode.OK, (await users.Delete<UserModel>(id)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await users.Get<UserModel>(id)).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await users.GetAll<UserModel>(x => x.Id == id)).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await users.Delete<UserModel>(id, isPermanent: true)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await users.GetAll<UserModel>(x => x.Id == id)).StatusCode);
        }

        /// <summary>
        /// A GUID in N format, 32 hex digits without hyphens, makes each email unique within the
        /// shared database.
        /// </summary>
        private static string Email() => $"{Guid.NewGuid():N}@example.com";

        /// <summary>
        /// Registers with password "secret", the default of SignIn, and returns the new id read
        /// from data.id.
        /// </summary>
        private async Task<long> Register(string email, bool isActive = false)
        {
            var (status, body) = await Send(HttpMethod.Post, "", new { FirstName = "Ada", Email = email, Password = "secret", IsActive = isActive });
            Assert.Equal(HttpStatusCode.OK, status);
            return body.GetProperty("data").GetProperty("id").GetInt64();
        }

        private async Task<JsonElement> SignIn(string email, string password = "secret")
        {
            var (status, body) = await Send(HttpMethod.Post, "/SignIn", new { Email = email, Password = password });
            Assert.Equal(HttpStatusCode.OK, status);
            return body.GetProperty("data");
        }

        /// <summary>
        /// Sends to api/User plus path, with the body as JSON when given, and reads every response
        /// body as JSON whatever the status, returning it with the status as a tuple for callers to
        /// deconstruct.
        /// </summary>
        private async Task<(HttpStatusCode Status, JsonElement Body)> Send(HttpMethod method, string path, object? body = null, string? token = null)
        {
            var request = new HttpRequestMessage(method, "api/User" + path) { Content = body == null ? null : JsonContent.Create(body) };
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            var response = await _client.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadFromJsonAsync<JsonElement>());
        }
    }
}
