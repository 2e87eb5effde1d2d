/*
 * End-to-end tests of the visitor HTTP API on an in-memory server. VisitorApi boots the host on
 * its own SQLite file and stands in as the event bus, collecting each published event in Events.
 * xUnit makes a new test class for each test, so each test also gets a new database. Register
 * seeds an area with two managers, a door and a record posted with no user.
 */
using System.Net;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Volo.Abp.EventBus.Distributed;
using Xunit;
using Zalvotia.Ics.MessageCenter.Records.Etos;
using static System.Net.HttpStatusCode;

namespace Zalvotia.Ics.Visitor.Tests;

public class VisitorApi : WebApplicationFactory<Program>, IDistributedEventBus
{
    /// <summary>
    /// Any parseable Guid in X-User-Id counts as signed in, so these identify users and grant
    /// nothing by themselves.
    /// </summary>
    public const string Admin = "11111111-1111-1111-1111-111111111111", Guard = "22222222-2222-2222-2222-222222222222";
    public readonly List<object> Events = [];

    /// <summary>
    /// Stores the event instead of logging it; a publisher that awaits the task finds it in Events
    /// afterwards.
    /// </summary>
    public Task PublishAsync<TEvent>(TEvent eventData, bool onUnitOfWorkComplete) => Task.Run(() => Events.Add(eventData));

    /// <summary>
    /// A new temporary file per factory starts an empty database. ConfigureTestServices runs last,
    /// so this bus replaces the logging one.
    /// </summary>
    protected override void ConfigureWebHost(IWebHostBuilder builder) =>
        builder.UseSetting("ConnectionStrings:Default", "Data Source=" + Path.GetTempFileName())
            .ConfigureTestServices(services => services.AddSingleton<IDistributedEventBus>(this));

    /// <summary>
    /// The string splits at spaces, so "GET visitor-area" becomes GET api/app/visitor-area, and a
    /// path cannot hold a raw space. A null user sends no parseable id, so the call is signed out.
    /// A body that is not a JSON object gives a default JsonElement.
    /// </summary>
    public async Task<JsonElement> Call(string call, object body = null, string user = Admin, HttpStatusCode status = OK)
    {
        var request = new HttpRequestMessage(new HttpMethod(call.Split(' ')[0]), "api/app/" + call.Split(' ')[1]) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Add("X-User-Id", user);
        var response = await CreateClient().SendAsync(request);
        Assert.Equal(status, response.StatusCode);
        var text = await response.Content.ReadAsStringAsync();
        return text.StartsWith('{') ? JsonDocument.Parse(text).RootElement : default;
    }

    public async Task<string> Id(string call, object body = null, string user = Admin) => (await Call(call, body, user)).GetProperty("id").GetString();

    public async Task<string[]> List(string url, string field = "name", string user = Admin) =>
        (await Call("GET " + url, user: user)).GetProperty("items").EnumerateArray().Select(e => e.GetProperty(field).GetString()).ToArray();

    // A record at a new door of an area that admin and guard manage.
    public async Task<(string Area, string Door, string Record)> Register(string door = "Gate")
    {
        var areaId = await Id("POST visitor-area", new { name = "North" });
        await Call("POST visitor-area-manager", new { areaId, userId = Admin, userName = "admin" });
        await Call("POST visitor-area-manager", new { areaId, userId = Guard, userName = "guard" });
        var doorId = await Id("POST visitor-door", new { areaId, name = door });
        // Posted with no user. recordTime is not part of CreateVisitorRecordDto, so the 2000 date
        // never reaches the record.
        return (areaId, doorId, await Id("POST visitor-publish", new { doorId, recordTime = "2000-01-01", name = "Li", wxOpenId = "o-1" }, null));
    }
}

public class VisitorTests
{
    private readonly VisitorApi _api = new();

    [Fact]
    public async Task Areas_are_managed_by_signed_in_users()
    {
        // With no user, the create is expected to fail with 401; the later lists show it stored
        // nothing.
        await _api.Call("POST visitor-area", new { name = "North" }, null, Unauthorized);
        var north = await _api.Id("POST visitor-area", new { name = "North" });
        await _api.Call("POST visitor-area", new { name = "South" });
        // Sorting by Name desc with a page size of one keeps South and leaves out North.
        Assert.Equal(["South"], await _api.List("visitor-area?Sorting=Name%20desc&MaxResultCount=1"));
        Assert.Equal(["North"], await _api.List("visitor-area?Name=Nor"));
        await _api.Call("PUT visitor-area/" + north, new { name = "Gate" });
        Assert.Equal(["Gate", "South"], await _api.List("visitor-area/list-all"));
        await _api.Call("DELETE visitor-area/" + north);
        // The deleted id makes GetAsync throw EntityNotFoundException, which the exception filter
        // turns into 404.
        await _api.Call("GET visitor-area/" + north, status: NotFound);
    }

    [Fact]
    public async Task Doors_are_listed_by_area()
    {
        await _api.Register("Gate 1");
        var (areaId, _, _) = await _api.Register("Gate 2");
        Assert.Equal(["Gate 2"], await _api.List($"visitor-door/list-all?areaId={areaId}"));
        Assert.Equal(["Gate 2"], await _api.List($"visitor-door?AreaId={areaId}&Filter=Gate"));
    }

    [Fact]
    public async Task Managers_are_chosen_from_the_users_not_yet_managing_the_area()
    {
        var (area, _, _) = await _api.Register();
        string users = $"visitor-area-manager/all-users?areaId={area}", admin = "visitor-area-manager/user?userId=" + VisitorApi.Admin;
        await _api.Call("GET " + users, null, null, Unauthorized);
        await _api.Call("GET " + admin, null, null, Unauthorized);
        Assert.Equal([VisitorApi.Guard], await _api.List($"visitor-area-manager?AreaId={area}&Filter=guard", "userId"));
        // Admin and guard already manage the area, so clerk is the only user expected to remain.
        Assert.Equal(["clerk"], await _api.List(users, "userName"));
        Assert.Equal("1001", (await _api.Call("GET " + admin)).GetProperty("extraProperties").GetProperty("WeixinUserInfoId").GetString());
    }

    [Fact]
    public async Task A_record_is_stamped_now_and_sent_to_the_area_managers()
    {
        var (_, _, id) = await _api.Register();
        var messages = _api.Events.Cast<WeixinTemplateMessageEto>().ToList();
        Assert.Equal(["o-admin-openid", "o-guard-openid"], messages.Select(m => m.OpenId));
        Assert.EndsWith(id, messages[0].TargetUrl);
        // The message time is not the posted 2000 date, since that field is not bound.
        Assert.NotEqual(2000, messages[0].MessageTime.Year);
    }

    [Fact]
    public async Task Records_are_listed_to_the_managers_of_their_area_only()
    {
        var (_, _, id) = await _api.Register();
        Assert.Equal([id], await _api.List("visitor-publish?Name=Li", "id"));
        // A random user manages no area, so no records are expected.
        Assert.Empty(await _api.List("visitor-publish", "id", Guid.NewGuid().ToString()));
    }

    [Fact]
    public async Task A_check_sets_the_state_and_stamps_the_time()
    {
        var (_, _, id) = await _api.Register();
        var record = await _api.Call("PUT visitor-publish/" + id, new { checkState = 2 });
        Assert.Equal(2, record.GetProperty("checkState").GetInt32());
        Assert.NotEqual(JsonValueKind.Null, record.GetProperty("checkTime").ValueKind);
    }

    [Fact]
    public async Task The_last_record_is_found_at_a_door_or_anywhere()
    {
        var (_, door, atDoor) = await _api.Register();
        var (_, _, anywhere) = await _api.Register();
        // With doorId, the last record at that door is expected; without it, the newest record for
        // the OpenId overall. Neither call needs a user.
        Assert.Equal(atDoor, await _api.Id($"GET visitor-publish/last?doorId={door}&opendId=o-1", user: null));
        Assert.Equal(anywhere, await _api.Id("GET visitor-publish/last?opendId=o-1", user: null));
        // An OpenId with no record is expected to give 204 No Content.
        await _api.Call("GET visitor-publish/last?opendId=nobody", null, null, NoContent);
    }
}
