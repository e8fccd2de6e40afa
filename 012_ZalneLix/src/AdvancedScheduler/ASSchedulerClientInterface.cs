namespace ZalneLix.AdvancedScheduler
{
	/// <summary>
	/// Client of the advanced scheduler
	/// </summary>
	public interface ASSchedulerClientInterface
	{
		/// <summary>
		/// The parameter string is passed through as given; its format is set by each client.
		/// </summary>
		void DoWork(string parameters);
	}
}
