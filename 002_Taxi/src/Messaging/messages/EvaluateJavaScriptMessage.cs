/*
 * Carries a script string meant for evaluation as JavaScript.
 */
namespace Taxi.Messaging.messages
{
    public class EvaluateJavaScriptMessage : IMessage
    {
        public EvaluateJavaScriptMessage(string script)
        {
            Script = script;
        }

        public string Script { get; }
    }
}
