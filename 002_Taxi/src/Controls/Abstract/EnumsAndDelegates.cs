/*
 * Declares a delegate for handlers that receive a sender and AnimationEventArgs.
 */
namespace Taxi.Controls.Abstract
{
    public delegate void AnimationEventHander(object sender, AnimationEventArgs args);
}
