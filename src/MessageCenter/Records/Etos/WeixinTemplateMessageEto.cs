/*
 * Event data for one template message to an OpenId: template, target URL, time and key-value
 * items, for an optional tenant.
 */
namespace Zalvotia.Ics.MessageCenter.Records.Etos;

public class WeixinTemplateMessageEto
{
    public Guid? TenantId { get; set; }
    public DateTime MessageTime { get; set; }
    public string OpenId { get; set; }
    public string TemplateId { get; set; }
    public string TargetUrl { get; set; }
    public List<TemplateMessageItem> Items { get; set; }

    public record TemplateMessageItem(string Key, string Value);
}
