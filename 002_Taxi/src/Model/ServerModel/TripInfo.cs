/*
 * Extends the receipt parse with a comment taken from the fourth reply line, the same line the
 * base reads as the paid flag. A wait time of "-1" or "-2" is cast to Status; any other wait time
 * leaves Status at its default.
 */
namespace Taxi.Model.ServerModel
{
    using System;
    using System.Linq;
    using JetBrains.Annotations;

    public class TripInfo : ReceiptInfo
    {
        private string _comment;
        
        public TripInfo([NotNull] string serverResponse) 
            : base(serverResponse)
        {
            string[] lines = serverResponse.Split(new[] { "\r\n" }, StringSplitOptions.None);
            Comment = lines[3];
            if (WaitTime == "-1" || WaitTime == "-2")
            {
                Status = (Status)Convert.ToInt32(WaitTime);
            }
        }
        
        public string Comment
        {
            get { return _comment; }
            set
            {
                if (string.Equals(_comment, value, StringComparison.Ordinal))
                {
                    return;
                }

                _comment = value;
                OnPropertyChanged();
            }
        }

        public Status Status { get; }
    }
}
