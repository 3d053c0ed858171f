/*
 * Negative codes for showing the main page (-2) or the feedback page (-1).
 */
namespace Taxi.Model.ServerModel
{
	public enum Status
	{
		ShowMainPage = -2,
		ShowFeedbackPage = -1
	}
}
