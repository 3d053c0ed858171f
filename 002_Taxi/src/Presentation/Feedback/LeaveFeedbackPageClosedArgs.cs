/*
 * Tells the feedback page's listeners whether feedback was sent.
 */
using System;

namespace Taxi.Presentation.Feedback
{
    public class LeaveFeedbackPageClosedArgs : EventArgs
    {
        public bool IsFeedbackSent { get; set; }
    }
}
