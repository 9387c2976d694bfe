/*
 * Shapes the body that MimevelMessagingClient.SendTemplateMessageAsync posts: a recipient and a
 * template, plus optional email and WhatsApp settings for each channel.
 */
using System;
using System.Collections.Generic;

namespace Mimevel.CRM.SDK.Models
{
    public class MessagingTemplateMessage : Base
    {
        public string To { get; set; }
        /// <summary>
        /// Typed as object, so System.Text.Json writes whatever value is assigned according to its
        /// runtime type.
        /// </summary>
        public object Reference { get; set; }
        public DateTime? ScheduleDate { get; set; }

        public MessagingTemplate Template { get; set; }
        public MessagingEmailOptions Email { get; set; }
        public MessagingWhatsappOptions Whatsapp { get; set; }
    }

    public class MessagingTemplate
    {
        public string Name { get; set; }
        public List<TemplateParamater> Parameters { get; set; }
    }

    public class MessagingEmailOptions
    {
        public string Subject { get; set; }
        public string ReplyTo { get; set; }
    }

    public class MessagingWhatsappOptions
    {
        public HeaderParameter HeaderParameter { get; set; }
        public Dictionary<string, string> ButtonValues { get; set; }
        public FlowData FlowData { get; set; }
    }
}
