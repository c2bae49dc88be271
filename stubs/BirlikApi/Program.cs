// Stand-in for the union ("Birlik") API that LoginPage calls. It issues a bearer token to the
// accounts of its data file and answers the institution list (KurumUrlVer) from the same file,
// which it reads on each request. Settings: --urls (bind it to 127.0.0.1), --data (the data file;
// default: birlik.json beside the program).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace BirlikApi;

public static class Program
{
    public static void Main(string[] args) => Create(args).Run();

    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        string dataFile = app.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "birlik.json");
        JsonNode Data() => JsonNode.Parse(File.ReadAllText(dataFile))!;
        var tokens = new ConcurrentDictionary<string, string>();

        app.MapPost("/MblKlinikMuhendislikBirlik/token", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form["grant_type"] != "password")
                return Results.BadRequest(new { error = "unsupported_grant_type" });
            bool known = Data()["Hesaplar"]!.AsArray().Any(a => (string?)a!["username"] == form["username"] && (string?)a["password"] == form["password"]);
            if (!known)
                return Results.BadRequest(new { error = "invalid_grant", error_description = "Kullanıcı adı veya şifre hatalı." });
            string token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
            tokens[token] = form["username"]!;
            return Results.Ok(new { access_token = token, token_type = "bearer" });
        });

        app.MapPost("/MblKlinikMuhendislikBirlik/api/KurumUrlVer", (HttpRequest request, KurumIstek istek) =>
        {
            string authorization = request.Headers.Authorization.ToString();
            if (!authorization.StartsWith("Bearer ") || !tokens.ContainsKey(authorization["Bearer ".Length..]))
                return Results.Unauthorized();
            var liste = Data()["Kurumlar"]!.AsArray()
                .Where(k => string.IsNullOrEmpty(istek.SKRS_KURUM_KODU) || (string?)k!["SKRS_KURUM_KODU"] == istek.SKRS_KURUM_KODU)
                .Select(k => k!.DeepClone()).ToArray();
            return liste.Length > 0
                ? Results.Ok(new { SonucKod = "1", SonucMsg = "İşlem başarılı.", SonucListe = liste })
                : Results.Ok(new { SonucKod = "0", SonucMsg = "Kurum bulunamadı.", SonucListe = liste });
        });

        return app;
    }

    public record KurumIstek(string? SKRS_KURUM_KODU, string? KOORDINAT, int ISLEM_ID);
}
