/*
 * Collects the string vocabulary and contracts for callback handling: static classes of const
 * strings grouped by event or field kind, a dispatch status enum, and two handler interfaces. The
 * async IMimevelCallbackHandler has one method per callback kind. The eleven CallbackEventKeys
 * values correspond by name to eleven of its fourteen methods, and the two message methods and the
 * status method have no key here. IMessageWebhook covers only the message and status lanes,
 * synchronously and with bool results. Values use mixed casing conventions, so an exact string
 * comparison must keep each value's case.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimevel.CRM.SDK.Callback
{
    /// <summary>
    /// Values here are upper snake case, unlike most other groups. Because they are const, each
    /// value is copied into calling assemblies at compile time, so changing one means recompiling
    /// those callers.
    /// </summary>
    public static class AccountUpdateEvents
    {
        public const string AccountViolation = "ACCOUNT_VIOLATION";
        public const string AccountRestriction = "ACCOUNT_RESTRICTION";
        public const string DisabledUpdate = "DISABLED_UPDATE";
        public const string AccountDeleted = "ACCOUNT_DELETED";
        public const string PhoneNumberRemoved = "PHONE_NUMBER_REMOVED";
        public const string BusinessVerificationStatusUpdate = "BUSINESS_VERIFICATION_STATUS_UPDATE";
        public const string VolumeBasedPricingTierUpdate = "VOLUME_BASED_PRICING_TIER_UPDATE";
    }

    /// <summary>
    /// The value is PascalCase, a style shared here only with AutomationStatuses.
    /// </summary>
    public static class AutomaticEventNames
    {
        public const string LeadSubmitted = "LeadSubmitted";
    }

    public static class AutomationStatuses
    {
        public const string Done = "Done";
        public const string Expired = "Expired";
        public const string Failed = "Failed";
    }

    /// <summary>
    /// Casing is mixed within this group: quickReply and listMessage are camel case, while the rest
    /// are single lower case words. Flow and Template repeat values that also appear in
    /// InteractiveTypes.
    /// </summary>
    public static class AutomationStepTypes
    {
        public const string Message = "message";
        public const string QuickReply = "quickReply";
        public const string ListMessage = "listMessage";
        public const string Template = "template";
        public const string Flow = "flow";
        public const string Condition = "condition";
        public const string Callback = "callback";
        public const string Complete = "complete";
    }

    public static class CallbackAuthModes
    {
        public const string None = "none";
        public const string Basic = "basic";
        public const string Header = "header";
        public const string Query = "query";
    }

    /// <summary>
    /// Handled is the first member, so its value is zero. A default or uninitialized
    /// CallbackDispatchStatus therefore reads as Handled, not as any other member.
    /// </summary>
    public enum CallbackDispatchStatus
    {
        Handled,
        UnknownEndpoint,
        EmptyBody,
        Unreadable,
    }

    /// <summary>
    /// Values are lower snake case. Their order differs from the method order in
    /// IMimevelCallbackHandler, so only the names line up, not the positions.
    /// </summary>
    public static class CallbackEventKeys
    {
        public const string UserPreferences = "user_preferences";
        public const string AutomationStep = "automation_step";
        public const string AutomationComplete = "automation_complete";
        public const string AccountUpdate = "account_update";
        public const string TemplateComponentsUpdate = "template_components_update";
        public const string BusinessCapabilityUpdate = "business_capability_update";
        public const string AccountSettingsUpdate = "account_settings_update";
        public const string AutomaticEvent = "automatic_event";
        public const string TemplateStatusUpdate = "template_status_update";
        public const string FlowStatusUpdate = "flow_status_update";
        public const string LeadReceived = "lead_received";
    }

    public static class FlowStatuses
    {
        public const string Draft = "DRAFT";
        public const string Published = "PUBLISHED";
        public const string Deprecated = "DEPRECATED";
        public const string Blocked = "BLOCKED";
        public const string Throttled = "THROTTLED";
    }

    /// <summary>
    /// Returns bool rather than Task and takes no cancellation token, unlike the async message and
    /// status methods. WhatsAppSent and WhatsappReceived differ in the casing of App, so
    /// implementations must match each one exactly.
    /// </summary>
    public interface IMessageWebhook
    {
        bool StatusReceived(WhatsappStatus model);
        bool WhatsappReceived(MessageModel model);
        bool WhatsAppSent(MessageModel model);
    }

    /// <summary>
    /// Every method mirrors one callback key or message lane; adding one here also requires a
    /// default in MimevelCallbackHandler.
    /// </summary>
    public interface IMimevelCallbackHandler
    {
        /// <summary>
        /// After the payload, every parameter is an optional CancellationToken that defaults to
        /// none, so callers may pass only the payload.
        /// </summary>
        Task MessageReceivedAsync(MessageModel message, CancellationToken cancellationToken = default);
        Task MessageSentAsync(MessageModel message, CancellationToken cancellationToken = default);
        Task StatusReceivedAsync(WhatsappStatus status, CancellationToken cancellationToken = default);
        Task AutomationStepAsync(AutomationStepCallback step, CancellationToken cancellationToken = default);
        Task AutomationCompletedAsync(AutomationCompleteCallback completion, CancellationToken cancellationToken = default);
        Task UserPreferenceReceivedAsync(UserPreferenceCallback preference, CancellationToken cancellationToken = default);
        Task AccountUpdatedAsync(AccountUpdateCallback update, CancellationToken cancellationToken = default);
        Task TemplateComponentsUpdatedAsync(TemplateComponentsCallback update, CancellationToken cancellationToken = default);
        Task BusinessCapabilityUpdatedAsync(BusinessCapabilityCallback update, CancellationToken cancellationToken = default);
        Task AccountSettingsUpdatedAsync(AccountSettingsCallback update, CancellationToken cancellationToken = default);
        Task AutomaticEventReceivedAsync(AutomaticEventCallback automaticEvent, CancellationToken cancellationToken = default);
        Task TemplateStatusUpdatedAsync(TemplateStatusCallback update, CancellationToken cancellationToken = default);
        Task FlowStatusUpdatedAsync(FlowStatusCallback update, CancellationToken cancellationToken = default);
        Task LeadReceivedAsync(LeadReceivedCallback lead, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// FlowReply's value does not follow its name, so compare against the constant rather than a
    /// value built from the name. Button, Flow, Template and Media share values with other groups
    /// here, so a bare value does not show which group it came from.
    /// </summary>
    public static class InteractiveTypes
    {
        public const string ButtonReply = "button_reply";
        public const string ListReply = "list_reply";
        public const string FlowReply = "nfm_reply";
        public const string Button = "button";
        public const string List = "list";
        public const string Flow = "flow";
        public const string Template = "template";
        public const string Url = "url";
        public const string Card = "card";
        public const string Media = "media";
    }

    /// <summary>
    /// Button and Media repeat InteractiveTypes values, and Message repeats
    /// AutomationStepTypes.Message.
    /// </summary>
    public static class MessageTypes
    {
        public const string Text = "text";
        public const string Image = "image";
        public const string Video = "video";
        public const string Audio = "audio";
        public const string Document = "document";
        public const string Sticker = "sticker";
        public const string Location = "location";
        public const string Contacts = "contacts";
        public const string Interactive = "interactive";
        public const string Button = "button";
        public const string Reaction = "reaction";
        public const string Call = "call";
        public const string Message = "message";
        public const string Media = "media";
        public const string GenDoc = "gendoc";
    }

    public static class PreferenceCategories
    {
        public const string MarketingMessages = "marketing_messages";
    }

    /// <summary>
    /// The values are lower case, so an exact ordinal comparison will not match STOP or Resume.
    /// </summary>
    public static class PreferenceValues
    {
        public const string Stop = "stop";
        public const string Resume = "resume";
    }

    public static class TemplateStatusChanges
    {
        public const string Status = "status";
        public const string Category = "category";
        public const string Quality = "quality";
    }

    /// <summary>
    /// Upper case like FlowStatuses, but no value appears in both groups.
    /// </summary>
    public static class TemplateStatuses
    {
        public const string Approved = "APPROVED";
        public const string Pending = "PENDING";
        public const string Rejected = "REJECTED";
        public const string Paused = "PAUSED";
        public const string Disabled = "DISABLED";
        public const string Flagged = "FLAGGED";
    }
}
