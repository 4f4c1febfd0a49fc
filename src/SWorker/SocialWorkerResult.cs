/*
 * Three outcomes, with implicit values 0, 1 and 2.
 */
namespace SWorker
{
	/// <summary>
	/// Represents the result of SocialWorker.SendMessage
	/// </summary>
	public enum SocialWorkerResult
	{
		Success,
		NotAvailable,
		Error,
	}
}
