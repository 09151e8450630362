/*
 * Immutable message with an id, a severity and a text, serialized by the data contract from its
 * private fields under the names Id, Severity and Text.
 */
using System.Runtime.Serialization;
using Infrastructure.Core.Helpers;

namespace Infrastructure.Core
{
    [DataContract]
    public class Message
    {
        [DataMember(Name = "Text")]
        private string text;
        [DataMember(Name = "Id")]
        private int id;
        [DataMember(Name = "Severity")]
        private SeverityLevel severity;

        public int Id
        {
            get { return this.id; }
        }

        public SeverityLevel Severity
        {
            get { return this.severity; }
        }

        public string Text
        {
            get { return this.text; }
        }

        public Message(int id, SeverityLevel severity, string text)
        {
            ExceptionHelper.ThrowArgumentNullException(text, "Text");
            this.id = id;
            this.severity = severity;
            // Only one trailing period is dropped, so "Saved." becomes "Saved" and "Wait..."
            // becomes "Wait.."; deserialized messages do not pass through this constructor.
            if (text[text.Length - 1] == '.')
            {
                text = text.Remove(text.Length - 1);
            }
            this.text = text;
        }
    }
}
