// Stand-in for FastFeet's admin server (admin.scoregame.example/system-admin/api/public), written from
// SystemManager's calls: log-in, score upload and every player's best score, users from users.json and
// scores in memory. GET / stands in for www.google.com, which the game asks to check the internet.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

const string Api = "/system-admin/api/public";
List<User> users = JsonSerializer.Deserialize<List<User>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")));
ConcurrentDictionary<string, User> keys = new ConcurrentDictionary<string, User>();
ConcurrentDictionary<(string, string), int> best = new ConcurrentDictionary<(string, string), int>();

WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
WebApplication app = builder.Build();

app.MapGet("/", () => "FastFeet admin server stand-in");

app.MapPost(Api + "/ad-login", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    string email = form["email"], password = form["password"];
    User user = users.FirstOrDefault(u => string.Equals(u.email, email, StringComparison.OrdinalIgnoreCase));
    if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
        return Error(400, "Email and password are required");
    if (user == null || user.password != password)
        return Error(401, user == null ? "No user with this email" : "Wrong password");
    string key = Guid.NewGuid().ToString("N");
    keys[key] = user;
    return Results.Ok(new { status = "success", code = 200, user.name, UserID = key });
});

app.MapPost(Api + "/ad-submit-score", async (HttpRequest request) =>
{
    IFormCollection form = await request.ReadFormAsync();
    if (!keys.TryGetValue(request.Headers.Authorization.ToString().Replace("Bearer ", ""), out User user))
        return Error(401, "Unknown user key");
    if (!int.TryParse(form["score"], out int score))
        return Error(400, "Score must be a number");
    best.AddOrUpdate((user.email, form["ActivationId"]), score, (_, old) => Math.Max(old, score));
    return Results.Ok(new { status = "success", code = 200 });
});

app.MapPost(Api + "/ad-all-users", async (HttpRequest request) =>
{
    string activation = (await request.ReadFormAsync())["ActivationId"];
    return Results.Ok(new
    {
        status = "success",
        code = 200,
        users = users.Select(u => new { Name = u.name, Score = best.GetValueOrDefault((u.email, activation)).ToString() }),
    });
});

app.Run();

IResult Error(int code, string message) =>
    Results.Json(new { status = "error", code, errorMessages = new[] { message } }, statusCode: code);

record User(string email, string password, string name);
