/*
 * Message carrying a start and finish address, plus an optional list of intermediate addresses,
 * all fixed at construction.
 */
namespace Taxi.Messaging.messages
{
    using System.Collections.Generic;

    public class CallTaxiMessage : IMessage
    {
        public CallTaxiMessage(string startAddress, string finishAddress, IList<string> intermediateAddresses = null)
        {
            StartAddress = startAddress;
            FinishAddress = finishAddress;
            // Stays null when no list is passed, so readers must check before iterating.
            IntermediateAddresses = intermediateAddresses;
        }
        
        public string StartAddress { get; }

        public string FinishAddress { get; }
        
        public IList<string> IntermediateAddresses { get; }
    }
}
