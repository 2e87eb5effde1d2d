/*
 * AutoMapper maps between visitor entities and their DTOs: plain entity-to-DTO maps for output,
 * and create, update and check DTO maps into entities whose members are checked against the source
 * DTO. The record maps fill the entity's time fields from the local clock rather than from the
 * input.
 */
using AutoMapper;
using Zalvotia.Ics.Visitor.Infos;
using Zalvotia.Ics.Visitor.Infos.Dtos;
using Zalvotia.Ics.Visitor.Records;
using Zalvotia.Ics.Visitor.Records.Dtos;

namespace Zalvotia.Ics.Visitor;

public class VisitorApplicationAutoMapperProfile:Profile
{
    public VisitorApplicationAutoMapperProfile()
    {
        CreateMap<VisitorArea, VisitorAreaDto>();
        // MemberList.Source makes validation fail if any input member has no VisitorArea member to
        // go to.
        CreateMap<CreateUpdateVisitorAreaDto, VisitorArea>(MemberList.Source);

        CreateMap<VisitorDoor, VisitorDoorDto>();
        CreateMap<CreateVisitorDoorDto, VisitorDoor>(MemberList.Source);
        CreateMap<UpdateVisitorDoorDto, VisitorDoor>(MemberList.Source);


        CreateMap<VisitorAreaManager, VisitorAreaManagerDto>();
        CreateMap<CreateVisitorAreaManagerDto, VisitorAreaManager>(MemberList.Source);
        CreateMap<UpdateVisitorAreaManagerDto, VisitorAreaManager>(MemberList.Source);

        CreateMap<VisitorRecord, VisitorRecordDto>();
        // RecordTime is filled at mapping time, so a create request cannot choose it.
        CreateMap<CreateVisitorRecordDto, VisitorRecord>(MemberList.Source)
            .ForMember(_=>_.RecordTime, opts =>
            {
                opts.MapFrom(src => DateTime.Now); // 使用当前的日期和时间
            });
        // CheckState is left out of source validation, so it can lack a matching destination
        // member without failing the check.
        CreateMap<UpdateVisitorRecordDto, VisitorRecord>(MemberList.Source)
            .ForSourceMember(_ => _.CheckState, opts =>
            {
                opts.DoNotValidate(); // 跳过源成员的验证
            })
            .ForMember(_=>_.CheckTime,opts =>
            {
                opts.MapFrom((s, d) => DateTime.Now); // 使用当前的日期和时间
            });
        // A check overwrites CheckTime with the local time each time the map runs.
        CreateMap<CheckVisitorRecordDto, VisitorRecord>(MemberList.Source)
            .ForMember(_ => _.CheckTime, opts =>
            {
                opts.MapFrom((s, d) => DateTime.Now); // 使用当前的日期和时间
            });
    }
}
