// Stand-in for the Box service: Box's REST API in memory, for one account, at the address given by --urls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

BoxServer.BoxServerApp.Build(args).Run();

namespace BoxServer
{
    /// <summary>
    /// Builds the service; the account's login and name come from --login and --name.
    /// </summary>
    public static class BoxServerApp
    {
        private const long _minimumSessionSize = 20000000;
        private const long _partSize = 8388608;

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            var login = builder.Configuration["login"] ?? "user@example.com";
            var name = builder.Configuration["name"] ?? "Example User";
            var app = builder.Build();
            var gate = new object();
            var codes = new HashSet<string>();
            var tokens = new HashSet<string>();
            var items = new List<Item> { new Item { Id = "0", Type = "folder", Name = "All Files" } };
            var sessions = new Dictionary<string, UploadSession>();
            var lastId = 0;

            string NewId() => Guid.NewGuid().ToString("N");

            string Sha1(byte[] bytes) => Convert.ToBase64String(SHA1.HashData(bytes));

            string Root(HttpRequest request) => request.Scheme + "://" + request.Host + "/";

            object ToJson(HttpRequest request, Item item)
            {
                var link = item.Link == null ? null : new { url = Root(request) + "shared/" + item.Link };
                return new { type = item.Type, id = item.Id, name = item.Name, shared_link = link };
            }

            Item Folder(string id) => items.Find(i => i.Id == id && i.Type == "folder");

            IResult NotFound() => Results.NotFound(new { code = "not_found" });

            // Null when the folder takes an item of that name; names clash without regard to case.
            IResult Refuse(string folderId, string itemName)
            {
                if (Folder(folderId) == null)
                {
                    return NotFound();
                }

                return items.Any(i => i.ParentId == folderId && string.Equals(i.Name, itemName, StringComparison.OrdinalIgnoreCase))
                    ? Results.Conflict(new { code = "item_name_in_use" })
                    : null;
            }

            IResult Add(HttpRequest request, Item item)
            {
                lock (gate)
                {
                    var refusal = Refuse(item.ParentId, item.Name);
                    if (refusal != null)
                    {
                        return refusal;
                    }

                    item.Id = (++lastId).ToString(CultureInfo.InvariantCulture);
                    items.Add(item);
                    var json = ToJson(request, item);
                    return Results.Json(item.Type == "folder" ? json : new { total_count = 1, entries = new[] { json } }, statusCode: 201);
                }
            }

            Item NewItem(string type, JsonElement attributes, byte[] content) => new Item
            {
                Type = type,
                Name = attributes.GetProperty("name").GetString(),
                ParentId = attributes.GetProperty("parent").GetProperty("id").GetString(),
                Content = content
            };

            app.Use(async (context, next) =>
            {
                var authorization = context.Request.Headers.Authorization.ToString();
                bool known;
                lock (gate)
                {
                    known = authorization.StartsWith("Bearer ", StringComparison.Ordinal) && tokens.Contains(authorization.Substring(7));
                }

                // In this stub only paths containing /2.0/ need a known bearer token. A token
                // never expires here, even though the token answer gives expires_in 3600, whereas
                // Box refuses expired access tokens.
                if (context.Request.Path.Value.Contains("/2.0/") && !known)
                {
                    context.Response.StatusCode = 401;
                    return;
                }

                await next();
            });

            // The account approves at once.
            app.MapGet("/api/oauth2/authorize", (HttpRequest request) =>
            {
                var redirectUri = request.Query["redirect_uri"].ToString();
                // This stub neither checks client_id nor passes a state parameter back in the
                // redirect. Box rejects an unknown client and returns state along with the code.
                if (request.Query["response_type"] != "code" || !Uri.IsWellFormedUriString(redirectUri, UriKind.Absolute))
                {
                    return Results.BadRequest(new { error = "invalid_request" });
                }

                var code = NewId();
                lock (gate)
                {
                    codes.Add(code);
                }

                return Results.Redirect(redirectUri + "?code=" + code);
            });

            app.MapPost("/oauth2/token", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var token = NewId();
                lock (gate)
                {
                    // This stub accepts only the authorization_code grant and does not check the
                    // client id or secret. Box also accepts the refresh_token grant, but the
                    // refresh token issued here can never be used.
                    if (form["grant_type"] != "authorization_code" || !codes.Remove(form["code"].ToString()))
                    {
                        return Results.BadRequest(new { error = "invalid_grant" });
                    }

                    tokens.Add(token);
                }

                return Results.Json(new { access_token = token, refresh_token = NewId(), expires_in = 3600, token_type = "bearer" });
            });

            app.MapPost("/oauth2/revoke", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                lock (gate)
                {
                    tokens.Remove(form["token"].ToString());
                }

                return Results.Ok();
            });

            app.MapGet("/2.0/users/me", () => Results.Json(new { type = "user", id = "1", name, login }));

            app.MapGet("/2.0/folders/{id}/items", (string id, int limit, int offset, HttpRequest request) =>
            {
                lock (gate)
                {
                    if (Folder(id) == null)
                    {
                        return NotFound();
                    }

                    var children = items.Where(i => i.ParentId == id).ToList();
                    var entries = children.Skip(offset).Take(limit).Select(i => ToJson(request, i));
                    return Results.Json(new { total_count = children.Count, offset, limit, entries });
                }
            });

            app.MapGet("/2.0/folders/{id}", (string id, HttpRequest request) =>
            {
                lock (gate)
                {
                    var folder = Folder(id);
                    return folder == null ? NotFound() : Results.Json(ToJson(request, folder));
                }
            });

            app.MapPost("/2.0/folders", (JsonElement body, HttpRequest request) => Add(request, NewItem("folder", body, null)));

            app.MapPost("/api/2.0/files/content", async (HttpRequest request) =>
            {
                var form = await request.ReadFormAsync();
                var content = new MemoryStream();
                await form.Files["file"].CopyToAsync(content);
                var attributes = JsonDocument.Parse(form["attributes"].ToString()).RootElement;
                return Add(request, NewItem("file", attributes, content.ToArray()));
            });

            app.MapPost("/api/2.0/files/upload_sessions", (JsonElement body, HttpRequest request) =>
            {
                var session = new UploadSession
                {
                    Id = NewId(),
                    FolderId = body.GetProperty("folder_id").GetString(),
                    FileName = body.GetProperty("file_name").GetString(),
                    FileSize = body.GetProperty("file_size").GetInt64()
                };
                lock (gate)
                {
                    if (session.FileSize < _minimumSessionSize)
                    {
                        return Results.BadRequest(new { code = "file_size_too_small" });
                    }

                    var refusal = Refuse(session.FolderId, session.FileName);
                    if (refusal != null)
                    {
                        return refusal;
                    }

                    sessions[session.Id] = session;
                }

                var endpoint = Root(request) + "api/2.0/files/upload_sessions/" + session.Id;
                return Results.Json(new
                {
                    id = session.Id,
                    part_size = _partSize,
                    total_parts = (session.FileSize + _partSize - 1) / _partSize,
                    session_endpoints = new { upload_part = endpoint, commit = endpoint + "/commit" }
                }, statusCode: 201);
            });

            app.MapPut("/api/2.0/files/upload_sessions/{id}", async (string id, HttpRequest request) =>
            {
                var part = new MemoryStream();
                await request.Body.CopyToAsync(part);
                var bytes = part.ToArray();
                var range = request.GetTypedHeaders().ContentRange;
                if (request.Headers["Digest"] != "sha=" + Sha1(bytes) || range?.From == null || range.To - range.From + 1 != bytes.Length)
                {
                    return Results.BadRequest(new { code = "invalid_digest_or_range" });
                }

                var partId = NewId();
                lock (gate)
                {
                    if (!sessions.TryGetValue(id, out var session))
                    {
                        return NotFound();
                    }

                    session.Parts[partId] = (range.From.Value, bytes);
                }

                return Results.Json(new { part = new { part_id = partId, offset = range.From, size = bytes.Length, sha1 = Sha1(bytes) } });
            });

            app.MapPost("/api/2.0/files/upload_sessions/{id}/commit", (string id, JsonElement body, HttpRequest request) =>
            {
                lock (gate)
                {
                    if (!sessions.TryGetValue(id, out var session))
                    {
                        return NotFound();
                    }

                    var content = new MemoryStream();
                    var parts = body.GetProperty("parts").EnumerateArray()
                        .Select(p => session.Parts.GetValueOrDefault(p.GetProperty("part_id").GetString()));
                    foreach (var (offset, bytes) in parts.OrderBy(p => p.Offset))
                    {
                        if (bytes == null || offset != content.Length)
                        {
                            return Results.BadRequest(new { code = "parts_do_not_cover_the_file" });
                        }

                        content.Write(bytes);
                    }

                    if (content.Length != session.FileSize || request.Headers["Digest"] != "sha=" + Sha1(content.ToArray()))
                    {
                        return Results.BadRequest(new { code = "invalid_parts_or_digest" });
                    }

                    sessions.Remove(id);
                    return Add(request, new Item { Type = "file", Name = session.FileName, ParentId = session.FolderId, Content = content.ToArray() });
                }
            });

            app.MapPut("/2.0/files/{id}", (string id, HttpRequest request) =>
            {
                // This stub ignores the request body, so any PUT gives the file a shared link. Box
                // applies the fields in the body and creates a link only when shared_link is sent.
                lock (gate)
                {
                    var file = items.Find(i => i.Id == id && i.Type == "file");
                    if (file == null)
                    {
                        return NotFound();
                    }

                    file.Link ??= NewId();
                    return Results.Json(ToJson(request, file));
                }
            });

            app.MapGet("/shared/{link}", (string link) =>
            {
                // This stub's shared link returns the file's bytes directly with no sign-in,
                // whereas a Box shared link opens a web page.
                lock (gate)
                {
                    var file = items.Find(i => i.Link == link);
                    return file == null ? Results.NotFound() : Results.Bytes(file.Content, "application/octet-stream");
                }
            });

            app.MapDelete("/2.0/files/{id}", (string id) =>
            {
                lock (gate)
                {
                    // This stub removes the file outright, whereas Box moves a deleted file to the
                    // trash.
                    return items.RemoveAll(i => i.Id == id && i.Type == "file") == 0 ? NotFound() : Results.NoContent();
                }
            });

            return app;
        }

        private sealed class Item
        {
            public string Id { get; set; }
            public string Type { get; set; }
            public string Name { get; set; }
            public string ParentId { get; set; }
            public byte[] Content { get; set; }
            public string Link { get; set; }
        }

        private sealed class UploadSession
        {
            public string Id { get; set; }
            public string FolderId { get; set; }
            public string FileName { get; set; }
            public long FileSize { get; set; }
            public Dictionary<string, (long Offset, byte[] Bytes)> Parts { get; } = new Dictionary<string, (long Offset, byte[] Bytes)>();
        }
    }
}
