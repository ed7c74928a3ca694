/*
 * Holds a message kind and its text, both fixed at construction; the second constructor copies
 * both values from another instance.
 */
using System.Linq;

namespace ExtServerLib
{
    public class ExtReceiveMessage
    {
        public ExtMessageKind Kind { get; }
        public string Message { get; }

        public ExtReceiveMessage(ExtMessageKind kind, string message) 
        {
            Kind = kind;
            Message = message;
        }

        public ExtReceiveMessage(ExtReceiveMessage from)
        {
            Kind = from.Kind;
            Message = from.Message;
        }

    }
}
