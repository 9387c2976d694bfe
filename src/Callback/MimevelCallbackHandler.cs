/*
 * Gives IMimevelCallbackHandler a base class where every method returns an already completed task.
 * A subclass overrides only the lanes it needs, and calls to the others finish without doing
 * anything. The defaults never read their payload or cancellation token. Overrides may be async
 * and replace this behaviour one method at a time.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Mimevel.CRM.SDK.Callback
{
    /// <summary>
    /// Helper base class for apps that want to consume only selected callback lanes.
    /// Every method has an empty default implementation.
    /// </summary>
    public abstract class MimevelCallbackHandler : IMimevelCallbackHandler
    {
        /// <summary>
        /// Each default just returns Done, so awaiting it finishes synchronously, and a null
        /// payload passes through without error because it is never touched.
        /// </summary>
        public virtual Task MessageReceivedAsync(MessageModel message, CancellationToken cancellationToken = default) => Done;
        public virtual Task MessageSentAsync(MessageModel message, CancellationToken cancellationToken = default) => Done;
        public virtual Task StatusReceivedAsync(WhatsappStatus status, CancellationToken cancellationToken = default) => Done;
        public virtual Task AutomationStepAsync(AutomationStepCallback step, CancellationToken cancellationToken = default) => Done;
        public virtual Task AutomationCompletedAsync(AutomationCompleteCallback completion, CancellationToken cancellationToken = default) => Done;
        public virtual Task UserPreferenceReceivedAsync(UserPreferenceCallback preference, CancellationToken cancellationToken = default) => Done;
        public virtual Task AccountUpdatedAsync(AccountUpdateCallback update, CancellationToken cancellationToken = default) => Done;
        public virtual Task TemplateComponentsUpdatedAsync(TemplateComponentsCallback update, CancellationToken cancellationToken = default) => Done;
        public virtual Task BusinessCapabilityUpdatedAsync(BusinessCapabilityCallback update, CancellationToken cancellationToken = default) => Done;
        public virtual Task AccountSettingsUpdatedAsync(AccountSettingsCallback update, CancellationToken cancellationToken = default) => Done;
        public virtual Task AutomaticEventReceivedAsync(AutomaticEventCallback automaticEvent, CancellationToken cancellationToken = default) => Done;
        public virtual Task TemplateStatusUpdatedAsync(TemplateStatusCallback update, CancellationToken cancellationToken = default) => Done;
        public virtual Task FlowStatusUpdatedAsync(FlowStatusCallback update, CancellationToken cancellationToken = default) => Done;
        public virtual Task LeadReceivedAsync(LeadReceivedCallback lead, CancellationToken cancellationToken = default) => Done;

        /// <summary>
        /// A property rather than a field, so each read returns Task.CompletedTask. Because it is
        /// private and static, it is shared across all subclasses but not visible to them.
        /// </summary>
        private static Task Done => Task.CompletedTask;
    }
}
