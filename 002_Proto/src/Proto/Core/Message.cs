/*
 * Carries a named message with an optional argument array and an optional completion callback; the
 * shorter constructors pass null for whatever they leave out.
 */
using System;

namespace Proto.Core
{
    public class Message
    {
        public string Name { get; private set; }
        public Object[] Parameters { get; set; }
        /// <summary>
        /// This is set only by the constructor, while Parameters stays publicly settable
        /// afterwards.
        /// </summary>
        public Action<Message> OnFinishedCallback { get; private set; } 

        public Message(string name) : this(name, null, null)
        {
        }

        public Message(string name, Object[] parameters) : this(name, parameters, null)
        {
        }

        public Message(string name, Object[] parameters, Action<Message> onFinish)
        {
            Name = name;
            Parameters = parameters;
            OnFinishedCallback = onFinish;
        }
    }
}
