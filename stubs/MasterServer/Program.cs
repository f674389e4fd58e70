// Stand-in for the game's master server, which in the real game also starts lobby servers on other
// machines. This one starts none: it records lobbies on the one lobby server that the user started
// (its host and port are in appsettings.json or given as --LobbyServer:port 7777), answers them by
// code, counts them, tells the location in its settings and serves character models by hash.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

var app = WebApplication.CreateBuilder(args).Build();
var lobbies = new ConcurrentDictionary<string, Dictionary<string, object>>();
var lobbyServer = app.Configuration.GetSection("LobbyServer");
Dictionary<string, string> Location() => app.Configuration.GetSection("Location").GetChildren().ToDictionary(c => c.Key, c => c.Value);

app.MapGet("/location", () => Location());

app.MapGet("/servers/list", () => new
{
    count = new { total = 1 },
    servers = new[] { new { current = new { count = lobbies.Count } } }
});

app.MapGet("/lobby/create", (string priorities) =>
{
    string code;
    do code = new string(Enumerable.Range(0, 6).Select(_ => "ABCDEFGHJKLMNPQRSTUVWXYZ23456789"[Random.Shared.Next(32)]).ToArray());
    while (lobbies.ContainsKey(code));
    var lobby = new Dictionary<string, object>
    {
        ["code"] = code,
        ["host"] = lobbyServer["host"],
        ["port"] = lobbyServer.GetValue<int>("port"),
        ["useWss"] = lobbyServer.GetValue<bool>("useWss"),
        ["started"] = DateTime.UtcNow.ToString("o"),
        ["location"] = Location()
    };
    lobbies[code] = lobby;
    return lobby;
});

app.MapGet("/lobby/get", (string code) =>
    string.IsNullOrWhiteSpace(code) ? new Dictionary<string, object> { ["error"] = "No lobby code given" }
    : lobbies.TryGetValue(code.Trim().ToUpperInvariant(), out var lobby) ? lobby
    : new Dictionary<string, object> { ["error"] = "No lobby found with code " + code });

app.MapGet("/models/{hash}", (string hash) =>
{
    var file = Path.Combine(AppContext.BaseDirectory, "models", Path.GetFileName(hash));
    return File.Exists(file) ? Results.File(file, "application/octet-stream") : Results.NotFound();
});

app.Run();
