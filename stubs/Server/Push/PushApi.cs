// Stand-in for the push service's web API: device tags and the notifications waiting for a device.
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace Zalnevan.Server
{
    public static class PushApi
    {
        /// <summary>The push part: /push/... (device tags, notifications to tags).</summary>
        public static void MapPushApi(this WebApplication app)
        {
            var device = app.MapGroup("/push/devices/{device}");
            device.MapGet("/tags", (string device, PushService push) => Results.Json(push.GetTags(device)));
            device.MapPost("/tags", (string device, Dictionary<string, string> tags, PushService push) =>
            {
                push.AddTags(device, tags);
                return Results.Ok();
            });
            device.MapPost("/tags/remove", (string device, string[] keys, PushService push) =>
            {
                push.RemoveTags(device, keys);
                return Results.Ok();
            });
            device.MapGet("/notifications", (string device, PushService push) => Results.Json(push.TakeNotifications(device)));
        }
    }
}
