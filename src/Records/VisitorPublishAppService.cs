/*
 * Stores visitor records through the inherited CRUD operations and, after each create, tells the
 * managers of the record's area by publishing one template-message event per manager who has a
 * stored openId. Listing is limited to records whose door belongs to an area the current user
 * manages, with optional filters layered on top. Two lookups return the most recently created
 * record for an openId, one of them also narrowed to a door.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Zalvotia.Ics.Visitor.Infos;
using Zalvotia.Ics.Visitor.Records.Dtos;
using Zalvotia.Ics.MessageCenter.Records.Etos;

using Microsoft.Extensions.Logging;
using Volo.Abp.Application.Dtos;
using Volo.Abp.Application.Services;
using Volo.Abp.Authorization;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EventBus.Distributed;
using Volo.Abp.Identity;
using Volo.Abp.Json;
using Volo.Abp.Users;

namespace Zalvotia.Ics.Visitor.Records;

public class VisitorPublishAppService :
    CrudAppService<VisitorRecord,
        VisitorRecordDto,
        Guid,
        VisitorRecordGetListInput,
        CreateVisitorRecordDto,
        UpdateVisitorRecordDto>,
    IVisitorPublishAppService
{
    private readonly IVisitorRecordRepository _recordRepository;
    private readonly IVisitorAreaManagerRepository _areaManagerRepository;
    private readonly IDistributedEventBus _distributedEventBus;
    private readonly IJsonSerializer _jsonSerializer;
    private readonly IIdentityUserRepository _userRepository;

    public VisitorPublishAppService(IVisitorRecordRepository recordRepository,
        IVisitorAreaManagerRepository areaManagerRepository,
        IDistributedEventBus distributedEventBus,
        IJsonSerializer jsonSerializer, IIdentityUserRepository userRepository) : base(recordRepository)
    {
        _recordRepository = recordRepository;
        _areaManagerRepository = areaManagerRepository;
        _distributedEventBus = distributedEventBus;
        _jsonSerializer = jsonSerializer;
        _userRepository = userRepository;
    }


    public override async Task<VisitorRecordDto> CreateAsync(CreateVisitorRecordDto input)
    {
        var dto = await base.CreateAsync(input);
        Logger.LogInformation("VisitorRecordDto={0}", _jsonSerializer.Serialize(dto));
        // The record is read back as an entity because the area lookup and the message both use
        // the Door and Door.Area navigation data, which the returned DTO is not used for.
        var entity = await _recordRepository.GetAsync(dto.Id);

        // Matches managers on the door's area; if the area has no managers the loop does nothing
        // and the record is still returned.
        var areaManagers = await _areaManagerRepository.GetListAsync(_ =>
            _.AreaId == entity.Door.AreaId);
        // 发送到微信

        foreach (var areaManager in areaManagers)
        {
            // GetAsync throws when no user exists for the id, which stops the remaining
            // notifications after the record has already been created.
            var user = await _userRepository.GetAsync(areaManager.UserId);
            if (user.HasProperty("WeixinOpenId") || user.HasProperty("WeixinUserInfoId"))
            {
                // WeixinOpenId wins when both properties exist; a user with only WeixinUserInfoId
                // gets that value used as the openId instead.
                var openId = user.HasProperty("WeixinOpenId")
                    ? user.GetProperty<string>("WeixinOpenId")
                    : user.GetProperty<string>("WeixinUserInfoId");
                await SendMessageAsync(openId, entity);
            }
        }

        return dto;
    }

    protected virtual async Task SendMessageAsync(string openId, VisitorRecord entity)
    {
        // Passing true publishes the event only when the current unit of work completes, so
        // managers are not notified about a create that is rolled back.
        await _distributedEventBus.PublishAsync(new WeixinTemplateMessageEto()
        {
            TenantId = CurrentTenant.Id,

            MessageTime = entity.RecordTime,
            OpenId = openId,
            TemplateId = "<TEMPLATE_ID>",
            TargetUrl = "http://weixin.visitor-portal.example/weixin/sign-to?returnUrl=/visitor/mycheck/check?id=" +
                        entity.Id,
            Items = new List<WeixinTemplateMessageEto.TemplateMessageItem>
            {
                new WeixinTemplateMessageEto.TemplateMessageItem("thing19", entity.Door.Area.Name + " - " +
                                                                            entity.Door.Name),
                new WeixinTemplateMessageEto.TemplateMessageItem("thing1", entity.CardNumber + " - " + entity.Name),
                new WeixinTemplateMessageEto.TemplateMessageItem("thing21", entity.RecordContent),
                new WeixinTemplateMessageEto.TemplateMessageItem("time9", entity.RecordTime.ToString("yyyy-MM-dd HH:mm")),
            }
        }, true);
    }

    protected override async Task<IQueryable<VisitorRecord>> CreateFilteredQueryAsync(
        VisitorRecordGetListInput input)
    {
        var areaManagers = await _areaManagerRepository.GetListAsync(_ =>
            _.UserId == CurrentUser.Id);
        // Grouping by AreaId and taking each key yields distinct area ids; a user who manages no
        // area gets an empty array, so every record is filtered out.
        var areaIdArr = areaManagers.GroupBy(d => d.AreaId)
            .Select(g => g.Key).ToArray();
        // Records without a door are excluded before the area check. StartTime is inclusive and
        // EndTime exclusive, so a day's records use midnight to the next midnight. String filters
        // are skipped only when null; an empty string still requires an exact empty match.
        return (await _recordRepository.WithDetailsAsync())
            .Where(d => d.Door != null && areaIdArr.Contains(d.Door.AreaId))
            .WhereIf(input.DoorId.HasValue, x => x.DoorId == input.DoorId)
            .WhereIf(input.StartTime.HasValue, x => x.RecordTime >= input.StartTime)
            .WhereIf(input.EndTime.HasValue, x => x.RecordTime < input.EndTime)
            .WhereIf(input.CardNumber != null, x => x.CardNumber == input.CardNumber)
            .WhereIf(input.Name != null, x => x.Name == input.Name)
            .WhereIf(input.PhoneNumber != null, x => x.PhoneNumber == input.PhoneNumber)
            .WhereIf(input.CheckState.HasValue, x => x.CheckState == input.CheckState)
            .WhereIf(input.CheckUserId.HasValue, x => x.CheckUserId == input.CheckUserId)
            .WhereIf(input.WxOpenId != null, x => x.WxOpenId == input.WxOpenId);
    }


    public virtual async Task<VisitorRecordDto> GetLastAsync(Guid doorId, string opendId)
    {
        // Orders by CreationTime descending and takes the first, so the newest record for this
        // door and openId wins; none found returns null rather than throwing.
        var entity = await _recordRepository.AsyncExecuter.FirstOrDefaultAsync(
            (await _recordRepository.WithDetailsAsync()).Where(_ => _.DoorId == doorId && _.WxOpenId == opendId)
                .OrderByDescending(_ => _.CreationTime));

        if (entity == null)
        {
            return null;
        }

        return await MapToGetOutputDtoAsync(entity);
    }

    /// <summary>
    /// Same newest-first lookup across all doors, matching only the openId.
    /// </summary>
    public virtual async Task<VisitorRecordDto> GetLastAsync(string opendId)
    {
        var entity = await _recordRepository.AsyncExecuter.FirstOrDefaultAsync(
            (await _recordRepository.WithDetailsAsync()).Where(_ => _.WxOpenId == opendId)
                .OrderByDescending(_ => _.CreationTime));

        if (entity == null)
        {
            return null;
        }

        return await MapToGetOutputDtoAsync(entity);
    }
}
