using System;

namespace Proto.Core
{
    public class Message
    {
        public string Name { get; private set; }
        public Object[] Parameters { get; set; }
        public Action<Message> OnFinishedCallback { get; private set; } 

        public Message(string name, Object[] parameters, Action<Message> onFinish)
        {
            Name = name;
            Parameters = parameters;
            OnFinishedCallback = onFinish;
        }
    }
}
